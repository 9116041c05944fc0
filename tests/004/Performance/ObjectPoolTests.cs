/*
 * Tests ObjectPoolManager's reuse, size cap, reset handling, statistics and disposal, and the
 * shared CommonObjectPools. The pool keeps only objects that pass the reset action and fit under
 * its cap, and it builds new objects from the factory when empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Layui.Core.Performance;
using Xunit;

namespace Tests.Sydenor
{
    public class ObjectPoolTests
    {
        [Fact]
        public void Pool_ReusesResetObjects_UpToItsCap_AndCountsHits()
        {
            // Trace with a cap of 1. Two rents create two lists. Returning first clears it and
            // keeps it. Returning second is discarded because the pool is full. The next rent
            // reuses first and the last creates a third list. That gives 4 rented, 3 created, 1
            // returned, a hit rate of 1/4 = 0.25 and an empty pool.
            var pool = new ObjectPoolManager<List<int>>(1, () => new List<int>(), list => list.Clear());
            var first = pool.Rent();
            var second = pool.Rent();
            first.Add(1);
            pool.Return(first);
            pool.Return(second);

            var again = pool.Rent();
            Assert.Same(first, again);
            Assert.Empty(again);
            Assert.NotSame(second, pool.Rent());
            var stats = pool.GetStats();
            Assert.Equal((0, 4L, 3L, 1L), (stats.PoolSize, stats.TotalRented, stats.TotalCreated, stats.TotalReturned));
            Assert.Equal(0.25, stats.HitRate);
        }

        [Fact]
        public void Pool_DropsWhatFailsItsReset_AndRefusesRentsOnceDisposed()
        {
            Assert.Throws<ArgumentNullException>(() => new ObjectPoolManager<StringBuilder>());
            var pool = new ObjectPoolManager<StringBuilder>(5, () => new StringBuilder(),
                sb => { if (sb.Length > 0) throw new InvalidOperationException(); });
            pool.Return(pool.Rent().Append("x"));
            pool.Return(null);
            Assert.Equal(0, pool.GetStats().PoolSize);
            pool.Return(pool.Rent());
            Assert.Equal(1, pool.GetStats().PoolSize);

            pool.Dispose();
            // Dispose empties the pool, and any later Rent throws.
            Assert.Equal(0, pool.GetStats().PoolSize);
            Assert.Throws<ObjectDisposedException>(() => pool.Rent());
        }

        /// <summary>
        /// CommonObjectPools is static, so this class shares the StaticStateCollection with the
        /// other tests that touch process-wide state.
        /// </summary>
        [Collection(StaticStateCollection.Name)]
        public class Common
        {
            [Fact]
            public void StringBuilderPool_ClearsReturnedBuilders_AndTheReportNamesEveryPool()
            {
                var sb = CommonObjectPools.StringBuilderPool.Rent().Append("旧");
                CommonObjectPools.StringBuilderPool.Return(sb);
                // Return clears the builder itself, so the caller's reference now has length 0.
                Assert.Equal(0, sb.Length);

                var report = CommonObjectPools.GetAllPoolStats();
                Assert.Contains("StringBuilder池: 大小=", report);
                Assert.Contains("小字节数组池: 大小=", report);
                Assert.Contains("大字节数组池: 大小=", report);
            }
        }
    }
}
