/*
 * Runs work items on the shared .NET thread pool and labels each one with a name, so the code can
 * count how many items for that name are queued or running. The three submit methods follow the
 * same pattern. Each one increments the name's counter in a shared concurrent dictionary before
 * queueing. It decrements the counter in a finally block, never going below zero. Any exception
 * goes to the caller's callback or else to the console. A background loop started by the static
 * constructor removes names whose count has dropped to zero every five minutes. The monitoring
 * methods pair a name's count with thread-pool figures that cover the whole process.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SYDENOR.Common
{
    /// <summary>
    /// 线程池调度工具类
    /// </summary>
    public static class ThreadPoolUtils
    {
        // 任务计数（用于线程池利用率统计）
        private static readonly ConcurrentDictionary<string, int> _taskCounts;

        /// <summary>
        /// Runs once, before the class is first used, so the cleanup loop is running before any
        /// task is counted.
        /// </summary>
        static ThreadPoolUtils()
        {
            // The dictionary must be assigned before StartCleanupTask, because the cleanup loop
            // reads it.
            _taskCounts = new ConcurrentDictionary<string, int>();
            StartCleanupTask();
        }

        /// <summary>
        /// 基础调度方法：提交无参数、无返回值的同步任务到线程池
        /// </summary>
        public static void QueueTask(Action action, string poolName = "默认线程池", Action<Exception> onException = null)
        {
            // Validation comes before the counter increment, so a rejected call leaves the counts
            // unchanged.
            if (action == null)
                throw new ArgumentNullException(nameof(action), "任务不能为空");

            // 记录任务计数
            _taskCounts.AddOrUpdate(poolName, 1, (_, count) => count + 1);

            // The counter was raised before queueing, so GetTaskCount includes items still waiting
            // for a pool thread as well as running ones.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Every exception from the action is caught here, so none escapes onto the pool
                // thread.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The callback runs on the pool thread that ran the action. Only the default
                    // handler is used when no callback is given.
                    if (onException != null)
                        onException(ex);
                    else
                        HandleExceptionDefault(poolName, ex);
                }
                finally
                {
                    // 任务完成，减少计数
                    _taskCounts.AddOrUpdate(poolName, 0, (__, count) => Math.Max(0, count - 1));
                }
            });
        }

        /// <summary>
        /// 带超时控制的调度方法：任务在指定时间内未完成则自动取消
        /// </summary>
        public static void QueueTaskWithTimeout(Action<CancellationToken> action, TimeSpan timeout, string poolName = "默认线程池", Action<Exception> onException = null)
        {
            // Both checks run before the counter is touched. For example, a timeout of
            // TimeSpan.Zero or any negative value throws without queueing anything.
            if (action == null)
                throw new ArgumentNullException(nameof(action), "任务不能为空");
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), "超时时间必须大于0");

            _taskCounts.AddOrUpdate(poolName, 1, (_, count) => count + 1);

            ThreadPool.QueueUserWorkItem(_ =>
            {
                // cts is declared outside the try so the catch filter and the finally block can
                // see it. It stays null if construction throws.
                CancellationTokenSource cts = null;
                try
                {
                    // The timeout clock starts when a pool thread picks up the item, not when it
                    // was queued, so time spent waiting in the queue is not counted.
                    cts = new CancellationTokenSource(timeout);
                    // Cancellation is cooperative: the action must check or pass on the token
                    // itself, or it runs past the timeout.
                    action(cts.Token);
                }
                catch (OperationCanceledException ex) when (cts != null && cts.IsCancellationRequested)
                {
                    // Only reached when this item's own token has fired. An
                    // OperationCanceledException from some other token falls through to the
                    // general catch instead. For example, a 500 ms timeout produces a message
                    // ending in "超时时间：500ms", with the original exception kept as the inner
                    // exception.
                    var timeoutEx = new TimeoutException($"线程池 {poolName} 任务超时（超时时间：{timeout.TotalMilliseconds}ms）", ex);
                    if (onException != null)
                        onException(timeoutEx);
                    else
                        HandleExceptionDefault(poolName, timeoutEx);
                }
                catch (Exception ex)
                {
                    if (onException != null)
                        onException(ex);
                    else
                        HandleExceptionDefault(poolName, ex);
                }
                finally
                {
                    // The token source is disposed before the counter drops, whichever catch
                    // branch ran.
                    cts?.Dispose();
                    // AddOrUpdate adds the value 0 if the name was removed meanwhile. Otherwise
                    // the count goes down by one, floored at zero.
                    _taskCounts.AddOrUpdate(poolName, 0, (__, count) => Math.Max(0, count - 1));
                }
            });
        }

        /// <summary>
        /// 异步任务调度方法：提交异步任务到线程池
        /// </summary>
        public static void QueueTaskAsync(Func<Task> asyncAction, string poolName = "默认线程池", Action<Exception> onException = null)
        {
            // A null delegate is rejected before counting, just as in the synchronous methods.
            if (asyncAction == null)
                throw new ArgumentNullException(nameof(asyncAction), "异步任务不能为空");

            _taskCounts.AddOrUpdate(poolName, 1, (_, count) => count + 1);

            // The async lambda is async void, so the pool thread is released at the first await
            // that does not complete at once.
            ThreadPool.QueueUserWorkItem(async _ =>
            {
                try
                {
                    // Because the finally block runs only after this await finishes, the count
                    // stays raised until the returned Task completes. Exceptions thrown
                    // synchronously by asyncAction() are caught too.
                    await asyncAction().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (onException != null)
                        onException(ex);
                    else
                        HandleExceptionDefault(poolName, ex);
                }
                finally
                {
                    // Decrements only after the awaited Task has completed or failed, floored at
                    // zero.
                    _taskCounts.AddOrUpdate(poolName, 0, (__, count) => Math.Max(0, count - 1));
                }
            });
        }

        /// <summary>
        /// 获取线程池当前任务数
        /// </summary>
        public static int GetTaskCount(string poolName)
        {
            // A name that was never used, or was removed by the cleanup, reports 0, the same as an
            // idle one.
            return _taskCounts.TryGetValue(poolName, out var count) ? count : 0;
        }

        /// <summary>
        /// 获取所有线程池名称
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetAllPoolNames()
        {
            // Returns a copy of the keys, so callers can enumerate it while other threads change
            // the dictionary.
            return _taskCounts.Keys.ToList();
        }

        /// <summary>
        /// 获取线程池监控数据
        /// </summary>
        public static ThreadPoolMonitorInfo GetMonitorInfo(string poolName)
        {
            // These three calls read process-wide thread-pool figures, so every name gets
            // identical thread numbers. Only CurrentTaskCount differs between names.
            ThreadPool.GetAvailableThreads(out int availableWorker, out int availableIO);
            ThreadPool.GetMaxThreads(out int maxWorker, out int maxIO);
            ThreadPool.GetMinThreads(out int minWorker, out int minIO);

            // Busy is derived as Max minus Available. For example, Max 1000 and Available 993
            // gives Busy 7.
            return new ThreadPoolMonitorInfo
            {
                PoolName = poolName,
                CurrentTaskCount = GetTaskCount(poolName),
                WorkerThreads = new ThreadPoolThreadInfo
                {
                    Available = availableWorker,
                    Max = maxWorker,
                    Min = minWorker,
                    Busy = maxWorker - availableWorker
                },
                IoThreads = new ThreadPoolThreadInfo
                {
                    Available = availableIO,
                    Max = maxIO,
                    Min = minIO,
                    Busy = maxIO - availableIO
                }
            };
        }

        // 启动清理任务
        private static void StartCleanupTask()
        {
            // StartNew with an async lambda returns the outer task at the first await. From then
            // on, LongRunning no longer applies and the loop continues on pool threads after each
            // delay.
            Task.Factory.StartNew(async () =>
            {
                // The loop never ends and its task is never awaited.
                while (true)
                {
                    try
                    {
                        // Takes a snapshot of the keys, so items queued during the scan do not
                        // disturb the enumeration.
                        var poolsToClean = _taskCounts.Keys.ToList();
                        foreach (var pool in poolsToClean)
                        {
                            // A name is removed only while its count is zero or below, so names
                            // with queued or running items stay.
                            if (_taskCounts.TryGetValue(pool, out var count) && count <= 0)
                            {
                                // This removal succeeds only if the stored value still equals
                                // count. If a new item raised the count between the read and this
                                // call, the name is kept.
                                _taskCounts.TryRemove(new System.Collections.Generic.KeyValuePair<string, int>(pool, count));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the loop goes on to the next pass.
                        Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 线程池计数清理任务异常：{ex.Message}");
                    }
                    // The first pass runs immediately, and each later pass waits five minutes
                    // after the previous one ends.
                    await Task.Delay(TimeSpan.FromMinutes(5)).ConfigureAwait(false);
                }
            }, TaskCreationOptions.LongRunning);
        }

        // 默认异常处理
        private static void HandleExceptionDefault(string poolName, Exception ex)
        {
            // Writes the pool name, the message and the stack trace to the console.
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 线程池 {poolName} 任务异常：{ex.Message}\n堆栈信息：{ex.StackTrace}");
        }
    }

    /// <summary>
    /// 线程池监控信息类
    /// </summary>
    public class ThreadPoolMonitorInfo
    {
        /// <summary>
        /// Both defaults are non-null, so a new instance can be read without null checks.
        /// </summary>
        public string PoolName { get; set; } = string.Empty;
        /// <summary>
        /// Copied from GetTaskCount when the instance is built, so it is a snapshot and not a live
        /// value.
        /// </summary>
        public int CurrentTaskCount { get; set; }
        public ThreadPoolThreadInfo WorkerThreads { get; set; } = new ThreadPoolThreadInfo();
        public ThreadPoolThreadInfo IoThreads { get; set; } = new ThreadPoolThreadInfo();
    }

    /// <summary>
    /// 线程池线程信息类
    /// </summary>
    public class ThreadPoolThreadInfo
    {
        /// <summary>
        /// Busy is not computed by this class; GetMonitorInfo fills it in as Max minus Available.
        /// </summary>
        public int Available { get; set; }
        public int Max { get; set; }
        public int Min { get; set; }
        public int Busy { get; set; }
    }
}
