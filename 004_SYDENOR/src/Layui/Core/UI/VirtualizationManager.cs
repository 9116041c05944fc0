/*
 * Keeps a static, thread-safe registry of viewport containers keyed by generated IDs. Helpers use
 * that registry to compute visible index ranges, slice data to a range, cache rendered Visuals per
 * item index, choose a level of detail and downsample to it. Callers register a container first
 * and pass its ID to the other methods. An unknown ID makes them fall back to an empty range, a
 * fresh uncached render or High detail. Most calls refresh the container's LastAccessed time. A
 * background timer uses that time to drop containers idle for an hour and cache entries unused for
 * five minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Layui.Core.Concurrency;
using SYDENOR.Common;

namespace Layui.Core.UI
{
    /// <summary>
    /// UI虚拟化管理器 - 提供高效的大数据渲染虚拟化功能
    /// </summary>
    public static class VirtualizationManager
    {
        /// <summary>
        /// 默认视口缓冲区大小（数据点数量）
        /// </summary>
        public static int DefaultViewportBuffer { get; set; } = 100;

        /// <summary>
        /// 默认虚拟化像素密度
        /// </summary>
        public static double DefaultPixelPerDataPoint { get; set; } = 1.0;

        /// <summary>
        /// 虚拟化优化间隔
        /// </summary>
        public static TimeSpan OptimizationInterval { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// 是否启用渲染缓存
        /// </summary>
        public static bool EnableRenderCaching { get; set; } = true;

        /// <summary>
        /// 是否启用层级细节（LOD）
        /// </summary>
        public static bool EnableLevelOfDetail { get; set; } = true;

        /// <summary>
        /// 是否启用详细日志
        /// </summary>
        public static bool EnableDetailedLogging { get; set; } = false;

        /// <summary>
        /// Created once in the static constructor and disposed only by Shutdown; the field is
        /// readonly, so the periodic pass cannot be restarted after Shutdown.
        /// </summary>
        private static readonly Timer _optimizationTimer;
        /// <summary>
        /// Shared by every public method and by the timer callback on a thread-pool thread, which
        /// is why a ConcurrentDictionary is used; enumerating it while other threads add or remove
        /// entries does not throw.
        /// </summary>
        private static readonly ConcurrentDictionary<string, VirtualizedContainer> _containers = new ConcurrentDictionary<string, VirtualizedContainer>();

        static VirtualizationManager()
        {
            // OptimizationInterval is read only here, at type initialization, for both the first
            // delay and the period, so assigning the property later does not change the timer.
            _optimizationTimer = new Timer(PerformOptimization, null, OptimizationInterval, OptimizationInterval);
            LogInfo("UI虚拟化管理器已初始化");
        }

        #region 公共方法

        /// <summary>
        /// 注册虚拟化容器
        /// </summary>
        /// <param name="viewportSize">视口大小</param>
        /// <param name="mode">虚拟化模式</param>
        /// <returns>容器ID</returns>
        public static string RegisterContainer(Size viewportSize, VirtualizationMode mode = VirtualizationMode.DataVirtualization)
        {
            // The "N" format gives 32 hex digits without hyphens; a fresh GUID makes a collision
            // on TryAdd practically impossible, so its result is not checked.
            var containerId = Guid.NewGuid().ToString("N");
            var container = new VirtualizedContainer
            {
                Id = containerId,
                ViewportSize = viewportSize,
                Mode = mode,
                VisibleRange = new VirtualRange(0, 0),
                CacheEntries = new ConcurrentDictionary<int, RenderCacheEntry>(),
                CreatedAt = DateTime.Now,
                LastAccessed = DateTime.Now
            };

            // The container starts with an empty cache and a [0, 0] range, and its LastAccessed is
            // set now, so the idle check starts counting from registration.
            _containers.TryAdd(containerId, container);
            LogInfo($"虚拟化容器 {containerId} 已注册，模式: {mode}");
            return containerId;
        }

        /// <summary>
        /// 注销虚拟化容器
        /// </summary>
        /// <param name="containerId">容器ID</param>
        /// <returns>是否成功</returns>
        public static bool UnregisterContainer(string containerId)
        {
            // Returns false for an unknown ID, including one the timer pass already removed for
            // being idle. Clearing the cache drops this container's references to its cached
            // Visuals.
            if (_containers.TryRemove(containerId, out var container))
            {
                container.CacheEntries.Clear();
                LogInfo($"虚拟化容器 {containerId} 已注销");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新视口大小
        /// </summary>
        /// <param name="containerId">容器ID</param>
        /// <param name="newSize">新视口大小</param>
        public static void UpdateViewportSize(string containerId, Size newSize)
        {
            if (_containers.TryGetValue(containerId, out var container))
            {
                container.ViewportSize = newSize;
                container.LastAccessed = DateTime.Now;
                // This only refreshes LastAccessed; the visible range is recomputed only on the
                // next CalculateVisibleRange call.
                InvalidateVisibleRange(containerId);
            }
        }

        /// <summary>
        /// 计算可见范围
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="containerId">容器ID</param>
        /// <param name="dataSource">数据源</param>
        /// <param name="scrollOffset">滚动偏移</param>
        /// <param name="itemSize">单项大小</param>
        /// <returns>可见范围</returns>
        public static VirtualRange CalculateVisibleRange<T>(
            string containerId,
            IList<T> dataSource,
            double scrollOffset,
            double itemSize)
        {
            // Items are assumed laid out horizontally: the viewport width divided by itemSize
            // gives the visible count. DefaultViewportBuffer items are added before the first
            // visible item and twice that after the visible span. Unknown containers and null or
            // empty data return [0, 0].
            if (!_containers.TryGetValue(containerId, out var container))
            {
                return new VirtualRange(0, 0);
            }

            container.LastAccessed = DateTime.Now;

            if (dataSource == null || dataSource.Count == 0)
            {
                return new VirtualRange(0, 0);
            }

            // 计算可见项数
            var visibleItems = Math.Ceiling(container.ViewportSize.Width / itemSize);
            
            // 计算起始和结束索引
            var startIndex = Math.Max(0, Math.Floor(scrollOffset / itemSize) - DefaultViewportBuffer);
            // Example with width 800, itemSize 10, scrollOffset 5000, 1000 items and buffer 100:
            // visibleItems is 80 and startIndex is 500 - 100 = 400. endIndex is min(999, 400 + 80
            // + 200) = 680, giving [400, 680]. Near the top, startIndex clamps to 0 and endIndex
            // becomes 280.
            var endIndex = Math.Min(
                dataSource.Count - 1,
                startIndex + visibleItems + DefaultViewportBuffer * 2);

            var range = new VirtualRange((int)startIndex, (int)endIndex);
            // The last computed range is stored on the container and also returned; the double
            // values are truncated to int here.
            container.VisibleRange = range;

            if (EnableDetailedLogging)
            {
                LogInfo($"容器 {containerId} 可见范围: {startIndex} - {endIndex} (总数据: {dataSource.Count})");
            }

            return range;
        }

        /// <summary>
        /// 获取虚拟化的数据子集
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="containerId">容器ID</param>
        /// <param name="dataSource">完整数据源</param>
        /// <param name="range">可见范围</param>
        /// <param name="itemRenderer">项渲染器</param>
        /// <returns>虚拟化数据子集</returns>
        public static VirtualizedData<T> GetVirtualizedData<T>(
            string containerId,
            IList<T> dataSource,
            VirtualRange range,
            Func<T, int, object> itemRenderer = null)
        {
            // The returned data carries the range that was passed in, even when the loop clips it
            // to the data length, so Items.Count can be smaller than Range.Count.
            if (!_containers.TryGetValue(containerId, out var container))
            {
                return new VirtualizedData<T>(new List<VirtualizedItem<T>>(), new VirtualRange(0, 0));
            }

            container.LastAccessed = DateTime.Now;

            var virtualizedItems = new List<VirtualizedItem<T>>();

            // Both ends of the range are inclusive, and the extra bound on dataSource.Count stops
            // a range computed for a longer list from indexing past the end. When itemRenderer is
            // null, RenderedContent stays null.
            for (int i = range.StartIndex; i <= range.EndIndex && i < dataSource.Count; i++)
            {
                var item = new VirtualizedItem<T>
                {
                    Index = i,
                    Data = dataSource[i],
                    RenderedContent = itemRenderer?.Invoke(dataSource[i], i)
                };
                virtualizedItems.Add(item);
            }

            return new VirtualizedData<T>(virtualizedItems, range);
        }

        /// <summary>
        /// 创建或获取渲染缓存
        /// </summary>
        /// <param name="containerId">容器ID</param>
        /// <param name="itemIndex">项索引</param>
        /// <param name="renderFunction">渲染函数</param>
        /// <param name="forceUpdate">强制更新</param>
        /// <returns>渲染结果</returns>
        public static Visual GetOrCreateRenderCache(
            string containerId,
            int itemIndex,
            Func<Visual> renderFunction,
            bool forceUpdate = false)
        {
            // With caching turned off or an unknown container, renderFunction runs on every call
            // and nothing is stored.
            if (!EnableRenderCaching || !_containers.TryGetValue(containerId, out var container))
            {
                return renderFunction();
            }

            container.LastAccessed = DateTime.Now;

            // A hit returns the stored Visual without calling renderFunction. It refreshes
            // LastAccessed, which keeps the entry alive through CleanupCache, and increments
            // AccessCount.
            if (!forceUpdate && container.CacheEntries.TryGetValue(itemIndex, out var existingEntry))
            {
                existingEntry.LastAccessed = DateTime.Now;
                existingEntry.AccessCount++;
                return existingEntry.Visual;
            }

            var visual = renderFunction();
            var newEntry = new RenderCacheEntry
            {
                Visual = visual,
                CreatedAt = DateTime.Now,
                LastAccessed = DateTime.Now,
                AccessCount = 1
            };

            // On a miss or forced update the new entry replaces any existing one for the index.
            // Another thread may have cached the same index meanwhile, and the last writer wins.
            container.CacheEntries.AddOrUpdate(itemIndex, newEntry, (key, existing) => newEntry);
            return visual;
        }

        /// <summary>
        /// 计算层级细节（LOD）
        /// </summary>
        /// <param name="containerId">容器ID</param>
        /// <param name="zoomLevel">缩放级别</param>
        /// <param name="dataPointCount">数据点数量</param>
        /// <returns>适当的LOD级别</returns>
        public static LevelOfDetail CalculateLevelOfDetail(string containerId, double zoomLevel, int dataPointCount)
        {
            // Returning High when LOD is disabled or the container is unknown makes
            // ApplyDownsampling pass the data through unchanged.
            if (!EnableLevelOfDetail || !_containers.TryGetValue(containerId, out var container))
            {
                return LevelOfDetail.High;
            }

            // Either condition alone can lower detail. Zoom 0.3 with 5000 points gives Medium, and
            // zoom 1.0 with 60000 points gives Low. Zoom 0.05 gives Low whatever the count, and
            // only zoom of at least 0.5 with at most 10000 points gives High.
            container.LastAccessed = DateTime.Now;

            // 根据缩放级别和数据点数量决定LOD
            if (zoomLevel < 0.1 || dataPointCount > 50000)
            {
                return LevelOfDetail.Low;
            }
            else if (zoomLevel < 0.5 || dataPointCount > 10000)
            {
                return LevelOfDetail.Medium;
            }
            else
            {
                return LevelOfDetail.High;
            }
        }

        /// <summary>
        /// 应用降采样
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="dataSource">数据源</param>
        /// <param name="lod">LOD级别</param>
        /// <param name="downsampleFunction">降采样函数</param>
        /// <returns>降采样后的数据</returns>
        public static IList<T> ApplyDownsampling<T>(
            IList<T> dataSource,
            LevelOfDetail lod,
            Func<IList<T>, int, IList<T>> downsampleFunction = null)
        {
            if (dataSource == null || dataSource.Count == 0) return dataSource;

            // 根据LOD确定降采样因子
            int downsampleFactor;
            // The factor means keep one of every N points. Enum values other than Low and Medium
            // fall to the default and are treated as High.
            switch (lod)
            {
                case LevelOfDetail.Low:
                    downsampleFactor = 10; // 每10个点保留1个
                    break;
                case LevelOfDetail.Medium:
                    downsampleFactor = 3; // 每3个点保留1个
                    break;
                case LevelOfDetail.High:
                default:
                    downsampleFactor = 1; // 不降采样
                    break;
            }

            // For High the caller gets back the same list instance, not a copy, and null or empty
            // input is also returned as is.
            if (downsampleFactor == 1) return dataSource;

            // 应用降采样
            if (downsampleFunction != null)
            {
                // A custom downsampler receives the full list and the factor, and its result is
                // returned without checks.
                return downsampleFunction(dataSource, downsampleFactor);
            }

            // 默认降采样算法：简单间隔采样
            return DefaultDownsample(dataSource, downsampleFactor);
        }

        /// <summary>
        /// 默认降采样算法
        /// </summary>
        private static IList<T> DefaultDownsample<T>(IList<T> dataSource, int factor)
        {
            var result = new List<T>();
            // Keeps the indices 0, factor, 2*factor and so on. For 25 items and factor 10 that is
            // indices 0, 10 and 20, so three items, which is the item count divided by the factor,
            // rounded up.
            for (int i = 0; i < dataSource.Count; i += factor)
            {
                result.Add(dataSource[i]);
            }
            return result;
        }

        /// <summary>
        /// 异步批量渲染
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="containerId">容器ID</param>
        /// <param name="items">虚拟化项集合</param>
        /// <param name="renderFunction">渲染函数</param>
        /// <param name="maxConcurrency">最大并发数</param>
        /// <returns>渲染结果</returns>
        public static async Task<Dictionary<int, Visual>> BatchRenderAsync<T>(
            string containerId,
            IEnumerable<VirtualizedItem<T>> items,
            Func<T, int, Visual> renderFunction,
            int maxConcurrency = -1)
        {
            // Only -1 selects the processor count. Any other value goes straight to SemaphoreSlim
            // as the initial and maximum count.
            if (maxConcurrency == -1) maxConcurrency = Environment.ProcessorCount;

            // Select is lazy, so the tasks start when Task.WhenAll enumerates them; at most
            // maxConcurrency of them render at once. Each goes through GetOrCreateRenderCache, so
            // cached indices skip rendering.
            using var limiter = new SemaphoreSlim(maxConcurrency);
            var tasks = items.Select(async (item) =>
            {
                await limiter.WaitAsync();
                try
                {
                    var visual = await HighPerformanceConcurrencyManager.ExecuteAsync(
                        () => GetOrCreateRenderCache(containerId, item.Index, () => renderFunction(item.Data, item.Index)),
                        TaskPriority.Normal,
                        "BatchRender-" + containerId + "-" + item.Index);

                    // The index travels with its Visual because Task.WhenAll returns results in
                    // input order, not completion order.
                    return new { item.Index, Visual = visual };
                }
                finally
                {
                    limiter.Release();
                }
            });

            var results = await Task.WhenAll(tasks);
            // Duplicate item indices in the input make ToDictionary throw, since the index is the
            // key.
            return results.ToDictionary(r => r.Index, r => r.Visual);
        }

        /// <summary>
        /// 使可见范围无效
        /// </summary>
        /// <param name="containerId">容器ID</param>
        public static void InvalidateVisibleRange(string containerId)
        {
            // Its only effect is to touch LastAccessed, which delays the hourly idle removal for
            // this container.
            if (_containers.TryGetValue(containerId, out var container))
            {
                container.LastAccessed = DateTime.Now;
            }
        }

        /// <summary>
        /// 清理缓存
        /// </summary>
        /// <param name="containerId">容器ID</param>
        /// <param name="maxAge">最大缓存时间</param>
        public static void CleanupCache(string containerId, TimeSpan maxAge)
        {
            if (!_containers.TryGetValue(containerId, out var container)) return;

            // Example: with maxAge of five minutes at 12:10, entries last accessed before 12:05
            // are removed. Entries read through GetOrCreateRenderCache in that window survive.
            var cutoffTime = DateTime.Now - maxAge;
            var expiredKeys = new List<int>();

            // Expired keys are collected first and removed in a second pass; TryRemove tolerates a
            // key already removed by another thread.
            foreach (var kvp in container.CacheEntries)
            {
                if (kvp.Value.LastAccessed < cutoffTime)
                {
                    expiredKeys.Add(kvp.Key);
                }
            }

            foreach (var key in expiredKeys)
            {
                container.CacheEntries.TryRemove(key, out _);
            }

            if (expiredKeys.Count > 0)
            {
                LogInfo($"容器 {containerId} 清理了 {expiredKeys.Count} 个过期缓存项");
            }
        }

        /// <summary>
        /// 执行定时优化
        /// </summary>
        private static void PerformOptimization(object state)
        {
            // Runs on the timer thread each interval. The catch logs the error and keeps
            // exceptions from leaving the timer callback.
            try
            {
                var now = DateTime.Now;
                var containersToRemove = new List<string>();

                // Containers idle for over an hour are queued for removal and skipped for cache
                // cleanup. Every other container loses cache entries unused for five minutes.
                // Removal happens after the loop.
                foreach (var kvp in _containers)
                {
                    var container = kvp.Value;
                    
                    // 检查容器是否长时间未使用
                    if (now - container.LastAccessed > TimeSpan.FromHours(1))
                    {
                        containersToRemove.Add(kvp.Key);
                        continue;
                    }

                    // 清理过期缓存
                    CleanupCache(kvp.Key, TimeSpan.FromMinutes(5));
                }

                // 移除长时间未使用的容器
                foreach (var containerId in containersToRemove)
                {
                    // The result is ignored because another thread may already have unregistered
                    // the container.
                    UnregisterContainer(containerId);
                }

                if (EnableDetailedLogging && containersToRemove.Count > 0)
                {
                    LogInfo($"优化完成，移除了 {containersToRemove.Count} 个过期容器");
                }
            }
            catch (Exception ex)
            {
                LogError($"执行优化时出错: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取虚拟化统计信息
        /// </summary>
        /// <param name="containerId">容器ID，为null则返回全局信息</param>
        /// <returns>统计信息</returns>
        public static VirtualizationStatistics GetStatistics(string containerId = null)
        {
            // A specific ID gives statistics for that one container. A null ID aggregates over all
            // containers.
            if (containerId != null)
            {
                if (_containers.TryGetValue(containerId, out var container))
                {
                    return new VirtualizationStatistics
                    {
                        ContainerCount = 1,
                        TotalCacheEntries = container.CacheEntries.Count,
                        MemoryUsage = EstimateMemoryUsage(container),
                        ContainerDetails = new List<ContainerStatistics>
                        {
                            new ContainerStatistics
                            {
                                Id = containerId,
                                CacheEntries = container.CacheEntries.Count,
                                Mode = container.Mode,
                                LastAccessed = container.LastAccessed,
                                ViewportSize = container.ViewportSize
                            }
                        }
                    };
                }
                // An unknown ID yields zero counts and an empty detail list, which comes from the
                // property initializer.
                return new VirtualizationStatistics();
            }

            var stats = new VirtualizationStatistics
            {
                ContainerCount = _containers.Count,
                ContainerDetails = new List<ContainerStatistics>()
            };

            // Totals are summed from one read of each container's cache count. Because other
            // threads may change caches during the loop, the totals match the per-container
            // details but may not match the live state.
            long totalMemory = 0;
            int totalCacheEntries = 0;

            foreach (var kvp in _containers)
            {
                var container = kvp.Value;
                var cacheCount = container.CacheEntries.Count;
                // Memory is an estimate of a flat 1024 bytes per cache entry, so 50 entries report
                // 51200, whatever the Visuals actually hold.
                var memoryUsage = EstimateMemoryUsage(container);
                totalCacheEntries += cacheCount;
                totalMemory += memoryUsage;

                stats.ContainerDetails.Add(new ContainerStatistics
                {
                    Id = kvp.Key,
                    CacheEntries = cacheCount,
                    Mode = container.Mode,
                    LastAccessed = container.LastAccessed,
                    ViewportSize = container.ViewportSize
                });
            }

            stats.TotalCacheEntries = totalCacheEntries;
            stats.MemoryUsage = totalMemory;
            return stats;
        }

        /// <summary>
        /// 估算内存使用量
        /// </summary>
        private static long EstimateMemoryUsage(VirtualizedContainer container)
        {
            // 简化估算，每个缓存项约占1KB
            return container.CacheEntries.Count * 1024;
        }

        #endregion

        #region 私有方法

        private static void LogInfo(string message)
        {
            // Each message goes both to iError.WriteLog, with "VirtualizationManager" as the
            // second argument, and to the debug output with a level prefix.
            iError.WriteLog("[INFO] " + message, "VirtualizationManager");
            System.Diagnostics.Debug.WriteLine("[VirtualizationManager-INFO] " + message);
        }

        private static void LogError(string message)
        {
            iError.WriteLog("[ERROR] " + message, "VirtualizationManager");
            System.Diagnostics.Debug.WriteLine("[VirtualizationManager-ERROR] " + message);
        }

        #endregion

        #region 关闭资源

        /// <summary>
        /// 关闭虚拟化管理器
        /// </summary>
        public static void Shutdown()
        {
            try
            {
                // After this the periodic pass stops for good and all containers are dropped. Any
                // ID a caller still holds then behaves as unknown, and its methods use their
                // fallbacks.
                _optimizationTimer?.Dispose();
                
                foreach (var container in _containers.Values)
                {
                    container.CacheEntries.Clear();
                }
                _containers.Clear();
                
                LogInfo("虚拟化管理器已关闭");
            }
            catch (Exception ex)
            {
                LogError($"关闭虚拟化管理器时出错: {ex.Message}");
            }
        }

        #endregion
    }

    #region 数据结构

    /// <summary>
    /// 虚拟范围
    /// </summary>
    public struct VirtualRange
    {
        /// <summary>
        /// Both indices are inclusive. CalculateVisibleRange always produces a start of 0 or more,
        /// but the struct itself does not check its values.
        /// </summary>
        public int StartIndex { get; }
        public int EndIndex { get; }
        /// <summary>
        /// Because both ends count, [400, 680] holds 281 items and the [0, 0] fallback range
        /// reports 1.
        /// </summary>
        public int Count => EndIndex - StartIndex + 1;

        public VirtualRange(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public override string ToString() => $"[{StartIndex}, {EndIndex}] ({Count} items)";
    }

    /// <summary>
    /// 虚拟化容器
    /// </summary>
    internal class VirtualizedContainer
    {
        public string Id { get; set; }
        public Size ViewportSize { get; set; }
        public VirtualizationMode Mode { get; set; }
        public VirtualRange VisibleRange { get; set; }
        /// <summary>
        /// Keyed by item index, not by data identity. If the data under an index changes, the
        /// caller must pass forceUpdate to replace the stored Visual.
        /// </summary>
        public ConcurrentDictionary<int, RenderCacheEntry> CacheEntries { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime LastAccessed { get; set; }
    }

    /// <summary>
    /// 渲染缓存条目
    /// </summary>
    internal class RenderCacheEntry
    {
        public Visual Visual { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// CleanupCache and the timer pass compare this time against their cutoff to decide expiry.
        /// </summary>
        public DateTime LastAccessed { get; set; }
        public int AccessCount { get; set; }
    }

    /// <summary>
    /// 虚拟化项
    /// </summary>
    public class VirtualizedItem<T>
    {
        public int Index { get; set; }
        public T Data { get; set; }
        /// <summary>
        /// Holds whatever itemRenderer returned, or null when GetVirtualizedData was called without
        /// one.
        /// </summary>
        public object RenderedContent { get; set; }
    }

    /// <summary>
    /// 虚拟化数据
    /// </summary>
    public class VirtualizedData<T>
    {
        public IList<VirtualizedItem<T>> Items { get; }
        public VirtualRange Range { get; }

        public VirtualizedData(IList<VirtualizedItem<T>> items, VirtualRange range)
        {
            Items = items;
            Range = range;
        }
    }

    /// <summary>
    /// 虚拟化统计信息
    /// </summary>
    public class VirtualizationStatistics
    {
        public int ContainerCount { get; set; }
        public int TotalCacheEntries { get; set; }
        public long MemoryUsage { get; set; }

        public List<ContainerStatistics> ContainerDetails { get; set; } = new List<ContainerStatistics>();

        public override string ToString()
        {
            // MemoryUsage / 1024L is long division, so the value shown is whole kilobytes even
            // with the F2 format.
            return $"虚拟化统计 - 容器数: {ContainerCount}, " +
                   $"缓存条目: {TotalCacheEntries}, " +
                   $"内存使用: {MemoryUsage / 1024L:F2} KB";
        }
    }

    /// <summary>
    /// 容器统计信息
    /// </summary>
    public class ContainerStatistics
    {
        public string Id { get; set; }
        public int CacheEntries { get; set; }
        public VirtualizationMode Mode { get; set; }
        public DateTime LastAccessed { get; set; }
        public Size ViewportSize { get; set; }
    }

    #endregion
}
