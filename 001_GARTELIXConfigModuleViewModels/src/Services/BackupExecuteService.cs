/*
 * Copies a task's source files into a per-backup folder, copies them back on restore, and deletes
 * a task's backup folder. Tasks come from the live ConfigCacheService list, which is saved after
 * each backup. Backup and restore copy files on a thread-pool task and report progress in percent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;

namespace GARTELIX.ConfigModule.Services
{
    /// <summary>
    /// 执行备份、还原与删除备份文件
    /// 备份文件位置：BackupRootPath/[TaskId]/[BackupId]/[BackupFileName]
    /// </summary>
    public class BackupExecuteService
    {
        private readonly ConfigCacheService _configCacheService;

        public BackupExecuteService(ConfigCacheService configCacheService)
        {
            _configCacheService = configCacheService;
        }

        private BackupTask FindTask(string taskId)
        {
            return _configCacheService.GetAllTasks().Find(t => t.TaskId == taskId)
                ?? throw new BackupExecuteException($"未找到备份任务：{taskId}");
        }

        /// <summary>
        /// 备份任务的全部源文件（文件夹备份其下每个文件），记录备份信息并保存
        /// </summary>
        public Task ExecuteBackupAsync(string taskId, Action<int> progress)
        {
            // The task is looked up before Task.Run, so an unknown id throws here instead of
            // faulting the returned task.
            var task = FindTask(taskId);
            return Task.Run(() =>
            {
                var files = new List<BackupFile>();
                // Sources are listed before any copy, so a missing one throws before a folder
                // exists. SourceType 1 takes a folder's files recursively and 0 takes one file;
                // any other type throws.
                foreach (var source in task.SourceInfos)
                {
                    var fullPath = source.GetFullSourcePath();
                    if (source.SourceType == 1 && Directory.Exists(fullPath))
                    {
                        foreach (var file in Directory.GetFiles(fullPath, "*", SearchOption.AllDirectories))
                            files.Add(new BackupFile(file));
                    }
                    else if (source.SourceType == 0 && File.Exists(fullPath))
                    {
                        files.Add(new BackupFile(source.SourcePath));
                    }
                    else
                    {
                        throw new BackupExecuteException($"源文件不存在：{source.SourcePath}");
                    }
                }

                // The id is a GUID written as 32 hex digits without hyphens, and it also names
                // this backup's folder.
                var backup = new BackupInfo(Guid.NewGuid().ToString("N"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                var folder = Path.Combine(BackupConst.BackupRootPath, task.TaskId, backup.BackupId);
                Directory.CreateDirectory(folder);
                for (int i = 0; i < files.Count; i++)
                {
                    File.Copy(files[i].GetFullSourcePath(), Path.Combine(folder, files[i].BackupFileName), true);
                    backup.AddBackup(files[i]);
                    // Reports the integer percent of files copied, and is invoked on the worker
                    // thread. With 3 files it reports 33, 66, then 100.
                    progress?.Invoke((i + 1) * 100 / files.Count);
                }
                // With no files the loop never reports, so 100 is sent once here.
                if (files.Count == 0) progress?.Invoke(100);

                // The version is recorded and saved only after every copy succeeded. A failed copy
                // leaves the copied files on disk but adds no entry.
                task.AddBackupVersion(backup);
                _configCacheService.SaveToFile();
            });
        }

        /// <summary>
        /// 将指定备份的每个文件复制回源路径
        /// </summary>
        public Task RestoreBackupAsync(string taskId, BackupInfo backupInfo, Action<int> progress)
        {
            var task = FindTask(taskId);
            // The backup is matched by BackupId in the task's own list, and that list's file
            // entries then drive the restore.
            var backup = backupInfo == null ? null : task.FindBackupVersion(b => b.BackupId == backupInfo.BackupId);
            if (backup == null)
                throw new BackupExecuteException("未找到可还原的备份");
            return Task.Run(() =>
            {
                var folder = Path.Combine(BackupConst.BackupRootPath, task.TaskId, backup.BackupId);
                for (int i = 0; i < backup.BackupFiles.Count; i++)
                {
                    var file = backup.BackupFiles[i];
                    var backupPath = Path.Combine(folder, file.BackupFileName);
                    if (!File.Exists(backupPath))
                        throw new BackupExecuteException($"备份文件不存在：{backupPath}");
                    var target = file.GetFullSourcePath();
                    // Recreates the source's folder if it no longer exists, so the copy does not
                    // fail on a missing directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(backupPath, target, true);
                    progress?.Invoke((i + 1) * 100 / backup.BackupFiles.Count);
                }
                if (backup.BackupFiles.Count == 0) progress?.Invoke(100);
            });
        }

        /// <summary>
        /// 删除任务的备份文件夹并从缓存移除任务
        /// </summary>
        /// <returns>删除失败的文件数</returns>
        public int DeleteBackupFiles(string taskId)
        {
            var task = FindTask(taskId);
            var folder = Path.Combine(BackupConst.BackupRootPath, task.TaskId);
            int failed = 0;
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    try { File.Delete(file); }
                    catch (Exception) { failed++; }
                }
                // The folder is removed only when every file was deleted, so files that failed
                // remain on disk.
                if (failed == 0)
                    Directory.Delete(folder, true);
            }
            // The task leaves the cached list whatever the failures. This method does not call
            // SaveToFile.
            _configCacheService.GetAllTasks().Remove(task);
            return failed;
        }
    }
}
