/*
 * Describes one path chosen for backup, either a single file or a directory. The path-only
 * constructor probes the disk to pick the kind. The two-argument constructor trusts the caller.
 * IsPathValid re-checks existence for that kind after expanding environment variables.
 */
using System;
using GARTELIX.Domain.Abstractions;
using Newtonsoft.Json;
using System.IO;
using RalteRix.Shared.Security.Cryptography;

namespace GARTELIX.Domain.Entities
{

    /// <summary>
    /// 备份原始数据文件信息
    /// </summary>
    [Serializable]
    public class BackupSourceInfo
    {
        /// <summary>
        /// Recomputed on every read, so changing SourcePath changes the UUID; null while
        /// SourcePath is null.
        /// </summary>
        public string UUID => SourcePath == null ? null : Md5.Encrypt32(GetFullSourcePath());
        /// <summary>
        /// 0 means a file and 1 a directory; IsPathValid treats any other value as invalid.
        /// </summary>
        public int SourceType { get; set; }
        /// <summary>
        /// 源文件路径
        /// </summary>
        public string SourcePath { get; set; }

        [JsonConstructor]
        private BackupSourceInfo()
        {
        }
        /// <summary>
        /// Probes the raw path without expanding variables. If neither a file nor a directory
        /// exists, SourcePath stays null and UUID is null as well.
        /// </summary>
        public BackupSourceInfo(string path)
        {
            if (File.Exists(path))
            {
                SourcePath = path;
                SourceType = 0;
            }
            // A path cannot be both a file and a directory, so at most one branch assigns.
            if (Directory.Exists(path))
            {
                SourcePath = path;
                SourceType = 1;
            }
        }
        /// <summary>
        /// No existence check here, which lets entries be restored even when the path is currently
        /// missing.
        /// </summary>
        public BackupSourceInfo(string path, int type)
        {
            SourcePath = path;
            SourceType = type;
        }
        public string GetFullSourcePath() => Environment.ExpandEnvironmentVariables(SourcePath);
        /// <summary>
        /// 检查路径是否有效
        /// </summary>
        /// <returns>true-有效 false-无效</returns>
        public bool IsPathValid()
        {
            switch (SourceType)
            {
                case 0:
                    return File.Exists(GetFullSourcePath());
                case 1:
                    return Directory.Exists(GetFullSourcePath());
            }
            // Reached for unknown types; a null SourcePath throws before this in the expansion
            // call.
            return false;
        }
    }
}
