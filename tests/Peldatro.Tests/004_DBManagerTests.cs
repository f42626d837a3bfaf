/*
 * Tests the embedded-file DBManager the way the service uses it for settings: the constructor
 * creates the database file, Connect opens it, and CheckTableStructure brings a table to a given
 * column description. Each test works in its own temporary folder, which Dispose removes. Queries
 * take ? placeholders with an object array of values and an option number, and
 * QuerryExecuteSellect returns a DataSet typed as object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DBManager;
using Xunit;

namespace Peldatro.Tests
{
    public class DBManagerTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance; xUnit makes a new instance for each test, so tests never share
        /// a file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-db-" + Guid.NewGuid().ToString("N"));

        private string DbFile { get { return Path.Combine(dir, "DB", "TestSettings.FDB"); } }

        public void Dispose()
        {
            // Deletion errors are swallowed, so a file still held open does not turn a passed test
            // into a failure.
            try { Directory.Delete(dir, true); } catch { }
        }

        // As the service opens its settings: the constructor creates the file, Connect opens it.
        private DBManager.DBManager Open()
        {
            DBManager.DBManager db = new DBManager.DBManager(DbFile);
            db.Connect();
            return db;
        }

        private static object Scalar(DBManager.DBManager db, string query)
        {
            // Returns the first column of the first row, and throws if the query gives no rows.
            return ((DataSet)db.QuerryExecuteSellect(query, null, (int)SELECT_OPTION.All)).Tables[0].Rows[0][0];
        }

        [Fact]
        public void CreatesTheDatabaseFileAndRunsParameterisedQueries()
        {
            using (DBManager.DBManager db = Open())
            {
                Assert.True(File.Exists(DbFile));
                db.CheckTableStructure("Runtime", "AUTOSTART INTEGER, NAME VARCHAR(20)");
                // A successful insert returns 0 here.
                Assert.Equal(0, db.QuerryExecuteVoid("insert into Runtime (AUTOSTART, NAME) values(?, ?)", new object[] { 1, "cam" }, (int)QUERRY_OPTION.NoTimeout));

                DataSet ds = (DataSet)db.QuerryExecuteSellect("select AUTOSTART from Runtime where NAME = ?", new object[] { "cam" }, (int)SELECT_OPTION.All);
                Assert.Equal(1, Convert.ToInt32(ds.Tables[0].Rows[0][0]));
            }
        }

        [Fact]
        public void TableCheckAltersAddsAndDropsColumnsAndKeepsTheRows()
        {
            using (DBManager.DBManager db = Open())
            {
                db.CheckTableStructure("Cameras", "DEVICENAME VARCHAR(16), PORT INTEGER, OLDFLAG SMALLINT");
                db.QuerryExecuteVoid("insert into Cameras (DEVICENAME, PORT) values(?, ?)", new object[] { "cam1", 80 }, -1);
                // Compared with the first description, DEVICENAME widens from 16 to 64, OLDFLAG is
                // dropped and START_TIME is added, while the cam1 row stays.
                db.CheckTableStructure("Cameras", "DEVICENAME VARCHAR(64), PORT INTEGER, START_TIME TIME");
                // the same description again changes nothing
                db.CheckTableStructure("Cameras", "DEVICENAME VARCHAR(64), PORT INTEGER, START_TIME TIME");

                List<FieldDefinition> fields = db.GetTableStructure("Cameras");
                Assert.Equal(new[] { "DEVICENAME", "PORT", "START_TIME" }, fields.Select(f => f.Name));
                Assert.Equal(64, fields[0].Length);
                Assert.Equal(FieldType.TIME, fields[2].Type);
                Assert.Equal("cam1", Scalar(db, "select DEVICENAME from Cameras"));
            }
        }

        [Fact]
        public void AFailingCommandThrowsAndRollsBackTheOpenTransaction()
        {
            using (DBManager.DBManager db = Open())
            {
                db.CheckTableStructure("Journal", "A INTEGER");
                db.TransactBegin();
                db.QuerryExecuteVoid("insert into Journal (A) values(?)", new object[] { 1 }, -1);

                // Column B does not exist, so the command throws CommandExecuteException, and the
                // insert of 1 inside the open transaction is rolled back with it, leaving the
                // count at 0.
                Assert.Throws<CommandExecuteException>(() => db.QuerryExecuteVoid("insert into Journal (B) values(?)", new object[] { 2 }, -1));
                Assert.Equal(0, Convert.ToInt32(Scalar(db, "select count(*) from Journal")));
            }
        }

        [Fact]
        public void AnUnknownColumnTypeIsRefused()
        {
            using (DBManager.DBManager db = Open())
            {
                // FOO is not a known column type, so the description is refused.
                Assert.Throws<FieldTypeDefinitionException>(() => db.CheckTableStructure("Odd", "A FOO"));
            }
        }
    }
}
