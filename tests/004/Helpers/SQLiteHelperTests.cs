/*
 * Checks SQLiteHelper against a real database file in a fresh temp folder: file creation,
 * parameterized commands, all-or-nothing transactions, table lookups, argument checks and
 * disposal. A second test shows that GetTableNames waits for a running transaction to finish. Each
 * test clears the SQLite connection pools before deleting its folder, because a pooled connection
 * can keep the file open.
 */
using Layui.Core.Common.CommonBase;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests.SYDENOR.Helpers
{
    public class SQLiteHelperTests
    {
        [Fact]
        public async Task Helper_CreatesTheFileQueriesAndRollsBackFailedTransactions()
        {
            string dir = Directory.CreateTempSubdirectory("sqlite").FullName;
            try
            {
                string path = Path.Combine(dir, "Data", "app.db");
                // The test does not create the Data subfolder, so the constructor makes the folder
                // as well as the database file.
                var db = new SQLiteHelper(path, true);
                Assert.True(File.Exists(path));
                db.ExecuteNonQuery("CREATE TABLE QC_Task (id INTEGER PRIMARY KEY, state TEXT)");
                db.ExecuteNonQuery("CREATE TABLE [Log Items] (x INTEGER)");
                Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO QC_Task (id, state) VALUES (@id, @state)",
                    SQLiteHelper.CreateParameters(new Dictionary<string, object> { ["@id"] = 1, ["@state"] = "execution" })));
                // A parameter given a null value stores SQL NULL. The COUNT below finds exactly
                // this one row.
                db.ExecuteNonQuery("INSERT INTO QC_Task (id, state) VALUES (2, @state)", SQLiteHelper.CreateParameter("@state", null));

                var table = db.ExecuteQuery("SELECT state FROM QC_Task WHERE id = @id", new SQLiteParameter("@id", 1));
                Assert.Equal("execution", table.Rows[0]["state"]);
                // SQLite returns integers as 64-bit values, so COUNT(*) arrives as a long.
                Assert.Equal(1L, db.ExecuteScalar("SELECT COUNT(*) FROM QC_Task WHERE state IS NULL"));
                using (var reader = db.ExecuteReader("SELECT id FROM QC_Task ORDER BY id"))
                {
                    Assert.True(reader.Read());
                    Assert.Equal(1L, reader.GetInt64(0));
                }

                Assert.True(db.ExecuteTransaction(new List<(string, SQLiteParameter[])> { ("INSERT INTO QC_Task (id) VALUES (3)", null) }));
                // The insert of 4 succeeds, then the duplicate primary key 1 fails. The whole list
                // rolls back and the call returns false instead of throwing.
                Assert.False(db.ExecuteTransaction(new List<(string, SQLiteParameter[])> {
                    ("INSERT INTO QC_Task (id) VALUES (4)", null), ("INSERT INTO QC_Task (id) VALUES (1)", null) }));
                // In the delegate form, the delete runs and then an exception is thrown. The call
                // returns false and the delete is undone.
                Assert.False(db.ExecuteTransaction((connection, transaction) =>
                {
                    new SQLiteCommand("DELETE FROM QC_Task", connection, transaction).ExecuteNonQuery();
                    throw new InvalidOperationException();
                }));
                // A null list counts as success and changes nothing.
                Assert.True(db.ExecuteTransaction(null as List<(string, SQLiteParameter[])>));
                // Rows 1, 2 and 3 remain, showing that both failed transactions left no trace.
                Assert.Equal(3, db.GetTableRowCount("QC_Task"));
                // A table name containing a space works, so the helper must quote the name it is
                // given.
                Assert.Equal(0, db.GetTableRowCount("Log Items"));

                Assert.True(db.TableExists("QC_Task"));
                // Lookup matches whole names only, so "qc" is not found, and a blank name gives
                // false rather than an error.
                Assert.False(db.TableExists("qc"));
                Assert.False(db.TableExists(" "));
                // Names come back sorted ("L" before "Q"), not in creation order.
                Assert.Equal(new[] { "Log Items", "QC_Task" }, db.GetTableNames());
                // Ids greater than 1 are 2 and 3, giving 2 rows.
                Assert.Equal(2, (await db.ExecuteQueryAsync("SELECT id FROM QC_Task WHERE id > @id", new SQLiteParameter("@id", 1))).Rows.Count);

                // Blank SQL is rejected with ArgumentException, while a bad statement surfaces as
                // SQLiteException from the engine.
                Assert.Throws<ArgumentException>(() => db.ExecuteQuery(" "));
                Assert.Throws<SQLiteException>(() => db.ExecuteNonQuery("INSERT INTO Missing VALUES (1)"));
                db.Dispose();
                Assert.Throws<ObjectDisposedException>(() => db.ExecuteScalar("SELECT 1"));
            }
            finally
            {
                SQLiteConnection.ClearAllPools();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task GetTableNames_WaitsForARunningTransaction()
        {
            string dir = Directory.CreateTempSubdirectory("sqlite").FullName;
            var db = new SQLiteHelper(Path.Combine(dir, "app.db"), true);
            try
            {
                // inside fires once the transaction has created its table. gate then holds the
                // transaction open for up to 30 s.
                var inside = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                using var gate = new ManualResetEventSlim();
                var transaction = Task.Run(() => db.ExecuteTransaction((connection, tx) =>
                {
                    new SQLiteCommand("CREATE TABLE Pending (x INTEGER)", connection, tx).ExecuteNonQuery();
                    inside.SetResult(true);
                    gate.Wait(TimeSpan.FromSeconds(30));
                    throw new InvalidOperationException();
                }));
                await inside.Task;
                var names = Task.Run(() => db.GetTableNames());
                // This gives GetTableNames 500 ms to finish early if it does not wait for the open
                // transaction.
                await Task.WhenAny(names, Task.Delay(500));
                gate.Set();
                Assert.False(await transaction);
                // GetTableNames only ran after the rollback, so it never saw the Pending table.
                Assert.Empty(await names);
            }
            finally
            {
                db.Dispose();
                SQLiteConnection.ClearAllPools();
                Directory.Delete(dir, true);
            }
        }
    }
}
