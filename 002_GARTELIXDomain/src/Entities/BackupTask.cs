/*
 * Defines a named backup task that owns its source paths and its history of backup versions. Edits
 * that change identity data (name, enabled flag, sources) stamp LastModifyTime, while adding or
 * removing backup versions does not. Sources are de-duplicated by their computed UUID and versions
 * by BackupId. Callers add sources, then record BackupInfo entries, and query the newest with
 * GetLastBackupVersion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTELIX.Domain.Abstractions;
using Newtonsoft.Json;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份程序配置任务
    /// 用于定义一个备份任务的核心属性和行为
    /// </summary>
    [Serializable]
    public class BackupTask : BaseEntity
    {
        #region 核心属性
        /// <summary>
        /// 任务唯一标识
        /// </summary>
        public string TaskId { get; set; }

        /// <summary>
        /// 任务名称（用户可自定义）
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 任务创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 任务最后修改时间
        /// </summary>
        public DateTime LastModifyTime { get; set; }

        /// <summary>
        /// 备份源信息（要备份的文件/文件路径列表）
        /// </summary>
        public List<BackupSourceInfo> SourceInfos { get; set; } = new List<BackupSourceInfo>();

        /// <summary>
        /// 备份版本
        /// </summary>

        public List<BackupInfo> Backups { get; set; } = new List<BackupInfo>();
        #endregion

        #region 构造函数
        /// <summary>
        /// 无参构造（JSON反序列化用）
        /// </summary>
        [JsonConstructor]
        private BackupTask()
        {
            // Newtonsoft calls this first, then overwrites these timestamps with any values
            // present in the JSON.
            CreateTime = DateTime.Now;
            LastModifyTime = DateTime.Now;
        }

        /// <summary>
        /// 核心构造函数（创建新的备份任务）
        /// </summary>
        /// <param name="taskName">任务名称</param>
        /// <param name="isEnabled">是否启用</param>
        /// <param name="sourceFiles">备份源文件列表</param>
        public BackupTask(string taskName, bool isEnabled = true, List<BackupSourceInfo> sourceFiles = null)
            : this(Guid.NewGuid().ToString("N"), taskName, isEnabled, sourceFiles) { }

        /// <summary>
        /// 自定义ID构造（从数据库/配置加载已有任务）
        /// </summary>
        public BackupTask(string taskId, string taskName, bool isEnabled = true, List<BackupSourceInfo> sourceFiles = null)
        {
            // Whitespace-only values are rejected like null, both with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(taskId))
                throw new ArgumentNullException(nameof(taskId), "任务ID不能为空");
            if (string.IsNullOrWhiteSpace(taskName))
                throw new ArgumentNullException(nameof(taskName), "任务名称不能为空");

            TaskId = taskId;
            TaskName = taskName;
            IsEnabled = isEnabled;
            SourceInfos = sourceFiles ?? new List<BackupSourceInfo>();
            // The two timestamps come from separate DateTime.Now reads, so they can differ by a
            // few ticks.
            CreateTime = DateTime.Now;
            LastModifyTime = DateTime.Now;
        }
        #endregion

        #region 业务方法
        /// <summary>
        /// 获取最近的一个备份版本
        /// </summary>
        /// <returns></returns>
        public BackupInfo GetLastBackupVersion() =>
        Backups.OrderByDescending(x => x.BackupDateTime).FirstOrDefault();
        /// <summary>
        /// 获取指定的一个备份版本
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public BackupInfo FindBackupVersion(Predicate<BackupInfo> match) => Backups.Find(match);
        /// <summary>
        /// 更新任务名称（自动更新修改时间）
        /// </summary>
        /// <param name="newName">新任务名称</param>
        public void UpdateTaskName(string newName)
        {
            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentNullException(nameof(newName), "任务名称不能为空");

            TaskName = newName;
            UpdateModifyTime();
        }

        /// <summary>
        /// 切换任务启用状态（自动更新修改时间）
        /// </summary>
        public void ToggleEnabledStatus()
        {
            IsEnabled = !IsEnabled;
            UpdateModifyTime();
        }

        /// <summary>
        /// 添加备份源文件（去重处理）
        /// </summary>
        /// <param name="file">备份文件信息</param>
        public void AddSourceFile(BackupSourceInfo file)
        {
            // A source whose path was never set has a null UUID and is silently ignored.
            if (file == null || string.IsNullOrWhiteSpace(file.UUID))
                return;

            // 去重（按UUID判断）
            if (!SourceInfos.Exists(f => f.UUID == file.UUID))
            {
                SourceInfos.Add(file);
                // The modify time changes only when something was actually added.
                UpdateModifyTime();
            }
        }

        /// <summary>
        /// 添加备份记录（去重处理）
        /// </summary>
        /// <param name="version">记录信息</param>
        public void AddBackupVersion(BackupInfo version)
        {
            // Versions without an id are dropped, since BackupId is the de-duplication key.
            if (version == null || string.IsNullOrWhiteSpace(version.BackupId))
                return;

            // 去重（按BackupId判断）
            if (!Backups.Exists(f => f.BackupId == version.BackupId))
            {
                // Unlike source edits, recording a version leaves LastModifyTime unchanged.
                Backups.Add(version);
            }
        }

        /// <summary>
        /// 移除备份记录
        /// </summary>
        /// <param name="version">版本信息</param>
        public void RemoveBackupVersion(BackupInfo version)
        {
            if (version == null || string.IsNullOrWhiteSpace(version.BackupId))
                return;
            // List.Remove matches by Equals, which BackupInfo does not override, so only this
            // exact instance is removed, not another object with the same BackupId.
            Backups.Remove(version);
        }

        /// <summary>
        /// 移除备份源文件（根据UUID）
        /// </summary>
        /// <param name="uuid">备份文件UUID</param>
        public void RemoveSourceFile(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
                return;

            // The first source whose current path hashes to this UUID is removed; the UUID is
            // recomputed from each path on every read.
            var removeFile = SourceInfos.Find(f => f.UUID == uuid);
            if (removeFile != null)
            {
                SourceInfos.Remove(removeFile);
                UpdateModifyTime();
            }
        }

        /// <summary>
        /// 验证任务是否有效（核心必填项是否完整）
        /// </summary>
        /// <returns>true-有效 false-无效</returns>
        public bool IsTaskValid()
        {
            // Source paths are not checked on disk here; callers use BackupSourceInfo.IsPathValid
            // for that.
            if (string.IsNullOrWhiteSpace(TaskId) ||
                string.IsNullOrWhiteSpace(TaskName))
                return false;

            // 至少要有1个备份源文件
            if (SourceInfos.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// 更新任务最后修改时间
        /// </summary>
        public void UpdateModifyTime()
        {
            LastModifyTime = DateTime.Now;
        }
        #endregion
    }
}
