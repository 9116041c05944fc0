/*
 * Covers PerformanceConfig's JSON round trip, defaults and validation, and PerformanceMonitor's
 * metric statistics and report advice. Both classes hold process-wide state: the config folder is
 * fixed when PerformanceConfig is first used, and both expose a singleton Instance. The classes
 * therefore join StaticStateCollection, and the config tests aim that folder at a private temp
 * directory before anything else uses PerformanceConfig.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Layui.Core.Performance;
using Xunit;

namespace Tests.Sydenor
{
    [Collection(StaticStateCollection.Name)]
    public class PerformanceConfigTests : IDisposable
    {
        /// <summary>
        /// A GUID folder per run. FilePath is where the config file is expected to land inside it.
        /// </summary>
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "sydenor-perf-" + Guid.NewGuid().ToString("N"));
        private static readonly string FilePath = Path.Combine(Dir, "JalnotraIoTDataLink", "performance_config.json");

        static PerformanceConfigTests()
        {
            // PerformanceConfig takes its folder (ApplicationData: XDG_CONFIG_HOME here, which must exist) once, when first used.
            Directory.CreateDirectory(Dir);
            // The old value is kept so the variable can be put back once the folder is fixed.
            var old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            // Forcing the class constructor now, while XDG_CONFIG_HOME points at Dir, fixes that
            // as the config folder for the rest of the process.
            RuntimeHelpers.RunClassConstructor(typeof(PerformanceConfig).TypeHandle);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
        }

        public void Dispose()
        {
            // xUnit makes one instance per test, so this deletes the folder after every test. A
            // test that writes the file directly must create the folder first, as the Load test
            // does.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }

        [Fact]
        public void Save_ThenReload_BringsTheValuesBack_AndResetRestoresDefaults()
        {
            var config = new PerformanceConfig();
            config.DataPipeline.DefaultBatchSize = 7;
            config.EnableDebugLogging = true;
            config.SaveConfig();
            Assert.True(File.Exists(FilePath));

            // ReloadConfig replaces Instance with what the file holds, bringing back 7 and true.
            PerformanceConfig.ReloadConfig();
            Assert.Equal(7, PerformanceConfig.Instance.DataPipeline.DefaultBatchSize);
            Assert.True(PerformanceConfig.Instance.EnableDebugLogging);

            // The defaults are a batch size of 100 and debug logging off.
            PerformanceConfig.Instance.ResetToDefaults();
            Assert.Equal(100, PerformanceConfig.Instance.DataPipeline.DefaultBatchSize);
            Assert.False(PerformanceConfig.Instance.EnableDebugLogging);
        }

        [Theory]
        [InlineData("{ 不是 json", false)]
        [InlineData("null", false)]
        [InlineData("{\"EnableDebugLogging\": true}", true)]
        public void Load_KeepsDefaultsForWhatTheFileDoesNotGive(string text, bool debugLogging)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, text);
            var config = PerformanceConfig.LoadConfig();
            Assert.Equal(100, config.DataPipeline.DefaultBatchSize);
            Assert.Equal(debugLogging, config.EnableDebugLogging);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        [InlineData(2, false)]
        [InlineData(3, false)]
        [InlineData(4, false)]
        public void Validate_RejectsEachBadSetting(int broken, bool valid)
        {
            var config = new PerformanceConfig();
            if (broken == 1) config.DataPipeline.DefaultBatchSize = 0;
            if (broken == 2) config.UIUpdate.BatchIntervalMs = 0;
            // A maximum equal to the minimum is rejected, so the maximum must be strictly greater.
            if (broken == 3) config.DeviceScan.MaxScanIntervalMs = config.DeviceScan.MinScanIntervalMs;
            if (broken == 4) config.ObjectPool.ListPoolSize = 0;
            Assert.Equal(valid, config.ValidateConfig());
        }
    }

    [Collection(StaticStateCollection.Name)]
    public class PerformanceMonitorTests
    {
        [Fact]
        public void RecordMetric_KeepsLastMinMaxAndMean_AndTimeOperationRecordsUnderItsOwnKey()
        {
            var monitor = PerformanceMonitor.Instance;
            // Instance is shared, so a GUID suffix keeps this metric's samples apart.
            var name = "测试-" + Guid.NewGuid().ToString("N");
            monitor.RecordMetric(name, 10);
            monitor.RecordMetric(name, 30);
            monitor.RecordMetric(name, 20);
            using (monitor.TimeOperation(name)) { }

            var report = monitor.GenerateReport();
            var metric = report.Metrics[name];
            // The samples 10, 30, 20 give last 20, min 10, max 30 and mean 20. The count stays 3
            // because the timed scope records under its own key.
            Assert.Equal((20.0, 10.0, 30.0, 20.0, 3L), (metric.Value, metric.MinValue, metric.MaxValue, metric.AvgValue, metric.SampleCount));
            Assert.Equal(1, report.Metrics[name + "耗时(ms)"].SampleCount);
        }

        [Fact]
        public void GenerateReport_CountsOperations_TakesCpu_AndAdvises()
        {
            var monitor = PerformanceMonitor.Instance;
            // The operation total grows across the whole singleton and other tests may add to it,
            // so it is checked against a baseline with >=.
            var before = monitor.GenerateReport().TotalOperations;
            monitor.RecordMetric("CPU使用率", 95);
            monitor.RecordMetric("UI更新延迟", 1000);

            var report = monitor.GenerateReport();
            Assert.True(report.TotalOperations >= before + 2);
            // CpuUsage is taken from the "CPU使用率" metric. Values of 95 and 1000 both produce
            // advice, and GetPerformanceStats lists each piece of advice after a bullet.
            Assert.Equal(95, report.CpuUsage);
            Assert.Contains(report.Recommendations, r => r.StartsWith("CPU使用率过高"));
            Assert.Contains(report.Recommendations, r => r.StartsWith("UI更新延迟过高"));
            Assert.Contains("• UI更新延迟过高", monitor.GetPerformanceStats());
        }
    }
}
