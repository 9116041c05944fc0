/*
 * Describes one file captured in a backup. The constructor sets the identifier and a stored file
 * name derived from the source path, both fixed at that moment. Environment-variable expansion
 * lets SourcePath stay portable while checks resolve it against the local machine.
 */
using System;
using System.IO;
using RalteRix.Shared.Security.Cryptography;
namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 备份文件
    /// </summary>
    [Serializable]
    public class BackupFile
    {
        /// <summary>
        /// 文件唯一标识
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// 源文件路径
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// 备份文件名
        /// 格式：[源文件路径的MD5]_[原始文件名]
        /// 作用：防止备份后文件名冲突
        /// </summary>
        public string BackupFileName { get; set; }
        /// <summary>
        /// 无参构造（JSON反序列化需要）
        /// </summary>
        public BackupFile() { }

        /// <summary>
        /// 核心构造函数（创建新备份文件信息）
        /// </summary>
        public BackupFile(string sourcePath)
        {
            SourcePath = sourcePath;
            // The hash input is the expanded path, while GenerateBackupFileName hashes the raw
            // SourcePath, so the two values can come from different strings.
            UUID = Md5.Encrypt32(GetFullSourcePath());
            BackupFileName = GenerateBackupFileName(SourcePath);
        }

        /// <summary>
        /// Resolves %VAR% tokens, so "%TEMP%\a.txt" becomes a concrete path; a null SourcePath
        /// makes this throw ArgumentNullException.
        /// </summary>
        public string GetFullSourcePath() => Environment.ExpandEnvironmentVariables(SourcePath);
        /// <summary>
        /// 更新源文件路径（原始文件信息变更时调用）
        /// </summary>
        public void UpdateOriginalPath(string newPath)
        {
            if (string.IsNullOrWhiteSpace(newPath))
                throw new ArgumentNullException(nameof(newPath), "文件路径不能为空");
            // Only SourcePath changes here; UUID and BackupFileName keep the values computed at
            // construction.
            SourcePath = newPath;
        }

        /// <summary>
        /// 检查备份文件路径是否有效（文件仍存在）
        /// </summary>
        public bool IsFilePathValid()
        {
            return File.Exists(GetFullSourcePath());
        }
        /// <summary>
        /// 生成备份文件名
        /// </summary>
        private string GenerateBackupFileName(string sourcePath)
        {
            var fileNameNoExt = Path.GetFileNameWithoutExtension(sourcePath);
            var ext = Path.GetExtension(sourcePath);
            // For "C:\data\report.txt" this yields "<lowercased hash>_report.txt", so same-named
            // files from different folders get different names.
            return $"{Md5.Encrypt32(sourcePath).ToLower()}_{fileNameNoExt}{ext}";
        }

        public void UpdateCheckTime()
        {
        }
    }
}
