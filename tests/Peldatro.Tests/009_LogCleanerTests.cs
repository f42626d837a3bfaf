/*
 * Checks that the LogCleaner singleton deletes journal rows older than the kill interval kept in
 * the journal's SearchSettings table. The test builds a small journal with a five-day interval and
 * rows six and four days old, starts the cleaner on it, and runs its private ClearRecords
 * directly, as its timer would. It then stops the cleaner and reads the journal back.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Peldatro.Tests
{
    public class LogCleanerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-log-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void ClearingDeletesJournalRowsOlderThanTheStoredKillInterval()
        {
            string log = Path.Combine(dir, "DB", "SYSLOG.FDB");
            using (DBManager.DBManager db = new DBManager.DBManager(log))
            {
                db.Connect();
                db.QuerryExecuteVoid("create table LOG(ID INTEGER NOT NULL PRIMARY KEY, EVDATE TIMESTAMP, EVNAME VARCHAR(50))", null, -1);
                db.QuerryExecuteVoid("create table SearchSettings(Name varchar(50), pValue integer)", null, -1);
                // killDayCount 5 is the value Start must read into KillInterval.
                db.QuerryExecuteVoid("insert into SearchSettings values(?, ?)", new object[] { "killDayCount", 5 }, -1);
                // Six days old is past the five-day limit; the next row, four days old, is within
                // it.
                db.QuerryExecuteVoid("insert into LOG values(?, ?, ?)", new object[] { 1, DateTime.Now.AddDays(-6), "old" }, -1);
                db.QuerryExecuteVoid("insert into LOG values(?, ?, ?)", new object[] { 2, DateTime.Now.AddDays(-4), "recent" }, -1);
            }

            LogCleaner.LogCleaner cleaner = LogCleaner.LogCleaner.instance;
            try
            {
                // Start returns 0 on success.
                Assert.Equal(0, cleaner.Start(log));
                Assert.Equal(5, cleaner.KillInterval);
                // what the hourly timer runs
                typeof(LogCleaner.LogCleaner).GetMethod("ClearRecords", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(cleaner, new object[] { null, null });
            }
            finally
            {
                // Stop runs in finally because instance is a single shared object, and a started
                // cleaner would carry into other tests.
                cleaner.Stop();
            }

            using (DBManager.DBManager db = new DBManager.DBManager(log))
            {
                db.Connect();
                DataSet ds = (DataSet)db.QuerryExecuteSellect("select EVNAME from LOG", null, 15);
                Assert.Equal(new[] { "recent" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]));
            }
        }
    }
}
