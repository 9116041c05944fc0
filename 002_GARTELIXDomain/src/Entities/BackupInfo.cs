/*
 * Records one backup run: an id, a display name, a timestamp and the files it captured. Files can
 * be added from a source entry, singly or as a list. A private constructor is reserved for JSON
 * deserialization.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalteRix.Shared.Security.Cryptography;

namespace GARTELIX.Domain.Entities
{
    /// <summary>
    /// 任务备份信息
    /// </summary>
    [Serializable]
    public class BackupInfo
    {
        /// <summary>
        /// 备份文件版本
        /// </summary>
        public string BackupId { get; set; }

        /// <summary>
        /// 备份文件名称
        /// </summary>
        public string BackupName { get; set; }

        /// <summary>
        /// 备份日期
        /// </summary>
        public DateTime BackupDateTime { get; set; }
        /// <summary>
        /// Starts empty so the AddBackup overloads can append; no duplicate check is made on any of
        /// them.
        /// </summary>
        public List<BackupFile> BackupFiles { get; set; } = new List<BackupFile>();
        /// <summary>
        /// 无参构造（JSON反序列化需要）
        /// </summary>
        [JsonConstructor]
        private BackupInfo() { }
        /// <summary>
        /// 核心构造函数（创建新备份文件信息）
        /// </summary>
        public BackupInfo(string version, string name = "", DateTime? date = null)
        {
            BackupId = version;
            // A null or empty name falls back to the id, so BackupInfo("v3") is named "v3".
            BackupName = string.IsNullOrEmpty(name) ? BackupId : name;
            // Defaults to the local time at creation when no date is supplied.
            BackupDateTime = date ?? DateTime.Now;
        }
        /// <summary>
        /// 新增备份文件 传入需备份项
        /// </summary>
        /// <param name="source"></param>
        public void AddBackup(BackupSourceInfo source)
        {
            // The source path is hashed and named at this point, so later path edits on the source
            // do not affect this file.
            var file = new BackupFile(source.SourcePath);
            AddBackup(file);
        }
        public void AddBackup(BackupFile file)
        {
            BackupFiles.Add(file);
        }
        public void AddBackup(List<BackupFile> files)
        {
            // AddRange throws ArgumentNullException when files is null.
            BackupFiles.AddRange(files);
        }
    }
}
