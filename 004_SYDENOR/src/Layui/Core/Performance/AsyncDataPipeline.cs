/*
 * Batches items from many producers through a bounded blocking queue and hands each batch to a
 * caller-supplied async processor. The constructor starts one background loop,
 * ProcessBatchesAsync, that takes items one at a time. It flushes a batch when it reaches the
 * batch size or when the batch timeout has passed since the last flush. Each flush runs through
 * ProcessBatchWithLimiter, which waits on a semaphore and updates the shared counters that Stats
 * reports. StopAsync and Dispose both complete the queue, so the loop drains what is left before
 * ending. Dispose also frees the queue, semaphore and token source, but only after that loop has
 * finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Layui.Core.Performance
{
    /// <summary>
    /// 异步数据管道 - 高性能无锁数据处理
    /// </summary>
    /// <typeparam name="T">数据类型</typeparam>
    public class AsyncDataPipeline<T> : IDisposable
    {
        /// <summary>
        /// Bounded queue shared by producers and the consumer loop. Its capacity is what makes
        /// EnqueueAsync wait and TryEnqueue refuse.
        /// </summary>
        private readonly BlockingCollection<T> _queue;
        /// <summary>
        /// Gates each call to the batch processor; ProcessBatchWithLimiter waits on it before
        /// running and releases it in finally.
        /// </summary>
        private readonly SemaphoreSlim _processingLimiter;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Task _processingTask;
        private readonly Func<T[], Task> _batchProcessor;
        private readonly int _batchSize;
        private readonly TimeSpan _batchTimeout;
        /// <summary>
        /// Set only by Dispose; EnqueueAsync, TryEnqueue and StopAsync check it on entry and return
        /// early once it is true.
        /// </summary>
        private bool _disposed = false;

        // 性能监控
        private long _totalProcessed = 0;
        /// <summary>
        /// Counts items refused by a full or completed queue, plus every item of a batch whose
        /// processor threw. Cancelled EnqueueAsync calls are not counted.
        /// </summary>
        private long _totalDropped = 0;
        /// <summary>
        /// Moving average in milliseconds, written only by ProcessBatchWithLimiter.
        /// </summary>
        private double _averageProcessingTime = 0;
        /// <summary>
        /// Snapshot of the queue count, refreshed on each pass of the consumer loop and by
        /// GetPerformanceStats.
        /// </summary>
        private int _queueLength = 0;
        
        /// <summary>
        /// 性能统计
        /// </summary>
        public PerformanceStats Stats => new PerformanceStats
        {
            TotalProcessed = _totalProcessed,
            TotalDropped = _totalDropped,
            AverageProcessingTime = _averageProcessingTime,
            QueueLength = _queueLength,
            LastUpdate = DateTime.Now
        };

        /// <summary>
        /// 性能统计数据
        /// </summary>
        public class PerformanceStats
        {
            /// <summary>
            /// 总处理数量
            /// </summary>
            public long TotalProcessed { get; set; }
            
            /// <summary>
            /// 总丢弃数量
            /// </summary>
            public long TotalDropped { get; set; }
            
            /// <summary>
            /// 平均处理时间(毫秒)
            /// </summary>
            public double AverageProcessingTime { get; set; }
            
            /// <summary>
            /// 当前队列长度
            /// </summary>
            public int QueueLength { get; set; }
            
            /// <summary>
            /// 最后更新时间
            /// </summary>
            public DateTime LastUpdate { get; set; } = DateTime.Now;
        }

        /// <summary>
        /// 初始化异步数据管道
        /// </summary>
        /// <param name="batchProcessor">批量处理器</param>
        /// <param name="capacity">队列容量</param>
        /// <param name="batchSize">批大小</param>
        /// <param name="maxConcurrency">最大并发处理数</param>
        /// <param name="batchTimeout">批处理超时</param>
        public AsyncDataPipeline(
            Func<T[], Task> batchProcessor,
            int capacity = 10000,
            int batchSize = 100,
            int maxConcurrency = 4,
            TimeSpan? batchTimeout = null)
        {
            _batchProcessor = batchProcessor ?? throw new ArgumentNullException(nameof(batchProcessor));
            _batchSize = batchSize;
            // The default of 50 ms serves both as the wait for each take and as the longest a
            // partial batch may sit before it is flushed.
            _batchTimeout = batchTimeout ?? TimeSpan.FromMilliseconds(50);
            
            _queue = new BlockingCollection<T>(capacity);
            // The initial count equals the maximum, so up to maxConcurrency callers can hold a
            // slot at once.
            _processingLimiter = new SemaphoreSlim(maxConcurrency, maxConcurrency);
            _cancellationTokenSource = new CancellationTokenSource();
            
            // 启动处理任务
            _processingTask = Task.Run(ProcessBatchesAsync);
        }

        /// <summary>
        /// 异步添加数据
        /// </summary>
        public async Task<bool> EnqueueAsync(T item, CancellationToken cancellationToken = default)
        {
            if (_disposed) return false;
            
            try
            {
                // Add blocks while the queue is at capacity. Running it on a pool thread keeps the
                // caller's thread free, and the token can cancel both the wait and the task before
                // it starts.
                await Task.Run(() => _queue.Add(item, cancellationToken), cancellationToken);
                // Counted when the item is accepted into the queue, before any batch runs, so
                // TotalProcessed includes items still waiting.
                Interlocked.Increment(ref _totalProcessed);
                return true;
            }
            catch (OperationCanceledException)
            {
                // A cancelled add is neither processed nor dropped.
                return false;
            }
            catch (InvalidOperationException)
            {
                // Add throws this once StopAsync or Dispose has called CompleteAdding.
                Interlocked.Increment(ref _totalDropped);
                return false;
            }
        }

        /// <summary>
        /// 尝试添加数据（非阻塞）
        /// </summary>
        public bool TryEnqueue(T item)
        {
            if (_disposed) return false;
            
            try
            {
                // 队列已满时不等待，计为丢弃
                if (!_queue.TryAdd(item))
                {
                    Interlocked.Increment(ref _totalDropped);
                    return false;
                }
                Interlocked.Increment(ref _totalProcessed);
                return true;
            }
            catch (InvalidOperationException)
            {
                // Reached when the queue has already been completed for adding.
                Interlocked.Increment(ref _totalDropped);
                return false;
            }
        }

        /// <summary>
        /// 批量处理任务
        /// </summary>
        private async Task ProcessBatchesAsync()
        {
            // A reused buffer that is copied with ToArray before each hand-off, so Clear does not
            // touch the array the processor receives.
            var batch = new List<T>(_batchSize);
            // Measures time since the last flush, not since the first item of the current batch.
            var stopwatch = Stopwatch.StartNew();
            
            try
            {
                // 停止后仍处理完队列中剩余的数据
                while (!_queue.IsCompleted)
                {
                    try
                    {
                        // 等待数据，最多等一个批处理超时
                        if (_queue.TryTake(out T item, _batchTimeout))
                            batch.Add(item);
                        
                        // 批次已满或超时，立即处理
                        if (batch.Count >= _batchSize || stopwatch.Elapsed >= _batchTimeout)
                        {
                            if (batch.Count > 0)
                            {
                                // Awaited, so the loop takes no more items until this batch has
                                // finished.
                                await ProcessBatchWithLimiter(batch.ToArray());
                                batch.Clear();
                            }
                            // Restarted even when nothing was flushed. Otherwise, after an idle
                            // stretch the elapsed time would already exceed the timeout, and the
                            // next single item would be flushed alone.
                            stopwatch.Restart();
                        }
                        
                        // 更新队列长度
                        _queueLength = _queue.Count;
                    }
                    catch (OperationCanceledException)
                    {
                        // Leaves the loop; the partial batch is still flushed below.
                        break;
                    }
                }
                
                // 处理剩余数据
                if (batch.Count > 0)
                {
                    await ProcessBatchWithLimiter(batch.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Errors that end the loop go only to debug output. The task completes normally,
                // so StopAsync and Dispose see no exception.
                Debug.WriteLine($"AsyncDataPipeline处理错误: {ex.Message}");
            }
        }

        /// <summary>
        /// 带限制的批量处理
        /// </summary>
        private async Task ProcessBatchWithLimiter(T[] batch)
        {
            await _processingLimiter.WaitAsync();
            
            var processingStopwatch = Stopwatch.StartNew();
            try
            {
                await _batchProcessor(batch);
                
                // 更新平均处理时间
                processingStopwatch.Stop();
                var currentAvg = _averageProcessingTime;
                var newTime = processingStopwatch.Elapsed.TotalMilliseconds;
                // The first sample is taken as is; after that, old and new are weighted 0.9 and
                // 0.1. For example, an average of 20 ms and a new time of 40 ms gives 18 + 4 = 22
                // ms.
                _averageProcessingTime = currentAvg == 0 ? newTime : (currentAvg * 0.9) + (newTime * 0.1);
            }
            catch (Exception ex)
            {
                // 处理失败的批次计为丢弃
                Interlocked.Add(ref _totalDropped, batch.Length);
                Debug.WriteLine($"批量处理错误: {ex.Message}");
            }
            finally
            {
                // Released in finally, so a failing processor does not keep its slot.
                _processingLimiter.Release();
            }
        }

        /// <summary>
        /// 获取性能统计
        /// </summary>
        public PerformanceStats GetPerformanceStats()
        {
            // Refreshes the queue length so the snapshot does not show the loop's last stored
            // value.
            _queueLength = _queue.Count;
            return Stats;
        }

        /// <summary>
        /// 停止处理
        /// </summary>
        public async Task StopAsync()
        {
            if (_disposed) return;
            
            // Lets the loop exit once the queue is empty; items already queued are still
            // processed.
            _queue.CompleteAdding();
            _cancellationTokenSource.Cancel();
            
            try
            {
                // Completes once the loop has drained the queue and flushed the last batch.
                await _processingTask;
            }
            catch (OperationCanceledException)
            {
                // 预期的异常
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            // Set first, so enqueue calls that arrive afterwards return false at once.
            _disposed = true;
            
            // 剩余数据处理完后再释放信号量和队列
            _queue.CompleteAdding();
            _cancellationTokenSource.Cancel();
            // Disposal waits until the consumer task ends, so the loop never touches a disposed
            // queue or semaphore. Dispose itself returns without waiting.
            _processingTask.ContinueWith(t =>
            {
                _processingLimiter?.Dispose();
                _queue?.Dispose();
                _cancellationTokenSource?.Dispose();
            });
        }
    }
}
