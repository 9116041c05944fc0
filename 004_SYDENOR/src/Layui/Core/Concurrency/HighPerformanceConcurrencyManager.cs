/*
 * Runs delegates as tasks on either the shared thread pool or a lazily built scheduler with a
 * fixed set of dedicated threads, and keeps process-wide counters for active tasks, completed
 * tasks and total run time. ExecuteAsync is the single entry point; every other execute method
 * ends up there. Each run raises the active count, records start and completion, then lowers the
 * count in a finally block. A timer created in the static constructor periodically builds a report
 * from these counters and trims old per-task metric entries. Shutdown stops the timer and, if it
 * was ever created, the dedicated scheduler. ThreadPoolWorkQueue and LockFreeCache are standalone
 * helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Layui.Core.Concurrency
{
    /// <summary>
    /// 高性能并发管理器，替代传统锁机制
    /// </summary>
    public static class HighPerformanceConcurrencyManager
    {
        /// <summary>
        /// Built on the first High-priority call, so MaxConcurrency is read only then; changing it
        /// afterwards does not resize the thread set.
        /// </summary>
        private static readonly Lazy<TaskScheduler> _dedicatedScheduler =
            new Lazy<TaskScheduler>(() => CreateDedicatedScheduler());

        private static readonly Lazy<ThreadPoolWorkQueue> _workQueue =
            new Lazy<ThreadPoolWorkQueue>(() => new ThreadPoolWorkQueue());

        /// <summary>
        /// Changed only through Interlocked, which is why it is passed by ref despite being
        /// volatile.
        /// </summary>
        private static volatile int _activeTasks = 0;
        private static volatile int _totalTasksExecuted = 0;
        /// <summary>
        /// Sum of elapsed milliseconds over every completion, failed ones included; it is the
        /// numerator of AverageExecutionTime.
        /// </summary>
        private static long _totalExecutionTime = 0;
        /// <summary>
        /// Keyed by task name, so runs that share a taskName share one entry and overwrite each
        /// other's times.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TaskMetrics> _taskMetrics = new ConcurrentDictionary<string, TaskMetrics>();
        private static readonly Timer _metricsTimer;

        /// <summary>
        /// 最大并发度
        /// </summary>
        public static int MaxConcurrency { get; set; } = Environment.ProcessorCount * 2;

        /// <summary>
        /// 队列容量
        /// </summary>
        public static int QueueCapacity { get; set; } = 10000;

        /// <summary>
        /// 指标收集间隔
        /// </summary>
        public static TimeSpan MetricsInterval { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// 是否启用详细指标收集
        /// </summary>
        public static bool EnableDetailedMetrics { get; set; } = false;

        /// <summary>
        /// 当前活跃任务数
        /// </summary>
        public static int ActiveTasks => _activeTasks;

        /// <summary>
        /// 总执行任务数
        /// </summary>
        public static int TotalTasksExecuted => _totalTasksExecuted;

        /// <summary>
        /// 平均执行时间（毫秒）
        /// </summary>
        public static double AverageExecutionTime
        {
            get
            {
                // Reads the count once into a local so the zero check and the division use the
                // same value. Example: three completions of 10, 20 and 30 ms give 60 / 3 = 20.
                var total = _totalTasksExecuted;
                return total > 0 ? (double)_totalExecutionTime / total : 0;
            }
        }

        /// <summary>
        /// 当前队列中的任务数
        /// </summary>
        public static int QueuedTasksCount => _workQueue.IsValueCreated ? _workQueue.Value.Count : 0;

        /// <summary>
        /// 初始化并发管理器
        /// </summary>
        static HighPerformanceConcurrencyManager()
        {
            // Property initializers run before this body, so the timer uses the default 10-second
            // interval; later changes to MetricsInterval do not reach it.
            _metricsTimer = new Timer(CollectMetrics, null, MetricsInterval, MetricsInterval);

            LogInfo("高性能并发管理器已初始化");
        }

        /// <summary>
        /// 创建专用任务调度器
        /// </summary>
        private static TaskScheduler CreateDedicatedScheduler()
        {
            return new LimitedConcurrencyLevelTaskScheduler(MaxConcurrency);
        }

        /// <summary>
        /// 高优先级异步任务
        /// </summary>
        public static Task<T> ExecuteHighPriorityAsync<T>(Func<T> function, string taskName = null)
        {
            // High priority is the only value that selects the dedicated scheduler; any other
            // priority goes to TaskScheduler.Default.
            return ExecuteAsync(function, TaskPriority.High, taskName);
        }

        /// <summary>
        /// 异步执行任务
        /// </summary>
        public static Task<T> ExecuteAsync<T>(Func<T> function, TaskPriority priority = TaskPriority.Normal, string taskName = null)
        {
            // Without a name each call gets a unique GUID-based key, so its metrics entry never
            // collides with another run.
            var taskId = taskName ?? $"Task_{Guid.NewGuid():N}";

            return Task.Factory.StartNew(() =>
            {
                // Started before the counter is raised so the measured time covers the whole body,
                // including metric bookkeeping.
                var stopwatch = Stopwatch.StartNew();
                try
                {
                    Interlocked.Increment(ref _activeTasks);

                    if (EnableDetailedMetrics)
                    {
                        RecordTaskStart(taskId);
                    }

                    var result = function();

                    stopwatch.Stop();
                    // Counts toward TotalTasksExecuted and the average even if detailed metrics
                    // are off; only the per-task entry needs that flag.
                    RecordTaskCompletion(taskId, stopwatch.ElapsedMilliseconds, true);

                    return result;
                }
                catch (Exception ex)
                {
                    stopwatch.Stop();
                    // Failures are timed and counted like successes, then the exception is
                    // rethrown so the returned task faults with it.
                    RecordTaskCompletion(taskId, stopwatch.ElapsedMilliseconds, false);
                    LogError($"任务 {taskId} 执行失败: {ex.Message}");
                    throw;
                }
                finally
                {
                    // In finally so the active count drops on both the success and the failure
                    // path.
                    Interlocked.Decrement(ref _activeTasks);
                }
            }, CancellationToken.None, TaskCreationOptions.None,
               priority == TaskPriority.High ? _dedicatedScheduler.Value : TaskScheduler.Default);
        }

        /// <summary>
        /// 异步执行任务（无返回值）
        /// </summary>
        public static Task ExecuteAsync(Action action, TaskPriority priority = TaskPriority.Normal, string taskName = null)
        {
            // Adapts an Action to the Func<T> overload by returning a dummy true, so it shares the
            // same metrics and scheduling path.
            return ExecuteAsync(() =>
            {
                action();
                return true;
            }, priority, taskName);
        }

        /// <summary>
        /// 批量并行执行任务
        /// </summary>
        public static async Task<T[]> ExecuteInParallelAsync<T>(
            IEnumerable<Func<T>> functions,
            int maxDegreeOfParallelism = -1)
        {
            // -1 is the sentinel for "use MaxConcurrency"; 0 or any other negative value makes the
            // SemaphoreSlim constructor throw.
            if (maxDegreeOfParallelism == -1)
                maxDegreeOfParallelism = MaxConcurrency;

            // Holds at most maxDegreeOfParallelism delegates in flight; the rest wait
            // asynchronously for a slot instead of blocking threads.
            var semaphore = new SemaphoreSlim(maxDegreeOfParallelism, maxDegreeOfParallelism);
            // Select is lazy; Task.WhenAll enumerates it, which starts every wrapper at once, and
            // the semaphore then gates them. Each delegate runs at Normal priority on the default
            // scheduler.
            var tasks = functions.Select(async func =>
            {
                await semaphore.WaitAsync();
                try
                {
                    return await ExecuteAsync(func);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            // Results come back in the same order as the input delegates; if any delegate throws,
            // the awaited task rethrows.
            return await Task.WhenAll(tasks);
        }

        /// <summary>
        /// 记录任务开始执行
        /// </summary>
        private static void RecordTaskStart(string taskId)
        {
            // Reused names reset the existing entry's StartTime instead of adding a second entry;
            // EndTime from an earlier run stays until completion overwrites it.
            _taskMetrics.AddOrUpdate(taskId, new TaskMetrics
            {
                StartTime = DateTime.UtcNow
            }, (key, existing) =>
            {
                existing.StartTime = DateTime.UtcNow;
                return existing;
            });
        }

        /// <summary>
        /// 记录任务完成
        /// </summary>
        private static void RecordTaskCompletion(string taskId, long elapsedMs, bool success)
        {
            // Runs for every task, before and regardless of the detailed-metrics check.
            Interlocked.Increment(ref _totalTasksExecuted);
            Interlocked.Add(ref _totalExecutionTime, elapsedMs);

            // An entry exists only if detailed metrics were on when the task started, so turning
            // the flag on mid-run updates nothing for that task.
            if (EnableDetailedMetrics && _taskMetrics.TryGetValue(taskId, out var metrics))
            {
                metrics.EndTime = DateTime.UtcNow;
                metrics.ElapsedMs = elapsedMs;
                metrics.Success = success;
            }
        }

        /// <summary>
        /// 收集性能指标
        /// </summary>
        private static void CollectMetrics(object state)
        {
            // Runs on a timer thread; the catch keeps an exception here from escaping the
            // callback.
            try
            {
                var report = GetPerformanceReport();

                if (EnableDetailedMetrics)
                {
                    LogInfo($"并发性能报告: 活动任务={report.ActiveTasks}, " +
                           $"总执行任务={report.TotalTasksExecuted}, " +
                           $"平均执行时间={report.AverageExecutionTime:F2}ms, " +
                           $"队列长度={report.QueuedTasksCount}");
                }

                // 清理旧的指标数据
                CleanupOldMetrics();
            }
            catch (Exception ex)
            {
                LogError($"收集性能指标时出错: {ex.Message}");
            }
        }

        /// <summary>
        /// 清理旧的指标数据
        /// </summary>
        private static void CleanupOldMetrics()
        {
            // Only finished entries whose EndTime is more than 10 minutes old are dropped; entries
            // without EndTime stay.
            var cutoffTime = DateTime.UtcNow.AddMinutes(-10);
            // Keys are gathered first and removed in a second pass rather than during enumeration.
            var keysToRemove = new List<string>();

            foreach (var kvp in _taskMetrics)
            {
                if (kvp.Value.EndTime.HasValue && kvp.Value.EndTime.Value < cutoffTime)
                {
                    keysToRemove.Add(kvp.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                _taskMetrics.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// 获取性能报告
        /// </summary>
        public static ConcurrencyPerformanceReport GetPerformanceReport()
        {
            // Each value is read separately, so fields may reflect slightly different moments
            // rather than one atomic snapshot.
            return new ConcurrencyPerformanceReport
            {
                ActiveTasks = ActiveTasks,
                TotalTasksExecuted = TotalTasksExecuted,
                AverageExecutionTime = AverageExecutionTime,
                QueuedTasksCount = QueuedTasksCount,
                TaskMetricsCount = _taskMetrics.Count,
                MaxConcurrency = MaxConcurrency,
                ProcessorCount = Environment.ProcessorCount
            };
        }

        /// <summary>
        /// 记录信息日志
        /// </summary>
        private static void LogInfo(string message)
        {
            SYDENOR.Common.iError.WriteLog($"[INFO] {message}", "ConcurrencyManager");
            // Debug.WriteLine is compiled in only for DEBUG builds; the WriteLog call runs in
            // every build.
            Debug.WriteLine($"[ConcurrencyManager-INFO] {message}");
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        private static void LogError(string message)
        {
            SYDENOR.Common.iError.WriteLog($"[ERROR] {message}", "ConcurrencyManager");
            Debug.WriteLine($"[ConcurrencyManager-ERROR] {message}");
        }

        /// <summary>
        /// 关闭并发管理器
        /// </summary>
        public static void Shutdown()
        {
            try
            {
                _metricsTimer?.Dispose();

                // IsValueCreated is checked first so shutting down never builds the scheduler just
                // to dispose it; afterwards, High-priority StartNew calls fail because QueueTask
                // throws.
                if (_dedicatedScheduler.IsValueCreated && _dedicatedScheduler.Value is IDisposable disposableScheduler)
                {
                    disposableScheduler.Dispose();
                }

                LogInfo("并发管理器已关闭");
            }
            catch (Exception ex)
            {
                LogError($"关闭并发管理器时出错: {ex.Message}");
            }
        }

        /// <summary>
        /// 工作队列（线程池替代实现）
        /// </summary>
        public class ThreadPoolWorkQueue
        {
            /// <summary>
            /// Every enqueued item is matched by one semaphore release, so the semaphore's count
            /// tracks how many items a consumer may take.
            /// </summary>
            private readonly ConcurrentQueue<IThreadPoolWorkItem> _queue;
            private readonly SemaphoreSlim _semaphore;
            /// <summary>
            /// Tracked apart from the queue so Count and the capacity check are cheap reads.
            /// </summary>
            private volatile int _count = 0;

            public int Count => _count;

            public ThreadPoolWorkQueue()
            {
                _queue = new ConcurrentQueue<IThreadPoolWorkItem>();
                _semaphore = new SemaphoreSlim(0);
            }

            /// <summary>
            /// 尝试入队
            /// </summary>
            public bool TryEnqueue(IThreadPoolWorkItem item)
            {
                // Capacity comes from the static QueueCapacity, shared by every queue instance.
                if (_count >= QueueCapacity)
                    return false;

                // Enqueue happens before Release so a consumer woken by the semaphore finds the
                // item already present.
                _queue.Enqueue(item);
                Interlocked.Increment(ref _count);
                _semaphore.Release();
                return true;
            }

            /// <summary>
            /// 出队
            /// </summary>
            public async Task<IThreadPoolWorkItem> DequeueAsync(CancellationToken cancellationToken = default)
            {
                // Waits for a permit without blocking a thread; a cancelled token makes this throw
                // OperationCanceledException.
                await _semaphore.WaitAsync(cancellationToken);

                if (_queue.TryDequeue(out var item))
                {
                    Interlocked.Decrement(ref _count);
                    return item;
                }

                // Reached only when a permit was granted but the queue was already empty.
                return null;
            }

            /// <summary>
            /// 尝试出队（非阻塞）
            /// </summary>
            public bool TryDequeue(out IThreadPoolWorkItem item)
            {
                // Wait(0) returns immediately, so this call never blocks.
                item = null;
                // 先取信号量名额，使 DequeueAsync 不会为已取走的项返回
                if (_semaphore.Wait(0) && _queue.TryDequeue(out item))
                {
                    Interlocked.Decrement(ref _count);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 无锁缓存实现
        /// </summary>
        public class LockFreeCache<TKey, TValue>
        {
            /// <summary>
            /// Entries carry their own LastAccessed time, which drives expiry.
            /// </summary>
            private readonly ConcurrentDictionary<TKey, CacheEntry<TValue>> _cache;
            private readonly int _maxSize;
            /// <summary>
            /// Kept separately from the dictionary and adjusted only on successful add or remove.
            /// </summary>
            private volatile int _currentSize = 0;

            public LockFreeCache(int maxSize = 1000)
            {
                _maxSize = maxSize;
                _cache = new ConcurrentDictionary<TKey, CacheEntry<TValue>>();
            }

            /// <summary>
            /// 尝试获取缓存值
            /// </summary>
            public bool TryGet(TKey key, out TValue value)
            {
                if (_cache.TryGetValue(key, out var entry))
                {
                    // Reading refreshes the entry's timestamp, so frequently read entries survive
                    // cleanup.
                    entry.LastAccessed = DateTime.UtcNow;
                    value = entry.Value;
                    return true;
                }

                value = default(TValue);
                return false;
            }

            /// <summary>
            /// 尝试添加缓存值
            /// </summary>
            public bool TryAdd(TKey key, TValue value)
            {
                // When full, entries idle for more than 5 minutes are purged; if that frees
                // nothing the add is refused rather than evicting recent entries. Example: maxSize
                // 1000 with all 1000 read in the last minute makes TryAdd return false.
                if (_currentSize >= _maxSize)
                {
                    CleanupExpiredItems();
                    if (_currentSize >= _maxSize)
                        return false;
                }

                var entry = new CacheEntry<TValue>
                {
                    Value = value,
                    LastAccessed = DateTime.UtcNow
                };

                // An existing key makes this fail: the old value is kept and the size is
                // unchanged.
                if (_cache.TryAdd(key, entry))
                {
                    Interlocked.Increment(ref _currentSize);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// 清理过期项目
            /// </summary>
            private void CleanupExpiredItems()
            {
                var cutoffTime = DateTime.UtcNow.AddMinutes(-5);
                var keysToRemove = new List<TKey>();

                foreach (var kvp in _cache)
                {
                    if (kvp.Value.LastAccessed < cutoffTime)
                    {
                        keysToRemove.Add(kvp.Key);
                    }
                }

                foreach (var key in keysToRemove)
                {
                    // Decrements only for keys this thread actually removed, so concurrent
                    // cleanups cannot count the same key twice.
                    if (_cache.TryRemove(key, out _))
                    {
                        Interlocked.Decrement(ref _currentSize);
                    }
                }
            }
        }

        /// <summary>
        /// 有限并发级别任务调度器
        /// </summary>
        private class LimitedConcurrencyLevelTaskScheduler : TaskScheduler, IDisposable
        {
            private readonly int _maxDegreeOfParallelism;
            /// <summary>
            /// One dedicated background thread per allowed degree, created up front; background
            /// threads do not keep the process alive.
            /// </summary>
            private readonly Thread[] _threads;
            private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
            private readonly object _syncLock = new object();
            private volatile bool _shutdown = false;
            /// <summary>
            /// Counts tasks currently executing on worker threads; read by TryExecuteTaskInline to
            /// cap inlining.
            /// </summary>
            private int _currentlyRunningTasks = 0;
            /// <summary>
            /// ThreadStatic, so it is true only on this scheduler's own worker threads.
            /// </summary>
            [ThreadStatic] private static bool _isWorkerThread;

            public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
            {
                if (maxDegreeOfParallelism < 1)
                    throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));

                _maxDegreeOfParallelism = maxDegreeOfParallelism;
                _threads = new Thread[_maxDegreeOfParallelism];

                for (int i = 0; i < _threads.Length; i++)
                {
                    _threads[i] = new Thread(ThreadWorker)
                    {
                        IsBackground = true,
                        Name = $"LimitedConcurrencyTaskScheduler-{i}"
                    };
                    _threads[i].Start();
                }
                Resources.ResourceManager.Track(this);
            }

            protected override void QueueTask(Task task)
            {
                lock (_syncLock)
                {
                    if (_shutdown)
                        throw new InvalidOperationException("Scheduler is shutting down");

                    _tasks.AddLast(task);
                    // Wakes waiting workers; all are pulsed, and those finding the list empty go
                    // back to waiting.
                    Monitor.PulseAll(_syncLock);
                }
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                // Inlines only on a worker, whose slot is already counted, and refuses once all
                // slots are busy, so inlined work does not exceed the limit.
                if (!_isWorkerThread || _currentlyRunningTasks >= _maxDegreeOfParallelism)
                    return false;

                // A queued task must be removed from the list first, otherwise a worker could run
                // it a second time.
                if (taskWasPreviouslyQueued && !TryDequeue(task))
                    return false;

                return TryExecuteTask(task);
            }

            protected override bool TryDequeue(Task task)
            {
                lock (_syncLock)
                {
                    // Also used by the task library to drop a cancelled task that has not started
                    // yet.
                    return _tasks.Remove(task);
                }
            }

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                lock (_syncLock)
                {
                    // Returns a copy so callers can enumerate without holding the lock.
                    return _tasks.ToArray();
                }
            }

            public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

            private void ThreadWorker()
            {
                _isWorkerThread = true;
                while (!_shutdown)
                {
                    Task task = null;

                    lock (_syncLock)
                    {
                        // Loops around Wait because a pulse can arrive while another worker has
                        // already taken the only task.
                        while (_tasks.Count == 0 && !_shutdown)
                        {
                            Monitor.Wait(_syncLock);
                        }

                        // On shutdown the worker exits immediately, leaving any still-queued tasks
                        // unrun.
                        if (_shutdown) return;

                        if (_tasks.Count > 0)
                        {
                            // Tasks are taken first in, first out from the head of the list.
                            task = _tasks.First.Value;
                            _tasks.RemoveFirst();
                        }
                    }

                    if (task != null)
                    {
                        // Raised outside the lock around execution only, so queued-but-waiting
                        // tasks are not counted.
                        Interlocked.Increment(ref _currentlyRunningTasks);
                        try
                        {
                            TryExecuteTask(task);
                        }
                        finally
                        {
                            Interlocked.Decrement(ref _currentlyRunningTasks);
                        }
                    }
                }
            }

            public void Dispose()
            {
                // Set before pulsing so every woken worker sees the flag and leaves its wait loop.
                _shutdown = true;
                lock (_syncLock)
                {
                    Monitor.PulseAll(_syncLock);
                }

                foreach (var thread in _threads)
                {
                    // Waits up to one second per thread; a thread still busy with a long task is
                    // left running, so Dispose can take roughly one second per such thread.
                    thread?.Join(1000); // 1秒超时
                }
            }
        }
    }

    /// <summary>
    /// 缓存条目
    /// </summary>
    internal class CacheEntry<T>
    {
        public T Value { get; set; }
        public DateTime LastAccessed { get; set; }
    }

    /// <summary>
    /// 任务指标
    /// </summary>
    internal class TaskMetrics
    {
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Null until the task completes; entries without it are never trimmed by
        /// CleanupOldMetrics.
        /// </summary>
        public DateTime? EndTime { get; set; }
        public long ElapsedMs { get; set; }
        public bool Success { get; set; }
    }

    /// <summary>
    /// 性能报告
    /// </summary>
    public class ConcurrencyPerformanceReport
    {
        public int ActiveTasks { get; set; }
        public int TotalTasksExecuted { get; set; }
        /// <summary>
        /// Milliseconds, averaged over successful and failed runs alike.
        /// </summary>
        public double AverageExecutionTime { get; set; }
        public int QueuedTasksCount { get; set; }
        public int TaskMetricsCount { get; set; }
        public int MaxConcurrency { get; set; }
        public int ProcessorCount { get; set; }

        public override string ToString()
        {
            return $"并发性能报告 - 活动任务: {ActiveTasks}, " +
                   $"总执行任务: {TotalTasksExecuted}, " +
                   $"平均执行时间: {AverageExecutionTime:F2}ms, " +
                   $"队列长度: {QueuedTasksCount}, " +
                   $"最大并发: {MaxConcurrency}, " +
                   $"处理器数: {ProcessorCount}";
        }
    }
}
