/*
 * Unit tests of the backup domain types. They cover BackupTask argument checks, how a task ignores
 * repeated sources and repeated backup ids, and how its last backup is chosen. They also cover how
 * a source tells a file from a folder, how a backup file is named, and task id lookup in
 * BackupConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GARTELIX.Domain.Entities;
using Xunit;

namespace Tests.GARTELIX
{
    public class BackupEntityTests
    {
        [Theory]
        [InlineData("", "名称")]
        [InlineData("id", " ")]
        public void BackupTask_RejectsBlankIdOrName(string id, string name)
        {
            // Assert.Throws checks the exact type, so an empty or whitespace string must raise
            // ArgumentNullException, not a plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new BackupTask(id, name));
        }

        [Fact]
        public void BackupTask_IgnoresDuplicateSourcesAndBackupIds_AndLastBackupIsTheNewest()
        {
            var task = new BackupTask("任务");
            task.AddSourceFile(new BackupSourceInfo("/x/a.txt", 0));
            task.AddSourceFile(new BackupSourceInfo("/x/a.txt", 0));
            task.AddSourceFile(new BackupSourceInfo("/x/none-such"));
            // Neither the same path again nor a nonexistent path given without a type is added,
            // leaving one source.
            Assert.Single(task.SourceInfos);

            // A task with no backups gives null, not an exception.
            Assert.Null(task.GetLastBackupVersion());
            task.AddBackupVersion(new BackupInfo("1", date: new DateTime(2024, 1, 2)));
            task.AddBackupVersion(new BackupInfo("2", date: new DateTime(2024, 3, 1)));
            task.AddBackupVersion(new BackupInfo("3", date: new DateTime(2024, 2, 1)));
            // Repeats id "2" with the latest date of all; the count staying at 3 shows this entry
            // was dropped.
            task.AddBackupVersion(new BackupInfo("2", date: new DateTime(2025, 1, 1)));
            Assert.Equal(3, task.Backups.Count);
            // The newest date wins, not the last one added: id "2" has the latest date among the
            // kept entries, though id "3" was added after it.
            Assert.Equal("2", task.GetLastBackupVersion().BackupId);
        }

        [Fact]
        public void BackupSourceInfo_TellsFileFromFolder()
        {
            // A unique temp folder, removed in finally even when an assertion fails.
            var folder = Directory.CreateTempSubdirectory("evnotia-001-").FullName;
            try
            {
                var file = Path.Combine(folder, "a.txt");
                File.WriteAllText(file, "A");
                // With no type given, the type is read from disk: 0 for an existing file, 1 for a
                // folder.
                Assert.Equal(0, new BackupSourceInfo(file).SourceType);
                Assert.Equal(1, new BackupSourceInfo(folder).SourceType);
                // A path that does not exist leaves SourcePath null.
                Assert.Null(new BackupSourceInfo(Path.Combine(folder, "none")).SourcePath);
                // A file declared as type 1 makes the path invalid, so the given type is checked
                // against what is on disk.
                Assert.False(new BackupSourceInfo(file, 1).IsPathValid());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BackupFile_NameIsLowerCaseMd5OfPathThenFileName()
        {
            var file = new BackupFile("/data/报告.txt");
            // The expected name is the lowercase form of UUID, an underscore, then the file's own
            // name; UUID is the same 32 hex digits in uppercase.
            Assert.Equal("3c2dfc471b2b37ec29b64eb9db1b8424_报告.txt", file.BackupFileName);
            Assert.Equal("3C2DFC471B2B37EC29B64EB9DB1B8424", file.UUID);
        }

        [Fact]
        public void BackupConfig_IsTaskIdDuplicate()
        {
            var config = new BackupConfig(new List<BackupTask> { new BackupTask("id1", "任务") });
            Assert.True(config.IsTaskIdDuplicate("id1"));
            // The id match is case-sensitive, and a blank id counts as no duplicate.
            Assert.False(config.IsTaskIdDuplicate("ID1"));
            Assert.False(config.IsTaskIdDuplicate(" "));
        }
    }
}
