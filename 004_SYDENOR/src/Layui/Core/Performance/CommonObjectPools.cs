/*
 * Holds shared, process-wide pools for StringBuilder and for 1 KB and 64 KB byte arrays, plus a
 * factory for list pools and a text report of pool statistics. Only the StringBuilder pool resets
 * items on return. Returned byte arrays keep whatever they held before.
 */
using System.Collections.Generic;
using System.Text;

namespace Layui.Core.Performance
{
    /// <summary>
    /// 常用对象池定义
    /// </summary>
    public static class CommonObjectPools
    {
        /// <summary>
        /// StringBuilder池
        /// </summary>
        public static readonly ObjectPoolManager<StringBuilder> StringBuilderPool = new ObjectPoolManager<StringBuilder>(
            maxSize: 50,
            factory: () => new StringBuilder(256),
            resetAction: sb => sb.Clear());

        /// <summary>
        /// 小字节数组池
        /// </summary>
        public static readonly ObjectPoolManager<byte[]> SmallByteArrayPool = new ObjectPoolManager<byte[]>(
            maxSize: 100,
            factory: () => new byte[1024]);

        /// <summary>
        /// 大字节数组池
        /// </summary>
        public static readonly ObjectPoolManager<byte[]> LargeByteArrayPool = new ObjectPoolManager<byte[]>(
            maxSize: 20,
            factory: () => new byte[65536]);

        /// <summary>
        /// 获取列表对象池（需要指定类型参数）
        /// </summary>
        public static ObjectPoolManager<List<T>> GetListPool<T>(int maxSize = 50)
        {
            // Each call builds a new, independent pool, so callers must keep the returned instance
            // for any reuse to happen.
            return new ObjectPoolManager<List<T>>(
                maxSize: maxSize,
                factory: () => new List<T>(),
                resetAction: list => list.Clear());
        }

        /// <summary>
        /// 获取所有池的统计信息
        /// </summary>
        public static string GetAllPoolStats()
        {
            // Rents from the StringBuilder pool itself, so the StringBuilder figures in this
            // report already include this rent.
            var sb = StringBuilderPool.Rent();
            try
            {
                sb.AppendLine("=== 对象池统计信息 ===");
                
                var sbStats = StringBuilderPool.GetStats();
                // HitRate is formatted as a percentage; 0.7 appears as 70.00 % in a
                // culture-dependent format.
                sb.AppendLine($"StringBuilder池: 大小={sbStats.PoolSize}/{sbStats.MaxSize}, 命中率={sbStats.HitRate:P2}");
                
                var smallStats = SmallByteArrayPool.GetStats();
                sb.AppendLine($"小字节数组池: 大小={smallStats.PoolSize}/{smallStats.MaxSize}, 命中率={smallStats.HitRate:P2}");
                
                var largeStats = LargeByteArrayPool.GetStats();
                sb.AppendLine($"大字节数组池: 大小={largeStats.PoolSize}/{largeStats.MaxSize}, 命中率={largeStats.HitRate:P2}");
                
                return sb.ToString();
            }
            finally
            {
                // Returned in finally, after ToString has copied the text, because the pool's
                // reset action clears the builder.
                StringBuilderPool.Return(sb);
            }
        }
    }
}
