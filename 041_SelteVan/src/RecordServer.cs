/*
 * Runs a set of camera recording tasks and keeps their file index in an SQL Server video archive
 * database, which the constructor connects to, creates if absent and brings to the expected table
 * layout and indexes. Starting and stopping fan out over every task in parallel, publishing each
 * task's failure instead of throwing it. When a task reports its disk limit, a storage cleaner for
 * that root path is started or reused; a static AutoResetEvent admits one holder at a time to the
 * cleaner list. Archive queries return copied DataTables; camera-group queries first rebuild a
 * CameraGroup table from the settings database and join against it. Dispose stops recording,
 * releases cameras and cleaners, then closes the database and the archive cleaner.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using System.Data;
using os = System.ServiceProcess;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Threading.Tasks;
using System.Collections;
using Peldatro;
using Peldatro.ApplicationEnviroment;
using Peldatro.Camera;
using VideoSource;

namespace SelteVan {
    public class RecordServer : IDisposable {
        /// <summary>
        /// Holds only the most recently added task; every task is also kept in taskList.
        /// </summary>
        RecordTask recTask;
        List<RecordTask> taskList;
        List<StorageCleaner> storageCleaners = new List<StorageCleaner>();
        ArchiveCleaner archiveCleaner;
        DBManager.DBManager videoFileManager;

        /// <summary>
        /// Returns the internal list itself, so changes a caller makes to it change the server's
        /// task set.
        /// </summary>
        public List<RecordTask> TaskList {
            get { return taskList; }
        }

        /// <summary>
        /// Sums the record directories over all tasks, e.g. tasks with 2 and 3 directories give 5;
        /// 0 when there are no tasks.
        /// </summary>
        public int RecDirsCount {
            get {
                int count = 0;
                if (taskList != null) {
                    foreach (RecordTask rt in taskList) {
                        count += rt.RecDirs.Count;
                    }
                }
                return count;
            }
        }

        public RecordServer() {
            taskList = new List<RecordTask>();

            // Without a database connection the server cannot run, so any setup failure is
            // rethrown as its own exception type.
            try {
                CreateVideoFileManager();
            } catch (Exception ex) {
                throw new RecordServerImpossibleExecutionWithoutVideoFileManagerException(ex);
            }

            // Created only after the database manager exists, because the archive cleaner is given
            // it.
            archiveCleaner = new ArchiveCleaner(this, videoFileManager);
        }

        private void CreateVideoFileManager() {
            try {
                // Defaults are put in first so that ReadAppSettings replaces only the keys it
                // finds; a key missing from the settings keeps its default.
                Hashtable ht = new Hashtable();
                ht.Add("dbServer", "unknown");
                ht.Add("dbLogin", "sa");
                ht.Add("dbPass", "<sql-password>");
                ApplicationEnviroment.ReadAppSettings(ref ht);

                // "unknown" works as a marker for a server that was never configured, which then
                // falls back to the default instance name.
                if ((string)ht["dbServer"] == "unknown") {
                    ht["dbServer"] = RecordSettingsConstants.SqlServerInstanceDefaultName;
                }

                // Each empty setting adds its name plus ", " to the message; Remove(Length - 2)
                // cuts the last separator, so "Server, Login, " becomes "Server, Login".
                string msg = "";
                if ((string)ht["dbServer"] == "") {
                    msg += UserMessages.SQLServer + ", ";
                }
                if ((string)ht["dbLogin"] == "") {
                    msg += UserMessages.SQLLogin + ", ";
                }
                if ((string)ht["dbPass"] == "") {
                    msg += UserMessages.SQLPassword + ", ";
                }
                if (msg != "") {
                    throw new DBManager.MSSQLInvalidConnectionParameters(msg.Remove(msg.Length - 2));
                }

                videoFileManager = new DBManager.DBManager((string)ht["dbServer"], (string)ht["dbLogin"], (string)ht["dbPass"]);

                if (videoFileManager == null) {
                    throw new DBManager.MSSQLDbManagerCreateException();
                }
                // Connects to the server before any database is selected, so the archive database
                // can be created when it does not exist yet.
                videoFileManager.MSSQL_Connect();
                if (!videoFileManager.MSSQL_ExistsDatabase(RecordSettingsConstants.SQLDBName)) {
                    videoFileManager.MSSQL_CreateDB(RecordSettingsConstants.SQLDBName);
                }
                videoFileManager.SQLDataBase = RecordSettingsConstants.SQLDBName;
                // Reconnects so the connection uses the database just assigned to SQLDataBase.
                videoFileManager.MSSQL_Reconnect();
                // Checks VideoArchive against videoArchiveStructure; the four indexes that follow
                // cover the columns the query methods filter and sort on.
                videoFileManager.MSSQL_CheckTableStructure("VideoArchive", videoArchiveStructure, "", false);
                videoFileManager.MSSQL_CreateIndex("VideoArchive", "TIMETAG", "TIMETAG");
                videoFileManager.MSSQL_CreateIndex("VideoArchive", "DEVICEIP", "DEVICEIP");
                videoFileManager.MSSQL_CreateIndex("VideoArchive", "DESTINATION", "DESTINATION");
                videoFileManager.MSSQL_CreateIndex("VideoArchive", "FILENAME", "FILENAME");
            } catch (DbManagerCreateException ex) {
                throw ex;
            } catch (DBManager.MSSQLDbManagerCreateException ex) {
                throw ex;
            } catch (Exception ex) {
                throw new DBManager.MSSQLDbManagerCreateException(ex);
            }
        }


        /// <summary>
        /// Rebuilds the database manager only if an earlier failure or Dispose left it null.
        /// </summary>
        public void StartAllRec() {
            if (videoFileManager == null) {
                try {
                    CreateVideoFileManager();
                } catch (ThreadAbortException ex) {
                    throw ex;
                } catch (Exception ex) {
                    // Left null on failure, so the next call tries again to create it.
                    videoFileManager = null;
                    throw new RecordingSessionInitException(ex);
                }
            } 

            // Each task runs in parallel and its errors are published instead of thrown, so one
            // failing camera does not stop the others from starting.
            Parallel.ForEach(taskList, rt => {
                try {
                    rt.StartRecording();
                } catch (ThreadAbortException) {
                } catch (Exception ex) {
                    ExceptionManager.Publish(ex);
                }
            });
        }

        public void StopAllRec() {
            // Uses the same parallel pattern as StartAllRec, so a task that fails to stop does not
            // keep the others running.
            Parallel.ForEach(taskList, rt => {
                try {
                    rt.StopRecording();
                } catch (ThreadAbortException) {
                } catch (Exception ex) {
                    ExceptionManager.Publish(ex);
                }
            });
        }

        public void AddRecTask(IAMCamera baseCam, string group, List<ControlInterface.RecordDirectory> rdl, ContainerFormat mediaContainer = ContainerFormat.RW_Unknow) {
            recTask = new RecordTask(baseCam, group, rdl, videoFileManager, mediaContainer);
            // The handler starts disk cleaning for the task's directories when their space limit
            // is reached.
            recTask.HDDSpaceLimitReached += new RecordTask.HDDSpaceLimitReachedHandler(recTask_HDDSpaceLimitReached);
            taskList.Add(recTask);
        }

        void recTask_HDDSpaceLimitReached(string path, long limMB) {
            // Waits up to 5 seconds for the cleaner list; on timeout the event is ignored, and
            // because the event was not taken, it is not set again.
            if (!storageCleanersBusy.WaitOne(5000, true)) {
                return;
            }

            try {
                foreach (StorageCleaner sc in storageCleaners) {
                    // Paths are compared case-insensitively, so each root directory has at most
                    // one cleaner; a running cleaner is left running.
                    if (sc.rootDir.ToLower() == path.ToLower()) {
                        if (!sc.running) {
                            sc.StartCleaning();
                        }
                        return;
                    }
                }

                // The first report for a path creates a cleaner with the reported limit in MB and
                // keeps it for later reports.
                StorageCleaner tStorageCleaner = new StorageCleaner(videoFileManager, path, limMB);
                tStorageCleaner.StartCleaning();
                storageCleaners.Add(tStorageCleaner);
            }
            catch (ThreadAbortException tae) {
                throw tae;
            }
            catch (Exception ex) {
                ExceptionManager.Publish(new StorageCleanerStartException(path, ex));
            }
            finally { 
                // Releases the event on every path through the try, including the early return, so
                // later callers are not blocked.
                storageCleanersBusy.Set();
            }
        }

        /// <summary>
        /// Column list handed to MSSQL_CheckTableStructure for the VideoArchive table.
        /// </summary>
        public static readonly string videoArchiveStructure
            = "TIMETAG DATETIME, "
            + "DESTINATION VARCHAR(256), "
            + "FILENAME VARCHAR(256), "
            + "FILESIZE BIGINT, "
            + "DEVICEIP VARCHAR(16), "
            + "DEVICETYPE VARCHAR(64), "
            + "MOTIONDETECTION SMALLINT, "
            + "CLOSE_TIMETAG DATETIME, "
            + "CHANNEL SMALLINT, "
            + "PORT INT";

        private object SearchCallBack(List<IAMCamera> FoundCamList, object param) {
            return null;
        }

        public DataTable GetVideoArchive() {
            // FILESIZE>0 leaves out files that have no recorded size; every query here uses the
            // same filter.
            return SelfGetVideoArchive("select * from VideoArchive where FILESIZE>0 order by DEVICEIP, TIMETAG, DESTINATION");
        }

        public DataTable GetVideoArchive(string cameraGroup) {
            try {
                // Refreshes CameraGroup with the group's camera IPs, so the join limits rows to
                // that group.
                CreateCameraGroupTable(cameraGroup);
                return SelfGetVideoArchive("select a.* from VideoArchive a, CameraGroup b " +
                                           "where a.FILESIZE>0 and a.DEVICEIP=b.IP order by a.DEVICEIP, a.TIMETAG, a.DESTINATION");
            } catch (ThreadAbortException) {
                return null;
            } catch (Exception ex) {
                GetVideoArchiveListException getArchEx = new GetVideoArchiveListException("CAMGROUP='" + cameraGroup + "'", ex);
                ExceptionManager.Publish(getArchEx);
                throw getArchEx;
            }
        }

        public DataTable GetVideoArchive(IAMCamera device) {
            // The ? placeholder is bound to the device IP from the parameter array.
            return SelfGetVideoArchive("select * from VideoArchive where FILESIZE>0 and DEVICEIP=? " +
                "order by TIMETAG, DESTINATION", new object[] { device.conString.ip });
        }

        public DataTable GetDateListForCameraFromVideoArchive(IAMCamera device) {
            // dateadd(dd, 0, datediff(dd, 0, TIMETAG)) truncates to midnight, so all files from
            // one day give a single ARCHDATE row.
            return SelfGetVideoArchive("select distinct dateadd(dd, 0, datediff(dd, 0, TIMETAG)) as ARCHDATE " +
                "from VideoArchive where FILESIZE>0 " +
                "and DEVICEIP=? " +
                "and Channel=" + device.conString.channel.ToString() +
                " and ( port is null or port = " + device.conString.port + " ) " +
                " order by ARCHDATE", new object[] { device.conString.ip });
        }

        public DataTable GetDestinationListForDateCameraFromVideoArchive(IAMCamera device, DateTime date) {
            // The range runs from date to the next day, end excluded; "yyyyMMdd" drops any time of
            // day, so both bounds are midnights.
            DateTime toDate = date.AddDays(1);

            return SelfGetVideoArchive("select distinct DESTINATION " +
                "from VideoArchive where FILESIZE>0 " +
                "and DEVICEIP=? " +
                "and Channel=" + device.conString.channel.ToString() +
                " and ( port is null or port = " + device.conString.port + " ) " +
                " and TIMETAG >= '" + date.ToString("yyyyMMdd") + "' " +
                "and TIMETAG < '" + toDate.ToString("yyyyMMdd") + "' " +
                "order by DESTINATION", new object[] { device.conString.ip });
        }

        public DataTable GetVideoArchive(IAMCamera device, string dir) {
            return SelfGetVideoArchive("select * from VideoArchive where FILESIZE>0 " +
                "and DEVICEIP=? " +
                "and Channel=" + device.conString.channel.ToString() +
                " and ( port is null or port = " + device.conString.port + " ) " +
                " and left(DESTINATION," + dir.Length.ToString() + ")=? " +
                "order by TIMETAG", new object[] { device.conString.ip, dir });
        }

        /// <summary>
        /// Combines the directory-prefix filter with the one-day range of the date-based query.
        /// </summary>
        public DataTable GetVideoArchive(IAMCamera device, string dir, DateTime date) {
            DateTime toDate = date.AddDays(1);

            return SelfGetVideoArchive("select * from VideoArchive where FILESIZE>0 " +
                "and DEVICEIP=? " +
                "and Channel=" + device.conString.channel.ToString() +
                " and left(DESTINATION," + dir.Length.ToString() + ")=? " +
                "and TIMETAG >= '" + date.ToString("yyyyMMdd") + "'" +
                " and ( port is null or port = " + device.conString.port + " )  " +
                "and TIMETAG < '" + toDate.ToString("yyyyMMdd") + "' " +
                "order by TIMETAG", new object[] { device.conString.ip, dir });
        }

        private DataTable SelfGetVideoArchive(string commandText) {
            return SelfGetVideoArchive(commandText, null);
        }

        /// <summary>
        /// Returns a copy of the first result table, or null when the query gives no DataSet; with
        /// no manager, the create error ends up wrapped in GetVideoArchiveListException.
        /// </summary>
        private DataTable SelfGetVideoArchive(string commandText, object[] requeryParams) {
            try {
                if (videoFileManager != null) {
                    DataSet ds = videoFileManager.MSSQL_QuerryExecuteSellect(commandText, requeryParams, -1);
                    if (ds != null) {
                        return ds.Tables[0].Copy();
                    }
                    return null;
                }
                throw new DBManager.MSSQLDbManagerCreateException();
            } catch (ThreadAbortException ex) {
                throw ex;
            } catch (Exception ex) {
                throw new GetVideoArchiveListException(commandText, ex);
            }
        }

        /// <summary>
        /// Lists each IP of the group once, for the group's cameras that have archive files.
        /// </summary>
        public DataTable GetCameraListFromVideoArchive(string cameraGroup) {
            try {
                CreateCameraGroupTable(cameraGroup);
                return SelfGetVideoArchive("select distinct a.DEVICEIP from VideoArchive a, CameraGroup b " +
                                           "where a.FILESIZE>0 and a.DEVICEIP=b.IP order by a.DEVICEIP");
            } catch (ThreadAbortException ex) {
                throw ex;
            } catch (Exception ex) {
                GetVideoArchiveListException getArchEx = new GetVideoArchiveListException("CAMGROUP='" + cameraGroup + "'", ex);
                ExceptionManager.Publish(getArchEx);
                throw getArchEx;
            }
        }

        /// <summary>
        /// Reads the group's IPs from the settings database, then opens a separate SQL connection
        /// with the archive manager's server, database and credentials.
        /// </summary>
        private void CreateCameraGroupTable(string cameraGroup) {
            DBManager.DBManager mgrAppSettings = null;
            DBManager.DBManager dbMgrMSSQL = null;
            try {
                mgrAppSettings = BRService.SettingsSerializedManager;
                mgrAppSettings.Connect(BRService.settingsArchPath);
                DataSet ds = (DataSet)mgrAppSettings.QuerryExecuteSellect("select IP from Cameras where CAMGROUP=?", new object[] { cameraGroup }, 15);
                dbMgrMSSQL = new DBManager.DBManager(videoFileManager.SQLServer, videoFileManager.SQLDataBase, videoFileManager.SQLUser, videoFileManager.SQLPass);
                dbMgrMSSQL.MSSQL_Connect("Persist Security Info=False;Integrated Security=false;");
                if (ds != null && dbMgrMSSQL != null) {
                    // Creates the table in its own transaction, which is committed only when both
                    // the begin and the create return 0.
                    if (!dbMgrMSSQL.MSSQL_ExistsTable("CameraGroup")) {
                        if (dbMgrMSSQL.MSSQL_TransactBegin() == 0) {
                            if (dbMgrMSSQL.MSSQL_QuerryExecuteVoid("create table CameraGroup (IP VARCHAR(16))", null, null, -1) == 0) {
                                dbMgrMSSQL.MSSQL_TransactCommit();
                            }
                        }
                    }
                    // The delete and all inserts share one transaction, so the table's contents
                    // are replaced as a whole.
                    dbMgrMSSQL.MSSQL_TransactBegin();
                    dbMgrMSSQL.MSSQL_QuerryExecuteVoid("delete from CameraGroup", null, null, -1);
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        dbMgrMSSQL.MSSQL_QuerryExecuteVoid("insert into CameraGroup values(?)", new object[] { row["IP"] }, null, -1);
                    }
                    dbMgrMSSQL.MSSQL_TransactCommit();
                    dbMgrMSSQL.MSSQL_Disconnect();
                }
            } catch (Exception ex) {
                throw ex;
            } finally {
                // Both managers are disposed whether or not the rebuild succeeded.
                if (mgrAppSettings != null) {
                    mgrAppSettings.Dispose();
                }
                if (dbMgrMSSQL != null) {
                    dbMgrMSSQL.Dispose();
                }
            }
        }

        /// <summary>
        /// Camera disposal errors are swallowed, so every task's camera gets its turn before the
        /// list is cleared.
        /// </summary>
        public void ClearTaskList() {
            foreach (RecordTask rt in taskList) {
                try {
                    ((IDisposable)rt.Camera).Dispose();
                } catch { }
            }
            taskList.Clear();

            // If the cleaner list cannot be taken within 5 seconds, the cleaners are neither
            // disposed nor removed.
            if (storageCleanersBusy.WaitOne(5000, true)) {
                try {
                    foreach (StorageCleaner storageCleaner in storageCleaners) {
                        storageCleaner.Dispose();
                    }
                storageCleaners.Clear();
                } finally {
                    storageCleanersBusy.Set();
                }
            }
        }

        /// <summary>
        /// Static, so all RecordServer instances share it; it starts signalled so the first wait
        /// succeeds, and auto-reset lets one holder in at a time.
        /// </summary>
        static AutoResetEvent storageCleanersBusy = new AutoResetEvent(true);       

        /// <summary>
        /// Recording stops before cameras are released, and the database manager is closed only
        /// after the cleaners that use it are disposed.
        /// </summary>
        public void Dispose() {
            StopAllRec();
            ClearTaskList();
            if (videoFileManager != null) {
                videoFileManager.MSSQL_Disconnect();
                videoFileManager.Dispose();
                videoFileManager = null;
            }

            archiveCleaner.Dispose();
        }

        /// <summary>
        /// Returns null instead of throwing when no database manager exists.
        /// </summary>
        internal List<DBManager.FieldDefinition> GetVideoArchiveStructure() {
            if (videoFileManager == null) {
                return null;
            }
            return videoFileManager.MSSQL_GetTableStructure("VideoArchive");
        }
    }
}
