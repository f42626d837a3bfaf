/*
 * Frees disk space under a root folder by deleting the oldest archived video files and their
 * VideoArchive database rows on a background thread, until free space is above a megabyte limit.
 * StartCleaning starts one worker running CleaningProcess, which takes the oldest rows in batches,
 * deletes each file, removes parent folders left empty, then deletes the row, and checks free
 * space after each batch. Rows it leaves in place are counted, and each later query skips that
 * many rows at its head. The worker clears the shared thread field when it ends, which is what
 * running and StartCleaning read, and Dispose aborts it.
 */
using System;
using System.Collections;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Threading;
using System.Data.SqlClient;
using System.IO;
using Peldatro.Camera;

namespace SelteVan
{
    class StorageCleaner : IDisposable
    {
        DBManager.DBManager videoFileManager;
        /// <summary>
        /// True only while the thread state is exactly Running, so a worker that is blocked or
        /// sleeping (WaitSleepJoin) reports false.
        /// </summary>
        public bool running
        {
            get
            {
                if(cleanerThread != null)
                {
                    if(cleanerThread.ThreadState == ThreadState.Running)
                        return true;
                }
                return false;
            }
        }
        public string rootDir = "";
        /// <summary>
        /// Free-space threshold in megabytes: the worker returns as soon as the free space under
        /// rootDir is greater than this.
        /// </summary>
        public long limMB;
        /// <summary>
        /// Null when idle. StartCleaning sets it, and both the worker's finally block and Dispose
        /// set it back to null.
        /// </summary>
        Thread cleanerThread = null;
        public StorageCleaner(DBManager.DBManager _videoFileManager, string _rootDir, long _limMB)
        {
            videoFileManager = _videoFileManager;
            rootDir = _rootDir;
            limMB = _limMB;
        }
        /// <summary>
        /// Does nothing while a worker is set. rootDir and limMB are handed to the thread in an
        /// ArrayList, so the worker uses the values from start time even if the public fields
        /// change later.
        /// </summary>
        public void StartCleaning()
        {
            if(cleanerThread != null)
                return;
            ArrayList parameters = new ArrayList();
            parameters.Add(rootDir);
            parameters.Add(limMB);
            cleanerThread = new Thread(new ParameterizedThreadStart(CleaningProcess));
            cleanerThread.Name = "Disk space cleaner thread for " + rootDir;
            cleanerThread.Start(parameters);
        }
        void CleaningProcess(object rootDirParam)
        {
            // Gives the worker thread the application's culture and UI culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            ArrayList parameters = (ArrayList)rootDirParam;
            string rootDir = (string)parameters[0];
            long	limMB = (long)parameters[1];
            try
            {
                // A start event is raised here, and the finally block always raises the matching
                // stop event, whether the worker ends normally, fails or is aborted.
                VideoSource.AppEvents.OnAppEvent(new FolderCleanupStartLogEvent(rootDir));
                // Takes the oldest records first whose DESTINATION starts with rootDir, with
                // single quotes doubled for the SQL literal. Each pass fetches the keptCount
                // rows plus up to 100 more.
                string querry =@"select TOP (100+?) DESTINATION, FILENAME, FILESIZE, TIMETAG from VideoArchive with(nolock) where SUBSTRING(DESTINATION, 1, " + rootDir.Length.ToString() + @")='" + rootDir.Replace("'", "''") + @"' order by TIMETAG ASC";
                // Counts the rows at the head of the result that are left in place. With keptCount 3
                // the next query takes TOP 103 and skips rows 0 to 2.
                int keptCount				= 0;
                // Index of the current row within a batch. It is reset for each batch and compared
                // with keptCount to skip rows already left in place.
                int i						= 0;

                object[] queryParams	= new object[]{keptCount};
                System.Data.DataSet ds	= videoFileManager.MSSQL_QuerryExecuteSellectWithConnect(querry, queryParams);
                // Runs one batch per pass. The loop ends when the query returns null, when no rows
                // remain past the kept ones, or when free space goes above the limit.
                while(ds != null)
                {
                    int querycount = 0;
                    // Re-runs the query up to 5 more times if it returned a dataset with no
                    // tables, disposing each empty result first.
                    while(ds.Tables.Count == 0 && querycount<5)
                    {
                        querycount ++;
                        ds.Dispose();
                        ds	= videoFileManager.MSSQL_QuerryExecuteSellectWithConnect(querry, queryParams);
                    }
                    // No matching records remain beyond the kept ones, so the loop ends even if
                    // free space is still under the limit.
                    if(ds.Tables != null && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count <= keptCount)
                        break;
                    i = 0;
                    foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        // Rows before index keptCount were left in place on earlier passes and are
                        // skipped.
                        if(i++ >= keptCount)
                        {
                            // A row with no FILESIZE whose TIMETAG is less than an hour old is
                            // left alone and counted. For example, with TIMETAG 10:30 and now
                            // 11:00, 11:30 is later than now, so the row is kept.
                            if (dr["FILESIZE"] == System.DBNull.Value)
                                if(DateTime.Compare(((DateTime)dr["TIMETAG"]).AddHours(1), DateTime.Now) > 0)
                                {
                                    keptCount++;
                                    continue;
                                }

                            string filename = (string)dr["FILENAME"];
                            System.IO.FileInfo videoFile = new System.IO.FileInfo((string)dr["DESTINATION"] + @"\" + filename);
                            // If the file is already gone, only the database row is deleted.
                            if(videoFile.Exists)
                            {
                                try
                                {
                                    // Delete file here
                                    videoFile.Delete();

                                    // Works up at most three folder levels. The file's folder is
                                    // removed if it has no files, its parent if it has no
                                    // subfolders, and the grandparent (with any files in it) if it
                                    // has no subfolders.
                                    System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(videoFile.Directory.FullName);
                                    if(dirinfo.GetFiles().Length == 0)
                                    {
                                        dirinfo.Delete();
                                        System.IO.DirectoryInfo dirinfo2 = new System.IO.DirectoryInfo(dirinfo.Parent.FullName);
                                        if(dirinfo2.GetDirectories().Length == 0)
                                        {
                                            dirinfo2.Delete();
                                            System.IO.DirectoryInfo dirinfo3 = new System.IO.DirectoryInfo(dirinfo2.Parent.FullName);
                                            if(dirinfo3.GetDirectories().Length == 0)
                                            {
                                                dirinfo3.Delete(true);
                                            }
                                        }
                                    }
                                }
                                catch(ThreadAbortException)
                                {
                                    throw;
                                }
                                catch(Exception e)
                                {
                                    // On failure the row stays and is counted, so the next query
                                    // moves past it instead of trying it again forever.
                                    ExceptionManager.Publish(new VideoFileDeleteException(filename, e));
                                    keptCount++;
                                    continue;
                                }
                            }

                            // Delete file record
                            try
                            {
                                // Deletes the row by DESTINATION and FILENAME, with single quotes
                                // doubled for the SQL literals.
                                videoFileManager.MSSQL_QuerryExecuteVoidWithConnect("delete from VideoArchive where DESTINATION='" + ((string)dr["DESTINATION"]).Replace("'", "''")  + "' and FILENAME='" + filename.Replace("'", "''") + "'", null);
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch(Exception e)
                            {
                                // A row that could not be deleted is counted as kept, even though
                                // its file may already be gone.
                                keptCount++;
                                ExceptionManager.Publish(new MSSQLVideoFileDeleteRegistrationException(this.videoFileManager.Database, filename, e));
                            }
                        }
                    }
                    // check free space of disk
                    try
                    {
                        long freeMBytes = 0;
                        long usedMBytes = 0, totalMBytes = 0;
                        // Free space is checked only after a whole batch, so a pass can delete
                        // more than needed to reach the limit.
                        freeMBytes = VideoSource.ToolsClass.GetDirFreeSpace(rootDir);
                        if(freeMBytes > limMB)
                        {
                            return;
                        }		
                    }
                    catch(ThreadAbortException)
                    {
                        throw;
                    }
                    catch(Exception e)
                    {
                        // Wrapped and thrown to the outer handler, which publishes it and ends the
                        // worker.
                        throw new GetDiskFreeSpaceException(rootDir, e);
                    }
                    ds.Dispose();
                    queryParams	= new object[]{keptCount};
                    // The ? in the query is replaced by the current keptCount, so this pass
                    // fetches keptCount + 100 rows.
                    ds	= videoFileManager.MSSQL_QuerryExecuteSellectWithConnect(querry.Replace("?", keptCount.ToString()), queryParams);
                }
            }
            catch(ThreadAbortException)
            {
            }
            catch(Exception e)
            {
                // Any other failure ends cleaning for this run once it is published. An abort is
                // swallowed silently above.
                ExceptionManager.Publish(new OldArchiveFileDropException(rootDir, e));
            }
            finally
            {
                // Clearing the field lets StartCleaning start a new worker later.
                this.cleanerThread = null;
                VideoSource.AppEvents.OnAppEvent(new FolderCleanupStopLogEvent(rootDir));
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Aborts the worker if one is set and ignores any exception from Abort. The worker's own
        /// finally block still raises the stop event.
        /// </summary>
        public void Dispose()
        {
            if(this.cleanerThread != null)
            {
                try
                {
                    this.cleanerThread.Abort();
                }
                catch
                {
                }
                finally
                {
                    this.cleanerThread = null;
                }
            }
        }

        #endregion
    }

}
