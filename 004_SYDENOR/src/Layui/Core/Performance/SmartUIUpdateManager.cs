/*
 * Queues UI actions by priority and runs them on the dispatcher in timed batches. ScheduleUpdate
 * puts an item into one of four per-priority queues. A thread-pool timer calls ProcessBatchUpdates
 * every BatchInterval; each call takes up to MaxBatchSize unexpired items, starting at the highest
 * priority, and runs them in one dispatcher callback. A one-slot semaphore keeps batches from
 * overlapping, and StopAsync and Dispose use it to wait for a running batch. ExecuteImmediateAsync
 * skips the queues entirely, and counters for enqueued and dropped items feed GetPerformanceStats.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Layui.Core.Performance
{
    /// <summary>
    /// 智能UI更新管理器 - 优化UI线程性能，减少卡顿
    /// 注意：此类是Dispatcher的补充，而非替代。关键UI操作仍应使用标准的Dispatcher.Invoke
    /// </summary>
    public class SmartUIUpdateManager : IDisposable
    {
        /// <summary>
        /// Target for both batched and immediate work; every queued action runs on this
        /// dispatcher's thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Indexed by the UpdatePriority value, so Low is slot 0 and Critical is slot 3; the array
        /// length of four must match the enum.
        /// </summary>
        private readonly ConcurrentQueue<UIUpdateItem>[] _priorityQueues;
        private readonly Timer _batchUpdateTimer;
        /// <summary>
        /// Held for the whole of a running batch; an initial and maximum count of one makes it a
        /// non-reentrant lock across timer ticks.
        /// </summary>
        private readonly SemaphoreSlim _updateSemaphore;
        private volatile bool _disposed = false;
        /// <summary>
        /// Counts only items actually enqueued, not rejected ones.
        /// </summary>
        private long _updateCount = 0;
        /// <summary>
        /// Incremented both when a queue is full at scheduling time and when an item expires before
        /// its batch runs.
        /// </summary>
        private long _droppedUpdates = 0;

        /// <summary>
        /// UI更新优先级
        /// </summary>
        public enum UpdatePriority
        {
            /// <summary>
            /// 低优先级
            /// </summary>
            Low = 0,
            /// <summary>
            /// 普通优先级
            /// </summary>
            Normal = 1,
            /// <summary>
            /// 高优先级
            /// </summary>
            High = 2,
            /// <summary>
            /// 关键优先级
            /// </summary>
            Critical = 3
        }

        /// <summary>
        /// UI更新项
        /// </summary>
        private class UIUpdateItem
        {
            /// <summary>
            /// 更新操作
            /// </summary>
            public Action UpdateAction { get; set; }
            /// <summary>
            /// 入队时间
            /// </summary>
            public DateTime EnqueueTime { get; set; }
            /// <summary>
            /// 描述
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// 超时时间
            /// </summary>
            public TimeSpan Timeout { get; set; }
        }

        /// <summary>
        /// 性能配置
        /// </summary>
        public class PerformanceConfig
        {
            /// <summary>
            /// 队列最大大小
            /// </summary>
            public int MaxQueueSize { get; set; } = 1000;
            /// <summary>
            /// 批处理间隔
            /// </summary>
            public TimeSpan BatchInterval { get; set; } = TimeSpan.FromMilliseconds(16); // 60FPS
            /// <summary>
            /// 更新超时时间
            /// </summary>
            public TimeSpan UpdateTimeout { get; set; } = TimeSpan.FromSeconds(1);
            /// <summary>
            /// 最大批处理大小
            /// </summary>
            public int MaxBatchSize { get; set; } = 50;
            /// <summary>
            /// 启用性能日志
            /// </summary>
            public bool EnablePerformanceLogging { get; set; } = true;
        }

        /// <summary>
        /// 性能配置
        /// </summary>
        public PerformanceConfig Config { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SmartUIUpdateManager(Dispatcher dispatcher = null, PerformanceConfig config = null)
        {
            // With no dispatcher argument, Application.Current must be non-null, so this default
            // only works inside a running WPF application.
            _dispatcher = dispatcher ?? Application.Current.Dispatcher;
            Config = config ?? new PerformanceConfig();

            // 初始化优先级队列
            _priorityQueues = new ConcurrentQueue<UIUpdateItem>[4];
            for (int i = 0; i < 4; i++)
            {
                _priorityQueues[i] = new ConcurrentQueue<UIUpdateItem>();
            }

            // Created before the timer below because the timer's first tick, one BatchInterval
            // later, uses both the queues and this semaphore.
            _updateSemaphore = new SemaphoreSlim(1, 1);

            // 启动批处理定时器
            _batchUpdateTimer = new Timer(
                ProcessBatchUpdates,
                null,
                Config.BatchInterval,
                Config.BatchInterval);
        }

        /// <summary>
        /// 智能更新UI - 根据优先级和队列大小决定是否立即执行
        /// </summary>
        public bool ScheduleUpdate(Action updateAction, UpdatePriority priority = UpdatePriority.Normal, 
                                   string description = null, TimeSpan? timeout = null)
        {
            // Returns false rather than throwing for a null action or after Dispose, the same
            // result a caller gets from a full queue.
            if (_disposed || updateAction == null)
                return false;

            // EnqueueTime and Timeout together decide expiry in ProcessBatchUpdates; with the
            // default one-second timeout, an item still queued after 1 s is dropped instead of
            // run.
            var item = new UIUpdateItem
            {
                UpdateAction = updateAction,
                EnqueueTime = DateTime.Now,
                Description = description ?? "未命名更新",
                Timeout = timeout ?? Config.UpdateTimeout
            };

            // The cast assumes one of the four defined values; the size limit below applies to
            // this queue alone, so each priority can hold up to MaxQueueSize items.
            var queue = _priorityQueues[(int)priority];

            // 检查队列大小限制
            if (GetQueueSize(queue) >= Config.MaxQueueSize)
            {
                Interlocked.Increment(ref _droppedUpdates);
                if (Config.EnablePerformanceLogging)
                {
                    System.Diagnostics.Debug.WriteLine($"[UI更新] 队列已满，丢弃更新: {description}");
                }
                return false;
            }

            // True means the item is queued, not that it will run; it can still expire or be
            // cleared.
            queue.Enqueue(item);
            Interlocked.Increment(ref _updateCount);
            return true;
        }

        /// <summary>
        /// 立即执行UI更新（用于关键更新）
        /// </summary>
        public Task ExecuteImmediateAsync(Action updateAction, string description = null)
        {
            if (_disposed || updateAction == null)
                return Task.CompletedTask;

            // Send is the highest dispatcher priority, so this runs ahead of pending batches; an
            // exception from the action is written to debug output and the returned task still
            // completes normally.
            return _dispatcher.InvokeAsync(() =>
            {
                try
                {
                    updateAction();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"[UI更新] 立即执行失败 {description}: {ex.Message}");
                }
            }, DispatcherPriority.Send).Task;
        }

        /// <summary>
        /// 批处理更新处理
        /// </summary>
        private async void ProcessBatchUpdates(object state)
        {
            // A zero timeout makes a tick that finds a batch still running return at once, so slow
            // batches cause skipped ticks rather than a pile-up.
            if (_disposed || !await _updateSemaphore.WaitAsync(0))
                return;

            try
            {
                // Actions are gathered off the UI thread first so the dispatcher is entered only
                // once per batch.
                var updateActions = new System.Collections.Generic.List<Action>();
                int processedCount = 0;
                var startTime = DateTime.Now;

                // 按优先级处理更新（从高到低）
                for (int priority = 3; priority >= 0 && processedCount < Config.MaxBatchSize; priority--)
                {
                    var queue = _priorityQueues[priority];
                    
                    // Example with MaxBatchSize 50: 30 Critical and 40 High items yield all 30
                    // Critical plus 20 High, leaving 20 High and all Normal and Low items for
                    // later ticks.
                    while (processedCount < Config.MaxBatchSize && queue.TryDequeue(out UIUpdateItem item))
                    {
                        // 检查超时
                        if (DateTime.Now - item.EnqueueTime > item.Timeout)
                        {
                            // Expired items do not count toward processedCount, so one batch can
                            // dequeue more than MaxBatchSize items in total.
                            Interlocked.Increment(ref _droppedUpdates);
                            if (Config.EnablePerformanceLogging)
                            {
                                System.Diagnostics.Debug.WriteLine($"[UI更新] 更新超时被丢弃: {item.Description}");
                            }
                            continue;
                        }

                        updateActions.Add(item.UpdateAction);
                        processedCount++;
                    }
                }

                // 批量执行更新
                if (updateActions.Count > 0)
                {
                    // Awaiting keeps the semaphore held until the whole batch has run on the UI
                    // thread, which is what StopAsync and Dispose wait for.
                    await _dispatcher.InvokeAsync(() =>
                    {
                        var executeStartTime = DateTime.Now;
                        int executedCount = 0;
                        int failedCount = 0;

                        // Each action has its own try/catch, so one failure does not stop the rest
                        // of the batch.
                        foreach (var action in updateActions)
                        {
                            try
                            {
                                action();
                                executedCount++;
                            }
                            catch (Exception ex)
                            {
                                failedCount++;
                                if (Config.EnablePerformanceLogging)
                                {
                                    System.Diagnostics.Debug.WriteLine($"[UI更新] 执行错误: {ex.Message}");
                                }
                            }
                        }

                        var executeTime = DateTime.Now - executeStartTime;
                        // Only batches slower than about one 60 Hz frame (16 ms) are logged.
                        if (Config.EnablePerformanceLogging && executeTime.TotalMilliseconds > 16) // 超过一帧时间
                        {
                            System.Diagnostics.Debug.WriteLine($"[UI更新] 批量执行: {executedCount}成功, {failedCount}失败, 耗时: {executeTime.TotalMilliseconds:F1}ms");
                        }
                    }, DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[UI更新] 批量处理异常: {ex.Message}");
            }
            finally
            {
                // Released in finally so an exception while collecting or dispatching does not
                // lock out later ticks.
                _updateSemaphore.Release();
            }
        }

        /// <summary>
        /// 获取队列大小
        /// </summary>
        private int GetQueueSize(ConcurrentQueue<UIUpdateItem> queue)
        {
            // ConcurrentQueue.Count is a snapshot; items can be added or removed right after it is
            // read.
            return queue.Count;
        }

        /// <summary>
        /// 获取性能统计
        /// </summary>
        public object GetPerformanceStats()
        {
            var totalQueueSize = 0;
            for (int i = 0; i < 4; i++)
            {
                totalQueueSize += GetQueueSize(_priorityQueues[i]);
            }

            // DropRate divides drops by enqueued items, and rejected items never reach
            // _updateCount; 5 rejections against 10 enqueued items gives 0.5. Each queue size is
            // read separately from the total, so under concurrent use the two can differ.
            return new
            {
                TotalUpdates = _updateCount,
                DroppedUpdates = _droppedUpdates,
                QueueSizes = new[]
                {
                    GetQueueSize(_priorityQueues[0]),
                    GetQueueSize(_priorityQueues[1]),
                    GetQueueSize(_priorityQueues[2]),
                    GetQueueSize(_priorityQueues[3])
                },
                TotalQueueSize = totalQueueSize,
                DropRate = _updateCount > 0 ? (double)_droppedUpdates / _updateCount : 0
            };
        }

        /// <summary>
        /// 清空所有队列
        /// </summary>
        public void ClearQueues()
        {
            for (int i = 0; i < 4; i++)
            {
                // Removes pending items without running them and without counting them as dropped.
                while (_priorityQueues[i].TryDequeue(out _)) { }
            }
        }

        /// <summary>
        /// 停止批处理并等待完成
        /// </summary>
        public async Task StopAsync()
        {
            if (_disposed)
                return;

            // Stops further ticks; a tick already in progress may still be running.
            _batchUpdateTimer?.Change(Timeout.Infinite, Timeout.Infinite); // 停止定时器
            
            // 等待当前批处理完成
            await _updateSemaphore.WaitAsync();
            // Acquiring and releasing at once just waits for any running batch to finish.
            _updateSemaphore.Release();
            // 执行最后一批，并等待其释放信号量
            ProcessBatchUpdates(null);
            // ProcessBatchUpdates takes the semaphore synchronously before its first await, so
            // this wait lasts until the final batch's dispatcher work completes.
            await _updateSemaphore.WaitAsync();
            _updateSemaphore.Release();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            // Set first so that ScheduleUpdate, ExecuteImmediateAsync and any later tick stop
            // doing work.
            _disposed = true;
            _batchUpdateTimer?.Dispose();
            // 等正在执行的批处理释放信号量后再释放它
            _updateSemaphore?.WaitAsync().ContinueWith(t => _updateSemaphore.Dispose());
            // Pending items are discarded rather than run, and Dispose returns without waiting for
            // a running batch.
            ClearQueues();
        }
    }
}
