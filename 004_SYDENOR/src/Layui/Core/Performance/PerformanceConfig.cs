/*
 * Holds performance settings in nested sections and loads them from a JSON file in a fixed
 * subfolder of the user's roaming application data folder. The static Instance is built from
 * LoadConfig when the type is first used and can be swapped with ReloadConfig. SaveConfig writes
 * the current object back to the same file. A missing or unreadable file gives the default values
 * written as property initializers. ResetToDefaults restores those same values in memory,
 * ValidateConfig checks a subset of fields, and GetConfigSummary formats a few of them as text.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Layui.Core.Performance
{
    /// <summary>
    /// 性能优化配置管理类
    /// </summary>
    public class PerformanceConfig
    {
        /// <summary>
        /// 配置文件路径
        /// </summary>
        private static readonly string ConfigFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "JalnotraIoTDataLink", "performance_config.json");

        /// <summary>
        /// 数据管道配置
        /// </summary>
        public DataPipelineConfig DataPipeline { get; set; } = new DataPipelineConfig();
        
        /// <summary>
        /// UI更新优化配置
        /// </summary>
        public UIUpdateConfig UIUpdate { get; set; } = new UIUpdateConfig();
        
        /// <summary>
        /// 对象池配置
        /// </summary>
        public ObjectPoolConfig ObjectPool { get; set; } = new ObjectPoolConfig();
        
        /// <summary>
        /// 设备扫描配置
        /// </summary>
        public DeviceScanConfig DeviceScan { get; set; } = new DeviceScanConfig();
        
        /// <summary>
        /// 性能监控配置
        /// </summary>
        public MonitoringConfig Monitoring { get; set; } = new MonitoringConfig();
        
        /// <summary>
        /// 波形图性能配置
        /// </summary>
        public WaveformConfig Waveform { get; set; } = new WaveformConfig();

        /// <summary>
        /// 是否启用高级优化
        /// </summary>
        public bool EnableAdvancedOptimizations { get; set; } = true;
        
        /// <summary>
        /// 是否启用调试日志
        /// </summary>
        public bool EnableDebugLogging { get; set; } = false;
        
        /// <summary>
        /// 是否启用性能指标收集
        /// </summary>
        public bool EnablePerformanceMetrics { get; set; } = true;

        /// <summary>
        /// 当前实例
        /// </summary>
        public static PerformanceConfig Instance { get; private set; } = LoadConfig();

        #region 配置子类

        /// <summary>
        /// 数据管道配置
        /// </summary>
        public class DataPipelineConfig
        {
            /// <summary>
            /// Capacity, batch size and BatchTimeoutMs match the AsyncDataPipeline constructor
            /// defaults. Concurrency differs: here it is the processor count, and there it is 4.
            /// </summary>
            public int DefaultCapacity { get; set; } = 10000;
            public int DefaultBatchSize { get; set; } = 100;
            /// <summary>
            /// The processor count is read when the object is created; a value in the JSON file
            /// replaces it.
            /// </summary>
            public int DefaultMaxConcurrency { get; set; } = Environment.ProcessorCount;
            public int BatchTimeoutMs { get; set; } = 50;
            public bool EnableBackpressure { get; set; } = true;
        }

        /// <summary>
        /// UI更新配置
        /// </summary>
        public class UIUpdateConfig
        {
            public int MaxQueueSize { get; set; } = 1000;
            /// <summary>
            /// 1000 ms / 60 frames is about 16.67 ms, kept as the whole number 16.
            /// </summary>
            public int BatchIntervalMs { get; set; } = 16; // 60FPS
            public int UpdateTimeoutMs { get; set; } = 1000;
            public int MaxBatchSize { get; set; } = 50;
            public bool EnablePerformanceLogging { get; set; } = true;
            public bool EnablePriorityQueuing { get; set; } = true;
        }

        /// <summary>
        /// 对象池配置
        /// </summary>
        public class ObjectPoolConfig
        {
            /// <summary>
            /// The pool sizes and array lengths in this section equal the fixed constants used in
            /// CommonObjectPools.
            /// </summary>
            public int StringBuilderPoolSize { get; set; } = 50;
            public int ListPoolSize { get; set; } = 50;
            public int SmallByteArrayPoolSize { get; set; } = 100;
            public int LargeByteArrayPoolSize { get; set; } = 20;
            public int SmallByteArraySize { get; set; } = 1024;
            public int LargeByteArraySize { get; set; } = 65536;
        }

        /// <summary>
        /// 设备扫描配置
        /// </summary>
        public class DeviceScanConfig
        {
            /// <summary>
            /// ValidateConfig requires Min &gt; 0 and Max &gt; Min; the base interval and
            /// thresholds are not checked.
            /// </summary>
            public int MinScanIntervalMs { get; set; } = 500;
            public int MaxScanIntervalMs { get; set; } = 10000;
            public int BaseScanIntervalMs { get; set; } = 1000;
            public int SuccessThreshold { get; set; } = 5;
            public int FailureThreshold { get; set; } = 3;
            public int LongTermFailureThreshold { get; set; } = 10;
            public int IntervalAdjustmentStep { get; set; } = 200;
        }

        /// <summary>
        /// 性能监控配置
        /// </summary>
        public class MonitoringConfig
        {
            public int CollectionIntervalMs { get; set; } = 5000;
            public bool EnableCpuMonitoring { get; set; } = true;
            public bool EnableMemoryMonitoring { get; set; } = true;
            public bool EnableGcMonitoring { get; set; } = true;
            public bool EnableThreadPoolMonitoring { get; set; } = true;
            public double CpuHighThreshold { get; set; } = 80.0;
            public double CpuLowThreshold { get; set; } = 10.0;
            public double MemoryLowThreshold { get; set; } = 100.0;
            public bool EnableAutoRecommendations { get; set; } = true;
        }

        /// <summary>
        /// 波形图性能配置
        /// </summary>
        public class WaveformConfig
        {
            public int DataPipelineCapacity { get; set; } = 5000;
            public int DataBatchSize { get; set; } = 50;
            public int MaxConcurrency { get; set; } = 2;
            public int BatchTimeoutMs { get; set; } = 20;
            public bool EnableDataCompression { get; set; } = false;
            public bool EnableDataBuffering { get; set; } = true;
        }

        #endregion

        #region 配置管理方法

        /// <summary>
        /// 从配置文件加载配置
        /// </summary>
        public static PerformanceConfig LoadConfig()
        {
            // Never throws. A missing file, a read or parse error, or JSON that is literally null
            // all give defaults, so Instance initialization cannot fail because of the file.
            try
            {
                if (File.Exists(ConfigFilePath))
                {
                    var json = File.ReadAllText(ConfigFilePath);
                    // Json.NET builds the object with the default constructor and then sets only
                    // the properties present, so omitted keys keep their initializer defaults.
                    var config = JsonConvert.DeserializeObject<PerformanceConfig>(json);
                    return config ?? new PerformanceConfig();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[性能配置] 加载配置文件失败: {ex.Message}");
            }

            return new PerformanceConfig();
        }

        /// <summary>
        /// 保存配置到文件，失败时返回false
        /// </summary>
        public bool SaveConfig()
        {
            try
            {
                // The directory is the roaming application data folder plus the fixed subfolder.
                var directory = Path.GetDirectoryName(ConfigFilePath);
                if (!Directory.Exists(directory))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(directory);
                }

                // Serializes all instance properties, including the nested sections. Json.NET
                // skips static members, so Instance is not written.
                var json = JsonConvert.SerializeObject(this, Formatting.Indented);
                // Overwrites any existing file in full.
                File.WriteAllText(ConfigFilePath, json);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[性能配置] 保存配置文件失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 重新加载配置
        /// </summary>
        public static void ReloadConfig()
        {
            // Replaces only the reference. Code holding the old instance keeps the old values, and
            // unsaved changes to the old instance are lost.
            Instance = LoadConfig();
        }

        /// <summary>
        /// 重置为默认配置
        /// </summary>
        public void ResetToDefaults()
        {
            // Mirrors the property initializers, so the two must change together. The reset stays
            // in memory until SaveConfig is called.
            DataPipeline = new DataPipelineConfig();
            UIUpdate = new UIUpdateConfig();
            ObjectPool = new ObjectPoolConfig();
            DeviceScan = new DeviceScanConfig();
            Monitoring = new MonitoringConfig();
            Waveform = new WaveformConfig();
            EnableAdvancedOptimizations = true;
            EnableDebugLogging = false;
            EnablePerformanceMetrics = true;
        }

        /// <summary>
        /// 验证配置的有效性
        /// </summary>
        public bool ValidateConfig()
        {
            // 验证数据管道配置
            if (DataPipeline.DefaultCapacity <= 0 || DataPipeline.DefaultBatchSize <= 0)
                return false;

            // 验证UI更新配置
            if (UIUpdate.MaxQueueSize <= 0 || UIUpdate.BatchIntervalMs <= 0)
                return false;

            // 验证设备扫描配置
            if (DeviceScan.MinScanIntervalMs <= 0 || DeviceScan.MaxScanIntervalMs <= DeviceScan.MinScanIntervalMs)
                return false;

            // 验证对象池配置
            if (ObjectPool.StringBuilderPoolSize <= 0 || ObjectPool.ListPoolSize <= 0)
                return false;

            // Only the listed fields are checked. For example, Min 500 with Max 10000 passes, but
            // Max 500 with Min 500 fails because Max must be strictly greater.
            return true;
        }

        /// <summary>
        /// 获取配置摘要
        /// </summary>
        public string GetConfigSummary()
        {
            // A verbatim interpolated string, so its line breaks and the leading "- " markers are
            // part of the returned text.
            return $@"高级性能优化配置摘要:
- 优化功能: {(EnableAdvancedOptimizations ? "启用" : "禁用")}
- 数据管道: 容量={DataPipeline.DefaultCapacity}, 批量={DataPipeline.DefaultBatchSize}
- UI更新: 间隔={UIUpdate.BatchIntervalMs}ms, 队列={UIUpdate.MaxQueueSize}
- 设备扫描: {DeviceScan.MinScanIntervalMs}-{DeviceScan.MaxScanIntervalMs}ms
- 性能监控: {(Monitoring.EnableCpuMonitoring ? "启用" : "禁用")}
- 对象池: StringBuilder={ObjectPool.StringBuilderPoolSize}, 字节数组={ObjectPool.SmallByteArrayPoolSize}";
        }

        #endregion
    }
}
