using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Layui.Core.Concurrency;
using Xunit;
using IThreadPoolWorkItem = Layui.Core.Concurrency.IThreadPoolWorkItem;
using M = Layui.Core.Concurrency.HighPerformanceConcurrencyManager;

namespace Tests.Sydenor
{
    /// <summary>Tests that touch 004's static state run one at a time.</summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class StaticStateCollection
    {
        public const string Name = "004 static state";
        public static readonly TimeSpan Long = TimeSpan.FromSeconds(30);
    }

    [Collection(StaticStateCollection.Name)]
    public class HighPerformanceConcurrencyManagerTests
    {
        private static readonly TimeSpan Long = StaticStateCollection.Long;

        private class Item : IThreadPoolWorkItem
        {
            public void Execute() { }
        }

        [Fact]
        public async Task ExecuteAsync_RunsBothForms_PassesExceptionsOn_AndCounts()
        {
            var executed = M.TotalTasksExecuted;
            var active = M.ActiveTasks;
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var gate = new ManualResetEventSlim();
            var blocked = M.ExecuteAsync(() => { started.SetResult(true); gate.Wait(Long); return 7; });
            await started.Task.WaitAsync(Long);
            Assert.Equal(active + 1, M.ActiveTasks);
            gate.Set();
            Assert.Equal(7, await blocked.WaitAsync(Long));

            var ran = false;
            await M.ExecuteAsync(() => { ran = true; }, TaskPriority.Low, "action").WaitAsync(Long);
            Assert.True(ran);
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(
                () => M.ExecuteAsync<int>(() => throw new InvalidOperationException("坏")).WaitAsync(Long));
            Assert.Equal("坏", ex.Message);

            Assert.Equal(active, M.ActiveTasks);
            Assert.Equal(executed + 3, M.TotalTasksExecuted);
        }

        [Fact]
        public async Task ExecuteHighPriorityAsync_RunsOnItsOwnScheduler()
        {
            var scheduler = await M.ExecuteHighPriorityAsync(() => TaskScheduler.Current, "high").WaitAsync(Long);
            Assert.NotSame(TaskScheduler.Default, scheduler);
            Assert.Equal(M.MaxConcurrency, scheduler.MaximumConcurrencyLevel);
            Assert.Same(scheduler, await M.ExecuteAsync(() => TaskScheduler.Current, TaskPriority.High).WaitAsync(Long));
        }

        [Fact]
        public async Task ExecuteHighPriorityAsync_CallersBlockingOnTheTasks_NeverRunMoreThanTheLimit()
        {
            int level = await M.ExecuteHighPriorityAsync(() => TaskScheduler.Current.MaximumConcurrencyLevel).WaitAsync(Long);
            int running = 0, max = 0;
            var sync = new object();
            Func<int> work = () =>
            {
                var now = Interlocked.Increment(ref running);
                lock (sync) max = Math.Max(max, now);
                Thread.Sleep(1);
                return Interlocked.Decrement(ref running);
            };
            for (int round = 0; round < 150; round++)
            {
                var tasks = Enumerable.Range(0, level * 4).Select(_ => M.ExecuteHighPriorityAsync(work)).ToArray();
                Parallel.For(0, 4, caller =>
                {
                    for (int i = tasks.Length - 1 - caller; i >= 0; i -= 4)
                        _ = tasks[i].Result;
                });
            }
            Assert.InRange(max, 1, level);
        }

        [Fact]
        public async Task ExecuteInParallelAsync_KeepsInputOrder_AndRespectsTheCap()
        {
            int running = 0, max = 0;
            var sync = new object();
            var twoIn = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var gate = new ManualResetEventSlim();
            var functions = Enumerable.Range(0, 5).Select(i => (Func<int>)(() =>
            {
                var now = Interlocked.Increment(ref running);
                lock (sync) max = Math.Max(max, now);
                if (now == 2) twoIn.TrySetResult(true);
                gate.Wait(Long);
                Interlocked.Decrement(ref running);
                return i * 10;
            })).ToList();

            var all = M.ExecuteInParallelAsync(functions, 2);
            await twoIn.Task.WaitAsync(Long);
            gate.Set();
            Assert.Equal(new[] { 0, 10, 20, 30, 40 }, await all.WaitAsync(Long));
            Assert.Equal(2, max);
        }

        [Fact]
        public async Task ExecuteInParallelAsync_DefaultsToMaxConcurrency_AndRejectsABadCap()
        {
            Assert.Equal(new[] { 1 }, await M.ExecuteInParallelAsync(new Func<int>[] { () => 1 }).WaitAsync(Long));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => M.ExecuteInParallelAsync(new Func<int>[] { () => 1 }, 0));
        }

        [Fact]
        public async Task GetPerformanceReport_CountsTasks_AndOneMetricsEntryPerNameWhenDetailed()
        {
            var before = M.GetPerformanceReport();
            var name = "report-" + Guid.NewGuid().ToString("N");
            M.EnableDetailedMetrics = true;
            try
            {
                await M.ExecuteAsync(() => 1, TaskPriority.Normal, name).WaitAsync(Long);
                await M.ExecuteAsync(() => 2, TaskPriority.Normal, name).WaitAsync(Long);
            }
            finally
            {
                M.EnableDetailedMetrics = false;
            }
            await M.ExecuteAsync(() => 3, TaskPriority.Normal, "undetailed").WaitAsync(Long);

            var report = M.GetPerformanceReport();
            Assert.Equal(before.TotalTasksExecuted + 3, report.TotalTasksExecuted);
            Assert.Equal(before.TaskMetricsCount + 1, report.TaskMetricsCount);
            Assert.Contains("总执行任务: " + report.TotalTasksExecuted, report.ToString());
        }

        [Fact]
        public async Task WorkQueue_KeepsItsCapacity_AndTryDequeueTakesTheSlotDequeueAsyncWouldWaitFor()
        {
            var capacity = M.QueueCapacity;
            M.QueueCapacity = 2;
            try
            {
                var queue = new M.ThreadPoolWorkQueue();
                IThreadPoolWorkItem a = new Item(), b = new Item(), c = new Item();
                Assert.True(queue.TryEnqueue(a));
                Assert.True(queue.TryEnqueue(b));
                Assert.False(queue.TryEnqueue(c));
                Assert.Equal(2, queue.Count);

                Assert.True(queue.TryDequeue(out var first));
                Assert.Same(a, first);
                Assert.Same(b, await queue.DequeueAsync().WaitAsync(Long));
                var pending = queue.DequeueAsync();
                Assert.False(pending.IsCompleted);
                Assert.True(queue.TryEnqueue(c));
                Assert.Same(c, await pending.WaitAsync(Long));
                Assert.False(queue.TryDequeue(out _));
                Assert.Equal(0, queue.Count);
            }
            finally
            {
                M.QueueCapacity = capacity;
            }
        }

        [Fact]
        public async Task WorkQueue_DequeueAsyncEndsOnCancellation_LeavingLaterItemsQueued()
        {
            var queue = new M.ThreadPoolWorkQueue();
            using var cts = new CancellationTokenSource();
            var pending = queue.DequeueAsync(cts.Token);
            cts.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => pending.WaitAsync(Long));
            Assert.True(queue.TryEnqueue(new Item()));
            Assert.True(queue.TryDequeue(out var item));
            Assert.NotNull(item);
        }

        [Fact]
        public void LockFreeCache_RefusesPastCapacity_UntilAnEntryGoesUnusedFiveMinutes()
        {
            var cache = new M.LockFreeCache<string, int>(2);
            Assert.True(cache.TryAdd("a", 1));
            Assert.False(cache.TryAdd("a", 9));
            Assert.True(cache.TryAdd("b", 2));
            Assert.False(cache.TryAdd("c", 3));

            var entries = (IDictionary)cache.GetType().GetField("_cache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cache);
            foreach (var entry in entries.Values)
                entry.GetType().GetProperty("LastAccessed").SetValue(entry, DateTime.UtcNow.AddMinutes(-6));
            Assert.True(cache.TryGet("b", out var b));
            Assert.Equal(2, b);

            Assert.True(cache.TryAdd("c", 3));
            Assert.False(cache.TryGet("a", out _));
            Assert.True(cache.TryGet("c", out var c));
            Assert.Equal(3, c);
        }
    }
}
