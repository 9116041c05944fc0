/*
 * Loads the backup configuration from a JSON file once, keeps it in memory, and writes all of it
 * back on each add, update or explicit SaveToFile. GetAllTasks hands out the live list, so
 * callers' changes reach the cache and the next save.
 */
using System.Collections.Generic;
using System.IO;
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;
using Newtonsoft.Json;

namespace GARTELIX.ConfigModule.Services
{
    /// <summary>
    /// 备份任务配置缓存（BackupConst.BackupConfigFilePath 的 JSON）
    /// </summary>
    public class ConfigCacheService
    {
        private readonly object _lock = new object();
        private readonly BackupConfig _config;

        public ConfigCacheService()
        {
            var path = BackupConst.BackupConfigFilePath;
            // A missing file, or JSON that deserializes to null, starts with an empty
            // configuration.
            _config = File.Exists(path)
                ? JsonConvert.DeserializeObject<BackupConfig>(File.ReadAllText(path)) ?? new BackupConfig(null)
                : new BackupConfig(null);
        }

        /// <summary>
        /// 全部任务（缓存中的列表本身）
        /// </summary>
        public List<BackupTask> GetAllTasks() => _config.Tasks;

        /// <summary>
        /// 新增任务并保存
        /// </summary>
        public void AddTask(BackupTask task)
        {
            if (_config.IsTaskIdDuplicate(task.TaskId))
                throw new BackupConfigException($"任务ID已存在：{task.TaskId}");
            _config.Tasks.Add(task);
            SaveToFile();
        }

        /// <summary>
        /// 按 TaskId 替换任务并保存
        /// </summary>
        public void UpdateTask(BackupTask task)
        {
            // The task is replaced at the same index, so list order is kept.
            var index = _config.Tasks.FindIndex(t => t.TaskId == task.TaskId);
            if (index < 0)
                throw new BackupConfigException($"任务不存在：{task.TaskId}");
            _config.Tasks[index] = task;
            SaveToFile();
        }

        public void SaveToFile()
        {
            // The lock serializes file writes, which come from UI calls and from background
            // backups. It does not guard the list.
            lock (_lock)
            {
                var path = BackupConst.BackupConfigFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(_config, Formatting.Indented));
            }
        }
    }
}
