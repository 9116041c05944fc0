/*
 * Integration tests that run ConfigCacheService and BackupExecuteService against real files. Each
 * test builds a small source tree through AddTask, then adds, edits, backs up, restores or deletes
 * tasks. Reloading through a fresh ConfigCacheService shows what reached disk. The failure cases
 * must throw BackupExecuteException and leave no backup recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GARTELIX.ConfigModule.Services;
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;
using RalteRix.Shared.Constants;
using RalteRix.Shared.Extensions;
using Xunit;

namespace Tests.GARTELIX
{
    /// <summary>The services as ConfigMainViewModel calls them, with AppConst.AppRootPath in a temp folder.</summary>
    public class BackupServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so each test gets its own folder and shares no files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "evnotia-001-" + Guid.NewGuid().ToString("N"));
        private readonly ConfigCacheService _cache;
        private readonly BackupExecuteService _execute;

        public BackupServiceTests()
        {
            // Set before the services are built; AppRootPath is static, so later reads point at
            // this test's folder.
            AppConst.AppRootPath = Path.Combine(_root, "app");
            _cache = new ConfigCacheService();
            _execute = new BackupExecuteService(_cache);
        }

        /// <summary>
        /// Deletes the temp root recursively, source files and backup copies alike.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        private string Write(string relative, string text)
        {
            var path = Path.Combine(_root, "src", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A task of two files and a folder (one file in it, one in a subfolder), added to the cache.</summary>
        private BackupTask AddTask()
        {
            var a = Write("a.txt", "A");
            var b = Write("b.txt", "B");
            Write("d/c.txt", "C");
            Write("d/sub/e.txt", "E");
            // Three sources but four files: a.txt, b.txt, and, under folder d, c.txt plus
            // sub/e.txt.
            var task = new BackupTask("任务", true, new List<BackupSourceInfo>
            {
                new BackupSourceInfo(a), new BackupSourceInfo(b), new BackupSourceInfo(Path.Combine(_root, "src", "d")),
            });
            _cache.AddTask(task);
            return task;
        }

        [Fact]
        public void Tasks_AreAddedUpdatedAndSaved_AndReloaded()
        {
            Assert.Empty(_cache.GetAllTasks());
            var task = AddTask();
            // The edit goes through a JSON deep copy, so the original object keeps its old name,
            // as checked at the end.
            var edited = task.DeepCopy();
            edited.UpdateTaskName("改名");
            _cache.UpdateTask(edited);

            // A new service reads from disk, so this shows UpdateTask saved the change.
            var reloaded = new ConfigCacheService().GetAllTasks();
            Assert.Equal(task.TaskId, Assert.Single(reloaded).TaskId);
            Assert.Equal("改名", reloaded[0].TaskName);
            Assert.Equal(3, reloaded[0].SourceInfos.Count);
            Assert.Equal("任务", task.TaskName);
        }

        [Fact]
        public async Task Backup_CopiesEveryFileUnderTaskAndBackupId_AndRecordsIt()
        {
            var task = AddTask();
            var progress = new List<int>();
            // progress.Add records each reported percentage; the last one must be 100.
            await _execute.ExecuteBackupAsync(task.TaskId, progress.Add);

            Assert.Equal(100, progress[^1]);
            var backup = Assert.Single(new ConfigCacheService().GetAllTasks()[0].Backups);
            // Four means a.txt, b.txt and both files inside d, including the one in its subfolder.
            Assert.Equal(4, backup.BackupFiles.Count);
            foreach (var file in backup.BackupFiles)
            {
                // Copies are laid out as BackupRootPath/TaskId/BackupId/BackupFileName.
                var copy = Path.Combine(BackupConst.BackupRootPath, task.TaskId, backup.BackupId, file.BackupFileName);
                Assert.Equal(File.ReadAllText(file.SourcePath), File.ReadAllText(copy));
            }
        }

        [Fact]
        public async Task Restore_PutsBackTheLastBackup()
        {
            var task = AddTask();
            var a = Path.Combine(_root, "src", "a.txt");
            var e = Path.Combine(_root, "src", "d", "sub", "e.txt");
            await _execute.ExecuteBackupAsync(task.TaskId, null);
            File.WriteAllText(a, "A2");
            // The second backup holds "A2", so restoring the last backup must give "A2" back
            // rather than "A" or "A3".
            await _execute.ExecuteBackupAsync(task.TaskId, null);
            File.WriteAllText(a, "A3");
            // e.txt is deleted, so the restore must recreate it inside d/sub.
            File.Delete(e);

            var progress = new List<int>();
            // task is the object the cache holds, so its backup list already shows both backups.
            await _execute.RestoreBackupAsync(task.TaskId, task.GetLastBackupVersion(), progress.Add);
            Assert.Equal("A2", File.ReadAllText(a));
            Assert.Equal("E", File.ReadAllText(e));
            Assert.Equal(100, progress[^1]);
        }

        [Fact]
        public async Task Delete_RemovesBackupFilesAndTask()
        {
            var task = AddTask();
            await _execute.ExecuteBackupAsync(task.TaskId, null);

            // DeleteBackupFiles is expected to return 0, and it removes both the task's backup
            // folder and the task itself.
            Assert.Equal(0, _execute.DeleteBackupFiles(task.TaskId));
            // Saves, so that the fresh service below reads the task's removal from disk.
            _cache.SaveToFile();
            Assert.False(Directory.Exists(Path.Combine(BackupConst.BackupRootPath, task.TaskId)));
            Assert.Empty(new ConfigCacheService().GetAllTasks());
            // Source files stay in place.
            Assert.True(File.Exists(Path.Combine(_root, "src", "a.txt")));
        }

        [Theory]
        [InlineData("restore without backup")]
        [InlineData("unknown task")]
        [InlineData("missing source")]
        public async Task Failures_ThrowBackupExecuteException(string failure)
        {
            var task = AddTask();
            // Each lambda runs only inside ThrowsAsync; the missing-source case deletes b.txt at
            // that moment, after AddTask has built the task.
            Func<Task> act = failure switch
            {
                "restore without backup" => () => _execute.RestoreBackupAsync(task.TaskId, task.GetLastBackupVersion(), null),
                "unknown task" => () => _execute.ExecuteBackupAsync("nope", null),
                _ => () => { File.Delete(Path.Combine(_root, "src", "b.txt")); return _execute.ExecuteBackupAsync(task.TaskId, null); },
            };
            await Assert.ThrowsAsync<BackupExecuteException>(act);
            // A failed run must not record a backup on the task.
            Assert.Empty(task.Backups);
        }
    }
}
