/*
 * Builds backup storage paths under AppConst.AppRootPath: a Backups folder that holds the
 * task-list and history JSON files. Each property rebuilds its path on every read, so it always
 * reflects the current root.
 */
using System.IO;
using RalteRix.Shared.Constants;

namespace GARTELIX.Domain.Constants
{
    public class BackupConst
    {
        /// <summary>
        /// 备份根文件路径
        /// </summary>
        public static string BackupRootPath => Path.Combine(AppConst.AppRootPath, "Backups");

        /// <summary>
        /// 备份路径配置文本路径
        /// </summary>
        public static string BackupConfigFilePath => Path.Combine(BackupRootPath, "backup-tasks.json");
        /// <summary>
        /// 备份历史记录文本路径
        /// </summary>
        public static string BackupHistoryFilePath => Path.Combine(BackupRootPath, "backup-history.json");



    }
}
