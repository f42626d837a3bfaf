/*
 * Runs the video index set-up against a local TDS test server that speaks the SQL Server protocol,
 * then registers a recording through SQL_FS_HelpClass and reads it back. Each test starts its own
 * TdsServer, connects with a "host,port" data source, creates the settings database, switches to
 * it with Reconnect, and builds the VideoArchive table and its FILENAME index. The first test also
 * writes a 777-byte file in a fresh temporary folder, which the outer finally removes even when an
 * assertion fails. The second test plants an index of a different layout to show that CreateIndex
 * replaces it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MSSQLServer;
using Peldatro.RecordStorage;
using SelteVan;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class DBManagerMSSQLTests
    {
        // The video index as RecordServer.CreateVideoFileManager sets it up, on a test SQL
        // Server (TdsServer); then a file registered the way RecordStorage does it, and read back.
        [Fact]
        public void VideoIndexIsCreatedAndRegistersAFile()
        {
            // A fresh folder name per run, so repeated or parallel runs never share the file.
            string dir = Path.Combine(Path.GetTempPath(), "peldatro-mssql-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "rec", "cam1.avi");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[777]);
            try
            {
                using (var server = new TdsServer(null, "sa", "St4nd-in!"))
                {
                    server.Start();
                    DBManager.DBManager db = new DBManager.DBManager("127.0.0.1," + server.Port, "sa", "St4nd-in!");
                    try
                    {
                        db.MSSQL_Connect();
                        // The database must not exist yet, because every TdsServer starts empty.
                        Assert.False(db.MSSQL_ExistsDatabase(RecordSettingsConstants.SQLDBName));
                        db.MSSQL_CreateDB(RecordSettingsConstants.SQLDBName);
                        Assert.True(db.MSSQL_ExistsDatabase(RecordSettingsConstants.SQLDBName));
                        db.SQLDataBase = RecordSettingsConstants.SQLDBName;
                        // Setting SQLDataBase alone is not enough: Reconnect opens a connection in
                        // the new database before the tables are made there.
                        db.MSSQL_Reconnect();
                        db.MSSQL_CheckTableStructure("VideoArchive", RecordServer.videoArchiveStructure, "", false);
                        db.MSSQL_CreateIndex("VideoArchive", "FILENAME", "FILENAME");
                        // a second start finds the table and the index as they are
                        db.MSSQL_CheckTableStructure("VideoArchive", RecordServer.videoArchiveStructure, "", false);
                        db.MSSQL_CreateIndex("VideoArchive", "FILENAME", "FILENAME");
                        // DESTINATION holds the whole folder path, and its declared length must
                        // still be 256 after the second check.
                        Assert.Equal(256, db.MSSQL_GetTableStructure("VideoArchive").Single(f => f.Name == "DESTINATION").Length);

                        SQL_FS_HelpClass.AddFileToSQL(db, file, RecordType.MotionDetector, "10.0.0.5", 2);
                        // Registering the same file twice must yield a single row, as the
                        // Assert.Single below requires.
                        SQL_FS_HelpClass.AddFileToSQL(db, file, RecordType.MotionDetector, "10.0.0.5", 2);

                        DataTable rows = SQL_FS_HelpClass.GetFilesListFromSQL(db);
                        DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
                        Assert.Equal(Path.GetDirectoryName(file), row["DESTINATION"]);
                        Assert.Equal("cam1.avi", row["FILENAME"]);
                        // FILESIZE comes from the file on disk, 777 bytes, stored as a 64-bit
                        // integer; CHANNEL and MOTIONDETECTION come back as 16-bit values.
                        Assert.Equal(777L, row["FILESIZE"]);
                        Assert.Equal("10.0.0.5", row["DEVICEIP"]);
                        Assert.Equal((short)2, row["CHANNEL"]);
                        Assert.Equal((short)RecordType.MotionDetector, row["MOTIONDETECTION"]);
                        Assert.IsType<DateTime>(row["CLOSE_TIMETAG"]);
                    }
                    finally
                    {
                        // The manager is disposed inside the server's using block, so its
                        // connection closes while the server still runs.
                        db.Dispose();
                    }
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // An index of an earlier layout under the name the service creates is dropped and made anew.
        [Fact]
        public void AnIndexOfTheSameNameOverOtherColumnsIsRecreated()
        {
            using (var server = new TdsServer(null, "sa", "St4nd-in!"))
            {
                server.Start();
                DBManager.DBManager db = new DBManager.DBManager("127.0.0.1," + server.Port, "sa", "St4nd-in!");
                try
                {
                    db.MSSQL_Connect();
                    db.MSSQL_CreateDB(RecordSettingsConstants.SQLDBName);
                    db.SQLDataBase = RecordSettingsConstants.SQLDBName;
                    db.MSSQL_Reconnect();
                    db.MSSQL_CheckTableStructure("VideoArchive", RecordServer.videoArchiveStructure, "", false);
                    // An index named FILENAME over two columns, as an older layout would have it.
                    db.MSSQL_CreateIndex("VideoArchive", "FILENAME", "DESTINATION,FILENAME");

                    db.MSSQL_CreateIndex("VideoArchive", "FILENAME", "FILENAME");

                    // sp_statistics lists one row per index column; the table name is passed in
                    // upper case, and only the FILENAME column may remain under that index name.
                    DataSet ds = db.MSSQL_QuerryExecuteSellect("sp_statistics @table_name = ?", new object[] { "VIDEOARCHIVE" });
                    Assert.Equal(new[] { "FILENAME" }, ds.Tables[0].Rows.Cast<DataRow>()
                        .Where(r => r["INDEX_NAME"].ToString() == "FILENAME").Select(r => r["COLUMN_NAME"].ToString()));
                }
                finally
                {
                    db.Dispose();
                }
            }
        }
    }
}
