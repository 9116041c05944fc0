/*
 * Collects process and system measurements into one shared table of named running statistics and
 * turns them into a text report with advice. A single lazily created instance starts a timer that,
 * every five seconds, samples the CPU and available-memory counters, GC collection counts, managed
 * heap size and free thread-pool threads, and feeds each reading through RecordMetric. Callers add
 * their own values through RecordMetric, or by disposing the object that TimeOperation returns.
 * GenerateReport snapshots the table and derives throughput from how many values were recorded;
 * GenerateRecommendations applies fixed thresholds, and GetPerformanceStats formats the result.
 * Dispose stops the timer and releases the counters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Layui.Core.Performance
{
    /// <summary>
    /// 性能监控器 - 实时监控系统性能指标
    /// </summary>
    public class PerformanceMonitor : IDisposable
    {
        /// <summary>
        /// Lazy in its default mode runs the private constructor once, even when several threads
        /// read Instance at the same moment, so the timer and counters exist once per process.
        /// </summary>
        private static readonly Lazy<PerformanceMonitor> _instance = new Lazy<PerformanceMonitor>(() => new PerformanceMonitor());
        
        public static PerformanceMonitor Instance => _instance.Value;

        private readonly Timer _monitorTimer;
        /// <summary>
        /// Keyed by metric name. RecordMetric changes the stored objects in place, so anyone
        /// holding an entry sees later updates.
        /// </summary>
        private readonly ConcurrentDictionary<string, PerformanceMetric> _metrics;
        private readonly System.Diagnostics.PerformanceCounter _cpuCounter;
        private readonly System.Diagnostics.PerformanceCounter _memoryCounter;
        private bool _disposed = false;
        /// <summary>
        /// Counts every RecordMetric call, including the timer's own calls. It is changed with
        /// Interlocked and read directly by GenerateReport.
        /// </summary>
        private long _totalOperations = 0;
        /// <summary>
        /// Set when the singleton is built. Uptime and the per-second rate are measured from this
        /// moment.
        /// </summary>
        private DateTime _startTime = DateTime.Now;

        /// <summary>
        /// 性能指标数据
        /// </summary>
        public class PerformanceMetric
        {
            public string Name { get; set; }
            public double Value { get; set; }
            public DateTime LastUpdate { get; set; } = DateTime.Now;
            /// <summary>
            /// Starting at the extremes makes the first comparison replace them; RecordMetric also
            /// seeds both with the first value directly.
            /// </summary>
            public double MinValue { get; set; } = double.MaxValue;
            public double MaxValue { get; set; } = double.MinValue;
            public double AvgValue { get; set; }
            public long SampleCount { get; set; }
        }

        /// <summary>
        /// 性能报告数据
        /// </summary>
        public class PerformanceReport
        {
            public TimeSpan Uptime { get; set; }
            public double CpuUsage { get; set; }
            public double MemoryUsage { get; set; }
            public long TotalOperations { get; set; }
            public double OperationsPerSecond { get; set; }
            public ConcurrentDictionary<string, PerformanceMetric> Metrics { get; set; }
            public string[] Recommendations { get; set; }
            public DateTime GeneratedAt { get; set; } = DateTime.Now;
        }

        private PerformanceMonitor()
        {
            _metrics = new ConcurrentDictionary<string, PerformanceMetric>();
            
            // If creating a counter throws, the error is logged and that field stays null, and
            // CollectPerformanceData skips null counters. If only the second one throws, CPU is
            // still sampled.
            try
            {
                _cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                _memoryCounter = new System.Diagnostics.PerformanceCounter("Memory", "Available MBytes");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[性能监控] 无法初始化性能计数器: {ex.Message}");
            }
            
            // The first callback runs 5 seconds after construction, then every 5 seconds on a
            // thread-pool thread.
            _monitorTimer = new Timer(CollectPerformanceData, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// 记录性能指标
        /// </summary>
        public void RecordMetric(string name, double value)
        {
            // Incremented before the update, so every call counts toward throughput whether the
            // key is new or not.
            Interlocked.Increment(ref _totalOperations);
            
            // The new-entry object is built on every call, even when the key already exists.
            // Updates change the stored instance in place, under its lock, and return it.
            _metrics.AddOrUpdate(name, 
                new PerformanceMetric { Name = name, Value = value, MinValue = value, MaxValue = value, AvgValue = value, SampleCount = 1 },
                (key, existing) =>
                {
                    lock (existing)
                    {
                        existing.Value = value;
                        existing.LastUpdate = DateTime.Now;
                        existing.MinValue = Math.Min(existing.MinValue, value);
                        existing.MaxValue = Math.Max(existing.MaxValue, value);
                        existing.SampleCount++;
                        // Running mean without storing samples. Example: an average of 10 over 2
                        // samples plus a new value of 16 gives a count of 3 and (10*2+16)/3 = 12.
                        existing.AvgValue = (existing.AvgValue * (existing.SampleCount - 1) + value) / existing.SampleCount;
                    }
                    return existing;
                });
        }

        /// <summary>
        /// 量测操作耗时的上下文对象
        /// </summary>
        public IDisposable TimeOperation(string operationName)
        {
            // Meant for a using block. Time is recorded only on Dispose, under operationName plus
            // the "耗时(ms)" suffix, so these keys never match plain names such as "UI更新延迟".
            return new OperationTimer(this, operationName);
        }

        private class OperationTimer : IDisposable
        {
            private readonly PerformanceMonitor _monitor;
            private readonly string _operationName;
            private readonly Stopwatch _stopwatch;

            public OperationTimer(PerformanceMonitor monitor, string operationName)
            {
                _monitor = monitor;
                _operationName = operationName;
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                _stopwatch.Stop();
                // Each disposal adds one sample, so min, max and average describe individual
                // durations across calls.
                _monitor.RecordMetric($"{_operationName}耗时(ms)", _stopwatch.Elapsed.TotalMilliseconds);
            }
        }

        /// <summary>
        /// 收集系统性能数据
        /// </summary>
        private void CollectPerformanceData(object state)
        {
            // An exception here ends only this round. Readings already recorded stay, the rest of
            // the round is skipped, and the timer keeps firing.
            try
            {
                // CPU使用率
                if (_cpuCounter != null)
                {
                    var cpuValue = _cpuCounter.NextValue();
                    RecordMetric("CPU使用率", cpuValue);
                }

                // 内存使用情况
                if (_memoryCounter != null)
                {
                    var availableMemory = _memoryCounter.NextValue();
                    RecordMetric("可用内存(MB)", availableMemory);
                }

                // GC统计
                RecordMetric("GC.Gen0收集次数", GC.CollectionCount(0));
                // Collection counts are cumulative since process start, so each Value is a running
                // total rather than a per-interval rate.
                RecordMetric("GC.Gen1收集次数", GC.CollectionCount(1));
                RecordMetric("GC.Gen2收集次数", GC.CollectionCount(2));
                // false measures without forcing a collection first. Dividing bytes by 1024 twice
                // gives MB, e.g. 52428800 bytes becomes 50.
                RecordMetric("托管内存(MB)", GC.GetTotalMemory(false) / 1024.0 / 1024.0);

                // 线程池统计
                ThreadPool.GetAvailableThreads(out int workerThreads, out int completionPortThreads);
                // Counts free threads, so a lower value means a busier pool.
                RecordMetric("可用工作线程", workerThreads);
                RecordMetric("可用IO线程", completionPortThreads);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[性能监控] 收集性能数据失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 生成性能报告
        /// </summary>
        public PerformanceReport GenerateReport()
        {
            var uptime = DateTime.Now - _startTime;
            // Example: 100 s of uptime and 180 recorded values give 1.8 per second. The zero check
            // covers a report built in the same instant as startup.
            var operationsPerSecond = uptime.TotalSeconds > 0 ? _totalOperations / uptime.TotalSeconds : 0;

            // The copy is a new dictionary holding the same PerformanceMetric objects. Keys added
            // later don't appear in it, but the values of copied entries keep changing.
            var report = new PerformanceReport
            {
                Uptime = uptime,
                TotalOperations = _totalOperations,
                OperationsPerSecond = operationsPerSecond,
                Metrics = new ConcurrentDictionary<string, PerformanceMetric>(_metrics)
            };

            // 获取关键指标
            if (_metrics.TryGetValue("CPU使用率", out var cpuMetric))
                report.CpuUsage = cpuMetric.Value;

            // MemoryUsage holds available megabytes from the counter, not memory in use. It stays
            // 0 when there is no reading.
            if (_metrics.TryGetValue("可用内存(MB)", out var memoryMetric))
                report.MemoryUsage = memoryMetric.Value;

            // 生成优化建议
            report.Recommendations = GenerateRecommendations(report);

            return report;
        }

        /// <summary>
        /// 根据性能指标生成优化建议
        /// </summary>
        private string[] GenerateRecommendations(PerformanceReport report)
        {
            var recommendations = new List<string>();

            // CPU使用率检查
            if (report.CpuUsage > 80)
            {
                recommendations.Add("CPU使用率过高，考虑优化算法复杂度或增加异步处理");
            }
            else if (report.CpuUsage < 10)
            {
                // With no CPU reading, CpuUsage stays at its default of 0, so this branch adds the
                // low-usage advice.
                recommendations.Add("CPU使用率较低，可以适当提高处理频率或并发度");
            }

            // 内存使用检查（仅当有可用内存读数时）
            if (report.Metrics.ContainsKey("可用内存(MB)") && report.MemoryUsage < 100) // 可用内存少于100MB
            {
                // The key check stops the default MemoryUsage of 0 from triggering this advice
                // when no memory reading exists.
                recommendations.Add("可用内存不足，建议增加对象池使用或优化数据结构");
            }

            // GC压力检查
            if (report.Metrics.TryGetValue("GC.Gen2收集次数", out var gen2Metric) && gen2Metric.Value > 10)
            {
                // Value is the cumulative Gen2 count. Once the process has seen more than 10 Gen2
                // collections, this advice appears in every later report.
                recommendations.Add("Generation 2 GC频率过高，建议检查大对象分配和内存泄漏");
            }

            // 操作频率检查
            if (report.OperationsPerSecond > 0 && report.OperationsPerSecond < 100)
            {
                // The timer alone records up to nine values per five seconds, about 1.8 per
                // second. Without heavier caller activity the rate stays under 100 and this advice
                // appears.
                recommendations.Add("操作吞吐量较低，考虑使用批量处理或异步管道");
            }

            // UI响应性检查
            if (report.Metrics.TryGetValue("UI更新延迟", out var uiMetric) && uiMetric.AvgValue > 16)
            {
                // Compares the average over all samples, not the latest value.
                recommendations.Add("UI更新延迟过高，建议使用智能UI更新管理器减少阻塞");
            }

            return recommendations.ToArray();
        }

        /// <summary>
        /// 获取关键性能指标摘要
        /// </summary>
        public string GetPerformanceStats()
        {
            var report = GenerateReport();
            // The rented builder goes back to the pool in the finally block, even if formatting
            // throws.
            var sb = CommonObjectPools.StringBuilderPool.Rent();
            
            try
            {
                sb.AppendLine("=== 系统性能报告 ===");
                // Hours are counted from TotalHours, so whole days show as more than 24 hours.
                sb.AppendLine($"运行时间: {(int)report.Uptime.TotalHours:00}:{report.Uptime:mm\\:ss}");
                sb.AppendLine($"总操作数: {report.TotalOperations:N0}");
                sb.AppendLine($"操作/秒: {report.OperationsPerSecond:F1}");
                sb.AppendLine($"CPU使用率: {report.CpuUsage:F1}%");
                sb.AppendLine($"可用内存: {report.MemoryUsage:F0} MB");
                sb.AppendLine();
                
                sb.AppendLine("=== 关键指标 ===");
                foreach (var metric in report.Metrics)
                {
                    sb.AppendLine($"{metric.Key}: {metric.Value.Value:F2} (平均: {metric.Value.AvgValue:F2}, 范围: {metric.Value.MinValue:F2}-{metric.Value.MaxValue:F2})");
                }

                if (report.Recommendations.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("=== 性能建议 ===");
                    foreach (var rec in report.Recommendations)
                    {
                        sb.AppendLine($"• {rec}");
                    }
                }

                // ToString runs before the finally block, so the text is complete before the
                // builder returns to the pool.
                return sb.ToString();
            }
            finally
            {
                CommonObjectPools.StringBuilderPool.Return(sb);
            }
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing. RecordMetric still works
            // afterwards, but periodic sampling stops.
            if (_disposed) return;
            
            _disposed = true;
            _monitorTimer?.Dispose();
            _cpuCounter?.Dispose();
            _memoryCounter?.Dispose();
        }
    }
}
