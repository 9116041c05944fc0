/*
 * Drives AsyncDataPipeline<int> through its batching. Items are grouped up to batchSize before the
 * handler runs, a partial batch goes out once batchTimeout passes, stopping or disposing flushes
 * whatever is still queued, and a full queue refuses an item at once and counts the drop. Handlers
 * signal through TaskCompletionSource objects so the tests wait on events rather than sleeps, and
 * every wait is capped at StaticStateCollection.Long.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Layui.Core.Performance;
using Xunit;

namespace Tests.Sydenor
{
    public class AsyncDataPipelineTests
    {
        private static readonly TimeSpan Long = StaticStateCollection.Long;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Pipeline_DeliversFullBatches_AndOnStopOrDisposeTheItemsStillQueued(bool dispose)
        {
            var batches = new ConcurrentQueue<int[]>();
            var allIn = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // With an hour-long timeout, item 7 can only be delivered by the flush on stop or
            // dispose.
            var pipeline = new AsyncDataPipeline<int>(batch =>
            {
                batches.Enqueue(batch);
                if (batches.Sum(b => b.Length) == 7) allIn.TrySetResult(true);
                return Task.CompletedTask;
            }, batchSize: 3, batchTimeout: TimeSpan.FromHours(1));

            for (int i = 1; i <= 7; i++)
                Assert.True(pipeline.TryEnqueue(i));
            if (dispose) pipeline.Dispose();
            else await pipeline.StopAsync().WaitAsync(Long);
            await allIn.Task.WaitAsync(Long);

            // Seven items with a batch size of 3 arrive as 3, 3 and 1, in order.
            Assert.Equal(new[] { "1,2,3", "4,5,6", "7" }, batches.Select(b => string.Join(",", b)));
            // Once stopped or disposed, the pipeline accepts nothing more.
            Assert.False(pipeline.TryEnqueue(8));
            Assert.Equal(7, pipeline.Stats.TotalProcessed);
        }

        [Fact]
        public async Task Pipeline_DeliversAPartialBatchOnceItsTimeoutPasses()
        {
            var delivered = new TaskCompletionSource<int[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var pipeline = new AsyncDataPipeline<int>(batch =>
            {
                delivered.TrySetResult(batch);
                return Task.CompletedTask;
            }, batchSize: 100, batchTimeout: TimeSpan.FromMilliseconds(20));

            // A single item, far below the batch size of 100, goes out alone after the 20 ms
            // timeout.
            Assert.True(await pipeline.EnqueueAsync(42).WaitAsync(Long));
            Assert.Equal(new[] { 42 }, await delivered.Task.WaitAsync(Long));
        }

        [Fact]
        public async Task TryEnqueue_RefusesAtOnceWhenTheQueueIsFull_AndCountsTheDrop()
        {
            var busy = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var release = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var batches = new ConcurrentQueue<int[]>();
            // With capacity 1 and a batch size of 1, the handler holds item 1 until release. Item
            // 2 then fills the single queue slot.
            var pipeline = new AsyncDataPipeline<int>(async batch =>
            {
                batches.Enqueue(batch);
                busy.TrySetResult(true);
                await release.Task;
            }, capacity: 1, batchSize: 1);

            Assert.True(pipeline.TryEnqueue(1));
            await busy.Task.WaitAsync(Long);
            Assert.True(pipeline.TryEnqueue(2));
            // Item 3 is tried on another task with a time cap, so a TryEnqueue that blocked would
            // fail the test instead of hanging it.
            Assert.False(await Task.Run(() => pipeline.TryEnqueue(3)).WaitAsync(Long));
            Assert.Equal(1, pipeline.GetPerformanceStats().TotalDropped);

            release.SetResult(true);
            await pipeline.StopAsync().WaitAsync(Long);
            // The refused item 3 is never delivered.
            Assert.Equal(new[] { 1, 2 }, batches.SelectMany(b => b));
        }
    }
}
