/*
 * Keeps reusable objects in a concurrent queue, with a separate size count capped at a maximum.
 * Rent takes a pooled object when one is available and otherwise calls the factory. Return resets
 * the object and keeps it only while the pool is below its cap. Counters for rents, creations and
 * kept returns feed PoolStats. The Using extensions wrap the rent-and-return pairing around a
 * delegate.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Layui.Core.Performance
{
    /// <summary>
    /// 对象池管理器 - 泛型对象池实现
    /// </summary>
    /// <typeparam name="T">对象类型</typeparam>
    public class ObjectPoolManager<T> : IDisposable where T : class
    {
        private readonly ConcurrentQueue<T> _pool;
        private readonly Func<T> _factory;
        private readonly Action<T>? _resetAction;
        private readonly int _maxSize;
        /// <summary>
        /// Tracks how many objects sit in _pool. It changes only under _sizeLock, so the cap check
        /// and the enqueue in Return happen together relative to other Returns.
        /// </summary>
        private int _currentSize;
        private readonly object _sizeLock = new object();
        private bool _disposed = false;

        // 统计信息
        private long _totalCreated = 0;
        /// <summary>
        /// Counts only returns actually kept; objects dropped by a full pool or a failed reset are
        /// not included.
        /// </summary>
        private long _totalReturned = 0;
        private long _totalRented = 0;

        /// <summary>
        /// 对象池统计信息
        /// </summary>
        public class PoolStats
        {
            /// <summary>
            /// 当前池中对象数量
            /// </summary>
            public int PoolSize { get; set; }
            
            /// <summary>
            /// 最大池大小
            /// </summary>
            public int MaxSize { get; set; }
            
            /// <summary>
            /// 总创建对象数
            /// </summary>
            public long TotalCreated { get; set; }
            
            /// <summary>
            /// 总返回对象数
            /// </summary>
            public long TotalReturned { get; set; }
            
            /// <summary>
            /// 总租借对象数
            /// </summary>
            public long TotalRented { get; set; }
            
            /// <summary>
            /// 命中率
            /// </summary>
            public double HitRate => TotalRented > 0 ? (double)(TotalRented - TotalCreated) / TotalRented : 0;
        }

        /// <summary>
        /// 初始化对象池
        /// </summary>
        /// <param name="maxSize">最大池大小</param>
        /// <param name="factory">对象工厂函数（当 T 没有无参构造函数时必须提供）</param>
        /// <param name="resetAction">对象重置操作</param>
        public ObjectPoolManager(int maxSize = 100, Func<T>? factory = null, Action<T>? resetAction = null)
        {
            _maxSize = maxSize;
            // The parameter is optional in the signature, but a null factory throws here.
            _factory = factory ?? throw new ArgumentNullException(nameof(factory), 
                "Factory function is required when T doesn't have a parameterless constructor");
            _resetAction = resetAction;
            _pool = new ConcurrentQueue<T>();
        }

        /// <summary>
        /// 租借对象
        /// </summary>
        /// <returns>对象实例</returns>
        public T Rent()
        {
            // Rent throws after Dispose, while Return silently ignores objects handed back after
            // Dispose.
            if (_disposed) throw new ObjectDisposedException(nameof(ObjectPoolManager<T>));

            // Counted before the code knows whether the object comes from the pool, so HitRate's
            // denominator covers every rent.
            System.Threading.Interlocked.Increment(ref _totalRented);

            if (_pool.TryDequeue(out T? item))
            {
                lock (_sizeLock)
                {
                    _currentSize--;
                }
                return item!;
            }

            // 池为空，创建新对象
            System.Threading.Interlocked.Increment(ref _totalCreated);
            // New objects are not passed through the reset action.
            return _factory();
        }

        /// <summary>
        /// 返回对象到池中
        /// </summary>
        /// <param name="item">要返回的对象</param>
        public void Return(T? item)
        {
            // Null objects and objects returned after Dispose are ignored.
            if (_disposed || item == null) return;

            try
            {
                // 重置对象状态
                _resetAction?.Invoke(item);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"对象重置失败: {ex.Message}");
                // 重置失败时丢弃对象
                return;
            }

            lock (_sizeLock)
            {
                // At the cap, the object is simply not kept and is left for the garbage collector.
                if (_currentSize < _maxSize)
                {
                    _pool.Enqueue(item);
                    _currentSize++;
                    System.Threading.Interlocked.Increment(ref _totalReturned);
                }
                // 如果池已满，直接丢弃对象
            }
        }

        /// <summary>
        /// 获取池统计信息
        /// </summary>
        public PoolStats GetStats()
        {
            // Counters are read without the lock. HitRate counts rents that did not create an
            // object. For example, 10 rents with 3 creations gives 0.7.
            return new PoolStats
            {
                PoolSize = _currentSize,
                MaxSize = _maxSize,
                TotalCreated = _totalCreated,
                TotalReturned = _totalReturned,
                TotalRented = _totalRented
            };
        }

        /// <summary>
        /// 清空对象池
        /// </summary>
        public void Clear()
        {
            // Drains the queue first, then zeroes the count under the lock.
            while (_pool.TryDequeue(out _)) { }
            lock (_sizeLock)
            {
                _currentSize = 0;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Only empties the queue; the pooled objects themselves are not disposed.
            Clear();
        }
    }

    /// <summary>
    /// 常用对象池扩展方法
    /// </summary>
    public static class ObjectPoolExtensions
    {
        /// <summary>
        /// 使用池中对象执行操作
        /// </summary>
        public static TResult Using<T, TResult>(this ObjectPoolManager<T> pool, Func<T, TResult> action) where T : class, new()
        {
            // The item goes back to the pool, and through its reset, in finally even if the action
            // throws, so the action must not keep a reference to it.
            var item = pool.Rent();
            try
            {
                return action(item);
            }
            finally
            {
                pool.Return(item);
            }
        }

        /// <summary>
        /// 使用池中对象执行操作
        /// </summary>
        public static void Using<T>(this ObjectPoolManager<T> pool, Action<T> action) where T : class, new()
        {
            var item = pool.Rent();
            try
            {
                action(item);
            }
            finally
            {
                pool.Return(item);
            }
        }
    }
}
