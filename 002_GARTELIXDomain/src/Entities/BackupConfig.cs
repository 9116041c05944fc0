using System.Collections.Generic;
using GARTELIX.Domain.Abstractions;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份程序配置存储
    /// </summary>
    public class BackupConfig : BaseEntity
    {
        /// <summary>
        /// 备份任务列表（核心数据）
        /// </summary>
        public List<BackupTask> Tasks { get; private set; } = new List<BackupTask>();

        /// <summary>
        /// 配置文件版本 
        /// </summary>
        public int Version { get; } = 1;

        /// <summary>
        /// 创建BackupConfig
        /// </summary>
        /// <param name="tasks"></param>
        public BackupConfig(List<BackupTask> tasks)
        {
            // A null list becomes an empty one, so Tasks is never null after construction.
            Tasks = tasks ?? new List<BackupTask>();
        }
        /// <summary>
        /// 检查新增任务ID是否已存在
        /// </summary>
        /// <param name="taskId">待检查ID</param>
        /// <returns>true-重复 false-可用</returns>
        public bool IsTaskIdDuplicate(string taskId)
        {
            // A blank ID returns false (reported as available); callers must reject blank IDs
            // separately. The comparison is ordinal and case-sensitive.
            if (string.IsNullOrWhiteSpace(taskId)) return false;
            return Tasks.Exists(t => t.TaskId == taskId);
        }
    }
}
