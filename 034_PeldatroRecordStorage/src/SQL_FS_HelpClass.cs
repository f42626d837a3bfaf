/*
 * Keeps a VideoArchive table of recorded video files in step with the files on disk, and reads the
 * archive back either from that table through a DBManager or straight from the recording folders.
 * The write methods insert, refresh, move and delete rows while holding a reader lock on one
 * shared ReaderWriterLock, and turn failures into dedicated exceptions that carry the database
 * name. The readers come in SQL and file-system pairs that return DataTables of channels, months,
 * days or files. On disk, IsRecLogSDSource decides per root whether to parse a RecLog.txt in each
 * date folder or to walk date, device and -CAM camera folders. The multi-root readers take folder,
 * login and password arrays matched by index, and the channel, month, day and file readers order
 * rows by a hidden SORT column that they drop before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using VideoSource;
using System.Text.RegularExpressions;
using System.Threading;
using DBManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// All members are static, so the lock, the event and the cached extension list are shared
    /// across the whole process rather than held per instance.
    /// </summary>
    public class SQL_FS_HelpClass
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SQL_FS_HelpClass));

        /// <summary>
        /// Shared by every locked VideoArchive call below. Reader locks don't exclude one another;
        /// they wait only while another thread holds the writer lock on this same instance. The -1
        /// timeout passed everywhere is Timeout.Infinite, so a caller waits for as long as that
        /// lasts.
        /// </summary>
        private static ReaderWriterLock rwl = new ReaderWriterLock();

        /// <summary>
        /// Matched as a bare suffix: a RecLog line counts only when its last three characters are
        /// these. The directory scans accept the same text as a file extension written without the
        /// dot, next to avi and mp6.
        /// </summary>
        private const string extInRecLog = "264";

        /// <summary>
        /// Raised by GetFilesListFromFS when it walks a root directly. It gets the full path of
        /// each top-level subfolder before that folder's name is tested as a date, so handlers see
        /// every folder visited. The null check before raising means subscribing is optional.
        /// </summary>
        public static event Action<string> onCurrentFolderSelect;

        /// <summary>
        /// Rewrites the DESTINATION of stored rows after a folder move. It first reads the whole
        /// table through GetFilesListFromSQL, then issues one update per matching row while holding
        /// the reader lock; a null list changes nothing.
        /// </summary>
        public static void UpdateFolderFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string newDirName, string oldDirName)
        {
            try
            {
                // GetFilesListFromSQL takes and releases the same reader lock itself, so the
                // listing is complete before this method acquires the lock for the updates.
                DataTable recEntLog = GetFilesListFromSQL(videoFilesRegistrationDbManager);
                if (recEntLog != null)
                {
                    string destination = "";
                    rwl.AcquireReaderLock(-1);
                    try
                    {
                        for (int i = 0; i < recEntLog.Rows.Count; i++)
                        {
                            // Index 1 of the select * row is read as the stored destination
                            // folder, so this depends on the table's column order.
                            destination = recEntLog.Rows[i].ItemArray[1].ToString();
                            // This is a containment test, not a prefix test: the old name may sit
                            // anywhere in the stored path.
                            if (destination.IndexOf(oldDirName) != -1)
                            {
                                // Replace drops every occurrence of oldDirName, and newDirName is
                                // then put in front. For example, D:\Arch\cam1 with old D:\Arch
                                // and new E:\Store gives E:\Store\cam1.
                                String newDestination = newDirName + destination.Replace(oldDirName, "");
                                // The WHERE clause matches the old text exactly, so one statement
                                // moves every row that shares this destination. When later rows in
                                // the in-memory list carry the same old value, their repeat update
                                // matches nothing, because the stored value has already changed.
                                videoFilesRegistrationDbManager.MSSQL_QuerryExecuteVoidWithConnect("update VideoArchive set DESTINATION=? where DESTINATION=?",
                                                    new object[] {
                        											newDestination, destination}, -1);
                            }
                        }
                    }
                    finally
                    {
                        rwl.ReleaseReaderLock();
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any other failure, including one from the listing, is wrapped with the database
                // name and the new folder. A ThreadAbortException skips this wrapper: the empty
                // catch above receives it, and the runtime raises it again when that catch ends.
                throw new MSSQLUpdateFolderException(videoFilesRegistrationDbManager.Database, newDirName, ex);
            }
        }

        /// <summary>
        /// Refreshes a row's CLOSE_TIMETAG and FILESIZE from the file on disk. The row is found by
        /// splitting the full path into directory and file name; for example, D:\Arch\cam\a.avi
        /// gives DESTINATION D:\Arch\cam and FILENAME a.avi. AddFileToSQL and UpdateLostFilesSQL
        /// both call it.
        /// </summary>
        public static void UpdateSizeAndTimeFileFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string fileName)
        {
            try
            {
                System.IO.FileInfo tmp = new System.IO.FileInfo(fileName);
                // LastWriteTime and Length are read while the argument array is built, inside the
                // lock. If the file is gone, Length throws FileNotFoundException and the call ends
                // in MSSQLFileRegistrationException.
                rwl.AcquireReaderLock(-1);
                try
                {
                    // FILESIZE goes in as text, as it does in AddFileToSQL. CLOSE_TIMETAG takes
                    // the last write time; the month, day and channel queries list a row only once
                    // that column is not null.
                    videoFilesRegistrationDbManager.MSSQL_QuerryExecuteVoidWithConnect("update VideoArchive set CLOSE_TIMETAG=?, FILESIZE=? where DESTINATION=? and FILENAME=?",
                               new object[] { tmp.LastWriteTime, tmp.Length.ToString(), Path.GetDirectoryName(fileName), Path.GetFileName(fileName) }, -1);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new MSSQLFileRegistrationException(videoFilesRegistrationDbManager.Database, fileName, ex);
            }
        }

        /// <summary>
        /// Removes the rows for one file, matched by the directory and file name split from the
        /// full path by the same rule as UpdateSizeAndTimeFileFromSQL. The path must therefore be
        /// given in the same form as when it was registered.
        /// </summary>
        public static void DeleteFileFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string fileName)
        {
            try
            {
                rwl.AcquireReaderLock(-1);
                try
                {
                    videoFilesRegistrationDbManager.MSSQL_QuerryExecuteVoidWithConnect("delete from VideoArchive where DESTINATION=? and FILENAME=?",
                                    new object[] { System.IO.Path.GetDirectoryName(fileName), System.IO.Path.GetFileName(fileName) }, -1);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new MSSQLFileDeleteException(videoFilesRegistrationDbManager.Database, fileName, ex);
            }

        }

        /// <summary>
        /// Deletes rows whose destination contains dirName anywhere, not only as a prefix. It reads
        /// the whole table first, then issues one delete per matching row under the reader lock.
        /// Each delete removes all rows that share that exact destination, so repeats for the same
        /// folder remove nothing more.
        /// </summary>
        public static void DeleteFolderFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string dirName)
        {
            try
            {
                DataTable recEntLog = GetFilesListFromSQL(videoFilesRegistrationDbManager);
                string destination = "";
                rwl.AcquireReaderLock(-1);
                try
                {
                    for (int i = 0; i < recEntLog.Rows.Count; i++)
                    {
                        // Column index 1 of the select * row is taken as DESTINATION, as in
                        // UpdateFolderFromSQL.
                        destination = recEntLog.Rows[i].ItemArray[1].ToString();
                        if (destination.IndexOf(dirName) != -1)
                        {
                            videoFilesRegistrationDbManager.MSSQL_QuerryExecuteVoidWithConnect("delete from VideoArchive where DESTINATION=?",
                            					new object[] { destination }, -1);
                        }
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new MSSQLFolderDeleteException(videoFilesRegistrationDbManager.Database, dirName, ex);
            }
        }

        /// <summary>
        /// Empties the VideoArchive table in one statement with no parameters. Failures are
        /// reported through the MSSQLFileDeleteException overload that has no file name.
        /// </summary>
        public static void DeleteAllFilesFromSQL(DBManager.DBManager videoFilesRegistrationDbManager)
        {
            try
            {
                rwl.AcquireReaderLock(-1);
                try
                {
                    videoFilesRegistrationDbManager.MSSQL_QuerryExecuteVoidWithConnect("delete from VideoArchive", null, -1);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new MSSQLFileDeleteException(videoFilesRegistrationDbManager.Database, ex);
            }

        }

        // DateTime TIMETAG, string DESTINATION, string FILENAME, Int64 FILESIZE, string DEVICEIP,
        // int CHANNEL, string DEVICETYPE, int MOTIONDETECTION, {DateTime CLOSE_TIMETAG}, string PORT, string HTTP, 
        public static void AddFileToSQL(DBManager.DBManager videoFilesRegistrationDbManager, string fileName, RecordType recordInitiator, string deviceIPAdress, int channelNumber)
        {
            // Registers a recording. When a row for the same directory and file name already
            // exists, it refreshes that row's size and close time instead, so calling it twice for
            // one file leaves a single row. The existence check and the insert run under one
            // reader lock.
            try
            {
                // The file is looked up at its full path, but the row keys use the path as it was
                // passed. A file not yet on disk is still registered, with size "0" and the
                // current time as its start.
                FileInfo tmp = new FileInfo(Path.GetFullPath(fileName));
                string fileSize = "0";
                DateTime creationTime = DateTime.Now;
                if (tmp.Exists)
                {
                    fileSize = tmp.Length.ToString();
                    creationTime = tmp.CreationTime;
                }
                DataTable recFilesArgs = null;
                rwl.AcquireReaderLock(-1);
                try
                {
                    // Tables[0] is read at once. Any exception from the select or from reading its
                    // result is wrapped in MSSQLFileRegistrationException below.
                    recFilesArgs = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellectWithConnect("select * from VideoArchive where DESTINATION=? and FILENAME=?",
                                                    new object[] { Path.GetDirectoryName(fileName), Path.GetFileName(fileName) }, -1).Tables[0];
                    // Zero rows means the file is new. Otherwise the update helper takes the
                    // reader lock again on this thread; ReaderWriterLock allows that nesting, and
                    // each acquire is released by its own finally.
                    if (recFilesArgs.Rows.Count == 0)
                    {
                        // DEVICETYPE is written empty, and MOTIONDETECTION holds the numeric value
                        // of recordInitiator as text. CLOSE_TIMETAG is left out of the column
                        // list; UpdateSizeAndTimeFileFromSQL is what writes it.
                        videoFilesRegistrationDbManager.MSSQL_QuerryExecuteVoidWithConnect("insert into VideoArchive (TIMETAG, DESTINATION, FILENAME, FILESIZE, DEVICEIP, CHANNEL, DEVICETYPE, MOTIONDETECTION) values(?,?,?,?,?,?,?,?)",
                            new object[] { creationTime, Path.GetDirectoryName(fileName), Path.GetFileName(fileName), fileSize, deviceIPAdress, channelNumber, "", ((int)recordInitiator).ToString() }, -1);
                    }
                    else UpdateSizeAndTimeFileFromSQL(videoFilesRegistrationDbManager, fileName);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new MSSQLFileRegistrationException(videoFilesRegistrationDbManager.Database, fileName, ex);
            }
        }

        /// <summary>
        /// Lists the subfolders of a local or UNC folder. The loop ends only by returning the
        /// listing or by throwing, so each refused access on a share costs one more prompt before
        /// the listing is tried again.
        /// </summary>
        public static DirectoryInfo[] GetSubdirs(string folder, string login = "", string password = "", string domain = null)
        {
            DirectoryInfo rootDir = new DirectoryInfo(folder);
            string domName, usrName;
            while (true)
            {
                // When a login is given, the share is connected before every attempt, including
                // retries after a prompt. Connection errors are swallowed, so the listing itself
                // decides the outcome.
                if (!string.IsNullOrEmpty(login))
                {
                    try
                    {
                        Win32NetApi.ConnectSharedFolder(folder, login, password, "");
                    }
                    catch { }
                }
                try
                {
                    // Exceptions other than the two handled below leave the method unchanged.
                    return rootDir.GetDirectories();
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing folder is rethrown as is, without prompting.
                    throw;
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Only UNC paths, which start with two backslashes, get a prompt. A denied
                    // local folder is reported at once as FolderUnauthorizedAccessException.
                    if (folder.StartsWith(@"\\"))
                    {
                        domName = "";
                        usrName = "";
                        // Cancelling the prompt makes PromptForCredentials return false and ends
                        // the loop with FolderUnauthorizedAccessException. Confirming it loops
                        // back and tries the listing again.
                        if (!Win32NetApi.PromptForCredentials(folder, ref domName, ref usrName, IntPtr.Zero))
                            throw new FolderUnauthorizedAccessException(folder, ex);
                    }
                    else throw new FolderUnauthorizedAccessException(folder, ex);
                }
            }
        }

        /// <summary>
        /// Lists the files matching searchPattern in one folder. It returns null instead of
        /// throwing when the folder is missing or the user gives up on credentials. Unlike
        /// GetSubdirs, it connects up front only when both login and password are non-empty, and
        /// only once.
        /// </summary>
        public static FileInfo[] GetFiles(string folder, string login, string password, string searchPattern)
        {
            if (login != "" && password != "")
            {
                try
                {
                    Win32NetApi.ConnectSharedFolder(folder, login, password, "");
                }
                catch { }
            }
            DirectoryInfo sharedFolder = new DirectoryInfo(folder);
            while (true)
            {
                try
                {
                    // Any exception other than DirectoryNotFoundException is treated as an access
                    // problem and leads to prompting.
                    return sharedFolder.GetFiles(searchPattern);
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing folder gives null, not an empty array.
                    return null;
                }
                catch
                {
                    string lgn = "", pwd = "";
                    bool connected = false;
                    // Prompts again after each failed connect. The first successful connect breaks
                    // out and the outer loop retries the listing; cancelling leaves connected
                    // false.
                    while (Win32NetApi.PromptForCredentials(folder, ref lgn, ref pwd, IntPtr.Zero))
                    {
                        try
                        {
                            Win32NetApi.ConnectSharedFolder(folder, lgn, pwd, "");
                            connected = true;
                            break;
                        }
                        catch { }
                    }
                    // If the prompt was cancelled before any connect succeeded, the result is
                    // null, as for a missing folder.
                    if (!connected)
                        return null;
                }
            }
        }

        /// <summary>
        /// Runs the same query without a folder filter: an empty folder adds neither the SUBSTRING
        /// test nor its parameter.
        /// </summary>
        public static DataTable GetArchiveChannelsFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, TimeSpanBound dateBounds = null)
        {
            return GetArchiveChannelsFromSQL(videoFilesRegistrationDbManager, "", dateBounds);
        }

        /// <summary>
        /// Lists the distinct device, channel and port triples that have both start and close
        /// times. The list can be limited to destinations beginning with folder and to recordings
        /// overlapping dateBounds. It is ordered by deviceip, which GetDevicesAndChannels relies on
        /// to count channels per device.
        /// </summary>
        public static DataTable GetArchiveChannelsFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string folder, TimeSpanBound dateBounds = null)
        {
            // Parameters are added in the order their placeholders appear in the SQL below: the
            // folder first, then the six date values.
            List<object> parameters = new List<object>();
            if (!string.IsNullOrEmpty(folder))
                parameters.Add(folder);
            if (dateBounds != null)
            {
                // The two BETWEEN tests on timetag and close_timetag use bounds widened by one
                // millisecond on each side.
                parameters.Add(dateBounds.lowBound.AddMilliseconds(-1));
                parameters.Add(dateBounds.highBound.AddMilliseconds(+1));
                parameters.Add(dateBounds.lowBound.AddMilliseconds(-1));
                parameters.Add(dateBounds.highBound.AddMilliseconds(+1));
                // The last, unwidened pair catches recordings that cover the whole window. A
                // recording from 09:00 to 18:00 matches a 10:00 to 11:00 window only through "?
                // BETWEEN timetag and close_timetag".
                parameters.Add(dateBounds.lowBound);
                parameters.Add(dateBounds.highBound);
            }
            // The folder test is a prefix match on the first folder.Length characters; for
            // example, D:\Arch gives "SUBSTRING(DESTINATION,1,7)=?".
            DataSet result = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellect("select distinct deviceip, channel, port from VideoArchive" +
                    " where timetag is not null and close_timetag is not null" +
                    (string.IsNullOrEmpty(folder) ? "" : string.Format(" and SUBSTRING(DESTINATION,1,{0})=?", folder.Length)) +
                    (dateBounds == null ? "" : " and (timetag BETWEEN ? AND ? or close_timetag BETWEEN ? and ? or ? BETWEEN timetag and close_timetag or ? BETWEEN timetag and close_timetag)") +
                    " order by deviceip", 
                    parameters.Count > 0 ? parameters.ToArray() : null, -1);
            // Returns null when the manager gives back no DataSet or a DataSet with no tables.
            if (result != null && result.Tables.Count > 0)
                return result.Tables[0];
            else return null;
        }

        /// <summary>
        /// All five columns are added by name only, so they hold strings. Callers fill them by
        /// position in the order DEVICEIP, CHANNEL, SORT, PORT, HTTP, and may leave the trailing
        /// ones empty.
        /// </summary>
        public static DataTable CreateDataTables()
        {
            return new DataTable() { Columns = { "DEVICEIP", "CHANNEL", "SORT", "PORT", "HTTP" } };
        }

        /// <summary>
        /// Builds the device and channel list from recording folders. A RecLog SD root reports its
        /// own path as DEVICEIP, with channels read from each day's RecLog.txt. Other roots are
        /// scanned per dated folder through GetChannelsList. A failing root is published and
        /// skipped, so the others still contribute.
        /// </summary>
        public static DataTable GetArchiveChannelsFromFS(string[] folders, string[] logins, string[] passwords, TimeSpanBound dateBounds = null)
        {
            DataTable devicesAndChannleNumber = CreateDataTables();
            DataTable retVal = null;
            string headFile;
            StreamReader reader;
            bool allIsReady;
            DateTime tmpDate;
            int channel;
            // folders, logins and passwords are read at the same index, so both credential arrays
            // need at least as many entries as folders.
            for (int i = 0; i < folders.Length; i++)
            {
                string folder = folders[i];
                string login = logins[i];
                string password = passwords[i];
                try
                {
                    // dateBounds applies only to the folder-scan branch; the SD branch reads every
                    // dated day folder.
                    if (IsRecLogSDSource(folder, login, password))
                    {
                        foreach (var dayFolder in GetSubdirs(folder, login, password))
                        {
                            if (DateTime.TryParse(dayFolder.Name, out tmpDate))
                            {
                                // A dated folder without RecLog.txt makes this constructor throw,
                                // which ends the root through the catch below.
                                reader = new StreamReader(dayFolder.FullName + "\\RecLog.txt");
                                // There is one flag per channel 1 to 4; channel number n sets slot
                                // n-1.
                                bool[] channelsController = new bool[4];
                                while ((headFile = reader.ReadLine()) != null)
                                {
                                    try
                                    {
                                        // Lines not ending in 264 are ignored. A line shorter than
                                        // three characters makes Substring throw
                                        // ArgumentOutOfRangeException, which becomes
                                        // FormatRecLogIsBrokenException and abandons this root.
                                        if (headFile.Substring(headFile.Length - extInRecLog.Length) == extInRecLog)
                                        {
                                            // The channel is the single character just before the
                                            // last '/'; for example, a line ending x2/clip.264
                                            // gives 2. A non-digit there marks the log as broken.
                                            // A line with no '/' makes the start index -2 and
                                            // throws ArgumentOutOfRangeException.
                                            if (int.TryParse(headFile.Substring(headFile.LastIndexOf('/') - 1, 1), out channel))
                                            {
                                                // A digit of 0 or above 4 falls outside the array
                                                // and raises IndexOutOfRangeException. The
                                                // ArgumentOutOfRangeException handler doesn't catch
                                                // that, so it reaches the outer catch and ends this
                                                // root.
                                                channelsController[--channel] = true;
                                                allIsReady = true;
                                                for (int j = 0; j < channelsController.Length; j++)
                                                    allIsReady = allIsReady && channelsController[j];
                                                // Once all four channels have been seen, the rest of
                                                // the log is skipped.
                                                if (allIsReady) break;
                                            }
                                            else throw new FormatRecLogIsBrokenException(folder + "\\RecLog.txt");
                                        }
                                    }
                                    catch (ArgumentOutOfRangeException ex) { throw new FormatRecLogIsBrokenException(folder + "\\RecLog.txt", ex); }
                                }
                                for (int j = 0; j < channelsController.Length; j++)
                                {
                                    // Channels are stored 0-based, and SORT is the root and slot
                                    // joined by an underscore; for example, D:\SD with slot 2,
                                    // which is channel 3 in the log, gives D:\SD_2. Only the first
                                    // three columns are filled, so PORT stays empty.
                                    if (channelsController[j]) devicesAndChannleNumber.Rows.Add(new object[] {folder, j, string.Format("{0}_{1}", folder, j)});
                                }
                            }
                        }
                    }
                    else
                    {
                        var tmpSubDirs = GetSubdirs(folder, login, password);
                        if (tmpSubDirs == null)
                        {
                            throw new FilesSchemaIsBrokenException(folder, "");
                        }
                        foreach (var monthFolder in tmpSubDirs)
                        {
                            // Only subfolders whose names parse as dates are scanned. A folder
                            // whose parsed date lies outside dateBounds is skipped; both bounds
                            // are inclusive.
                            if (DateTime.TryParse(monthFolder.Name, out tmpDate))
                            {
                                if (dateBounds != null && (tmpDate < dateBounds.lowBound || tmpDate > dateBounds.highBound))
                                    continue;
                                // GetChannelsList adds to and returns the same table, so rows from
                                // every dated folder and root build up in one place, and
                                // duplicates are filtered there.
                                devicesAndChannleNumber = GetChannelsList(monthFolder, devicesAndChannleNumber);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is published and the loop moves on to the next root. Rows the
                    // failing root added before the error stay in the result.
                    ExceptionManager.Publish(ex);
                }
            }

            
            // Rows are copied into a clone of the schema in SORT order, and then SORT is dropped.
            // SORT is a string column, so the order is alphabetical; for example, x10 sorts before
            // x9.
            if (devicesAndChannleNumber.Rows.Count > 0)
            {
                retVal = devicesAndChannleNumber.Clone();
                // An empty filter selects every row. LoadDataRow with acceptChanges true adds each
                // one as a new unchanged row, because the clone has no primary key to match on.
                foreach(DataRow row in devicesAndChannleNumber.Select("", "SORT ASC"))
                {
                    retVal.LoadDataRow(row.ItemArray, true);
                }
                retVal.Columns.Remove("SORT");
            }
            else 
            {
                // With no rows, the empty table is returned as is, minus SORT, so callers get the
                // same four columns either way.
                devicesAndChannleNumber.Columns.Remove("SORT");
                return devicesAndChannleNumber;
            }
            return retVal;
        }

        /// <summary>
        /// Scans one dated folder for device folders whose names contain "(" and for their -CAM
        /// camera subfolders. Each new combination of IP, channel and port is added to tmpChannels,
        /// and that same table is returned. SORT is ToolsClass.IPtoString of the IP followed by the
        /// 0-based channel.
        /// </summary>
        public static DataTable GetChannelsList(DirectoryInfo folder, DataTable tmpChannels)
        {
            int channel;
            ushort port = 0;
            string deviceIP;
            foreach (DirectoryInfo deviceFolder in folder.GetDirectories())
            {
                if (deviceFolder.Name.IndexOf("(") != -1)
                {
                    // DirectoryInfo.Name holds no backslash, so LastIndexOf gives -1 and the IP is
                    // everything before the first "("; for example, cam1(8000)_A gives cam1.
                    deviceIP = deviceFolder.Name.Substring(deviceFolder.Name.LastIndexOf("\\") + 1, deviceFolder.Name.IndexOf("(") - deviceFolder.Name.LastIndexOf("\\") - 1);
                    // The port comes from the "(digits)_" part of the name, and is 0 when that
                    // part is missing.
                    port = GetPortFromDeviceFolder(deviceFolder);
                    foreach (DirectoryInfo cameraFolder in deviceFolder.GetDirectories())
                    {
                        // The channel is the text after "-CAM"; for example, X-CAM3 gives 3.
                        // Without "-CAM", IndexOf gives -1 and the text from the fourth character
                        // on is parsed instead. A name shorter than three characters makes
                        // Substring throw.
                        if (int.TryParse(cameraFolder.Name.Substring(cameraFolder.Name.IndexOf("-CAM") + 4, cameraFolder.Name.Length - cameraFolder.Name.IndexOf("-CAM") - 4), out channel))
                        {
                            // Folder numbers start at 1 and the table stores them from 0, so
                            // X-CAM3 becomes channel 2.
                            channel--;
                            bool exist = false;
                            // This is a linear scan over all rows added so far. Convert.ToInt32
                            // turns the stored string values back into numbers for the comparison.
                            foreach (DataRow row in tmpChannels.Rows)
                            {
                                if ((string)row["DEVICEIP"] == deviceIP && Convert.ToInt32(row["CHANNEL"]) == channel && Convert.ToInt32(row["PORT"]) == port)
                                {
                                    exist = true;
                                    break;
                                }
                            }
                            // Rows go in as IP, channel, SORT and port, matching the first four
                            // columns of CreateDataTables.
                            if (!exist)
                                tmpChannels.Rows.Add(new object[] { deviceIP, channel, ToolsClass.IPtoString(deviceIP) + channel.ToString(), port });
                        }
                    }
                }
            }
            return tmpChannels;
        }

        //--------------------------------------------------------------------------------------------

        public static DataTable GetArchiveMonthsFromSQL(DBManager.DBManager videoFilesRegistrationDbManager)
        {
            // The MinValue and MaxValue bounds mean unbounded, so this lists every month of every
            // device and channel in ascending order.
            return GetArchiveMonthsFromSQL(videoFilesRegistrationDbManager, "", "", -1,
                                           new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }
        /// <summary>
        /// Lists the distinct months of recordings with both start and close times, filtered by
        /// device, channel and start time. The month expression comes from the manager's
        /// GetSQLStringMonthFromDateTime. Each filter appends its clause and its parameter
        /// together, so placeholders and values stay in step.
        /// </summary>
        public static DataTable GetArchiveMonthsFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string sort, string deviceip, int channel, TimeSpanBound desired_time)
        {
            List<object> parameters = new List<object>();
            string whereStr = @"timetag is not null and close_timetag is not null";
            // An empty deviceip means any device, and a channel of -1 means any channel.
            if (deviceip.Length > 0)
            {
                whereStr += " and deviceip=?";
                parameters.Add(deviceip);
            }
            if (channel != -1)
            {
                whereStr += " and channel=?";
                parameters.Add(channel);
            }
            // Bounds at MinValue or MaxValue count as open. Both set gives an inclusive BETWEEN;
            // only lowBound set gives "timetag >= ?" with one parameter.
            if (desired_time.lowBound != System.DateTime.MinValue && desired_time.highBound != System.DateTime.MaxValue)
            {
                whereStr += " and timetag between ? and ?";
                parameters.Add(desired_time.lowBound);
                parameters.Add(desired_time.highBound);
            }
            else if (desired_time.lowBound != System.DateTime.MinValue)
            {
                whereStr += " and timetag >= ?";
                parameters.Add(desired_time.lowBound);
            }
            else if (desired_time.highBound != System.DateTime.MaxValue)
            {
                whereStr += " and timetag <= ?";
                parameters.Add(desired_time.highBound);
            }

            // Any sort text other than DESC, after trimming and upper-casing, gives ASC: " desc "
            // sorts descending, while "down" sorts ascending.
            string SQLCommand =
                "select distinct " + videoFilesRegistrationDbManager.GetSQLStringMonthFromDateTime("timetag") + " as month from VideoArchive where " +
                whereStr + " order by month " + (sort.Trim().ToUpperInvariant() == "DESC" ? "DESC" : "ASC");
            DataSet result = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellect(SQLCommand, parameters.Count > 0 ? parameters.ToArray() : null, -1);

            // Returns null when the manager gives back no DataSet or no tables.
            if (result != null && result.Tables.Count > 0)
                return result.Tables[0];
            else return null;
        }

        /// <summary>
        /// Unfiltered overload: any device, any channel, all dates, in ascending order.
        /// </summary>
        public static DataTable GetArchiveMonthsFromFS(string[] folders, string[] logins, string[] passwords)
        {
            return GetArchiveMonthsFromFS(folders, logins, passwords, "", "", -1,
                                               new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        /// <summary>
        /// Same as the unfiltered overload, but with a caller-chosen sort direction.
        /// </summary>
        public static DataTable GetArchiveMonthsFromFS(string[] folders, string[] logins, string[] passwords, string sort)
        {
            return GetArchiveMonthsFromFS(folders, logins, passwords, sort, "", -1,
                                               new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        /// <summary>
        /// Lists the months that hold recordings across several roots, in a single MONTH column.
        /// For SD sources it lists day folder dates, and only when the root path equals desired_ip.
        /// For other roots it reduces each dated folder to the first of its month. When a device or
        /// channel is asked for, it also checks that the folder really holds it.
        /// </summary>
        public static DataTable GetArchiveMonthsFromFS(string[] folders, string[] logins, string[] passwords, string sort, string desired_ip, int desired_channel, TimeSpanBound desired_time)
        {
            // MONTH and SORT are string columns. MONTH is compared by parsing it back with
            // Convert.ToDateTime, and SORT holds yyyy.MM.dd text, so alphabetical order equals
            // date order.
            DataTable retValMonths = new DataTable();
            DataTable retVal = null;
            retValMonths.Columns.Add("MONTH");
            retValMonths.Columns.Add("SORT");
            for (int i = 0; i < folders.Length; i++)
            {
                string folder = folders[i];
                string login = logins[i];
                string password = passwords[i];
                try
                {
                    DirectoryInfo[] tmpSubDirs;
                    if (IsRecLogSDSource(folder, login, password))
                    {
                        // GetArchiveChannelsFromFS reports SD roots with their own path as
                        // DEVICEIP, so that path is what callers pass as desired_ip. With an empty
                        // desired_ip, SD roots add nothing.
                        if (folder == desired_ip)
                        {
                            foreach (var tmpMonth in GetSubdirs(folder, login, password))
                            {
                                DateTime tmp;
                                // Here the high bound is exclusive, while the folder-scan branch
                                // below lets a month equal to highBound through. The day date is
                                // stored as is, not reduced to its month.
                                if (DateTime.TryParse(tmpMonth.Name, out tmp) && tmp >= desired_time.lowBound && tmp < desired_time.highBound)
                                {
                                    bool isAlreadyExist = false;
                                    foreach (DataRow row in retValMonths.Rows)
                                    {
                                        // Duplicates across roots are dropped by a linear scan of
                                        // the rows added so far.
                                        if (Convert.ToDateTime(row["MONTH"]) == tmp)
                                        {
                                            isAlreadyExist = true;
                                            break;
                                        }
                                    }
                                    if (!isAlreadyExist)
                                        retValMonths.Rows.Add(tmp, tmp.ToString("yyyy.MM.dd"));
                                }
                            }
                        }
                    }
                    else
                    {
                        tmpSubDirs = GetSubdirs(folder, login, password);
                        if (tmpSubDirs == null)
                        {
                            continue;
                        }
                        foreach (var tmpMonth in tmpSubDirs)
                        {
                            DateTime tmp;
                            if (DateTime.TryParse(tmpMonth.Name, out tmp))
                            {
                                // The time of day is dropped and the date is moved back to day 1;
                                // for example, a folder for the 14th becomes the 1st through
                                // AddDays(14 * -1 + 1), which is -13 days.
                                DateTime month = tmp.Date;
                                if(month.Day > 1) month = month.AddDays(month.Day * (-1) + 1);
                                // Months before lowBound are skipped. The first month after
                                // highBound stops the scan, so later subfolders of this root
                                // aren't looked at.
                                if (month < desired_time.lowBound) continue;
                                else if (month > desired_time.highBound) break;
                                // advancedSearch first says whether the month is already listed.
                                // Below, it is reused to mean that the wanted camera folder was
                                // found.
                                bool advancedSearch = false;
                                foreach (DataRow row in retValMonths.Rows)
                                {
                                    if (Convert.ToDateTime(row["MONTH"]) == month)
                                    {
                                        advancedSearch = true;
                                        break;
                                    }
                                }
                                if (!advancedSearch)
                                {
                                    // Without a device filter, the dated folder alone qualifies,
                                    // even if it holds no recordings.
                                    if (desired_ip.Length == 0)
                                        retValMonths.Rows.Add(month, month.ToString("yyyy.MM.dd"));
                                    else
                                    {
                                        foreach (var tmpChannel in tmpMonth.GetDirectories())
                                        {
                                            if (tmpChannel.Name.IndexOf("(") != -1)
                                            {
                                                // This uses the same IP rule as GetChannelsList: the
                                                // text before the first "(" of the device folder
                                                // name.
                                                if (tmpChannel.Name.Substring(tmpChannel.Name.LastIndexOf("\\") + 1, tmpChannel.Name.IndexOf("(") - tmpChannel.Name.LastIndexOf("\\") - 1) == desired_ip)
                                                {
                                                    // With any channel, the month is added at each
                                                    // device folder that matches the IP.
                                                    if (desired_channel == -1)
                                                    {
                                                        retValMonths.Rows.Add(month, month.ToString("yyyy.MM.dd"));
                                                    }
                                                    else
                                                    {
                                                        advancedSearch = false;
                                                        foreach (DirectoryInfo dir in tmpChannel.GetDirectories())
                                                        {
                                                            int cameraNumber;
                                                            // Camera folder numbers start at 1, so a
                                                            // desired_channel of 0 matches X-CAM1.
                                                            if (int.TryParse(dir.Name.Substring(dir.Name.IndexOf("-CAM") + 4, dir.Name.Length - dir.Name.IndexOf("-CAM") - 4), out cameraNumber))
                                                            {
                                                                if (cameraNumber - 1 == desired_channel)
                                                                {
                                                                    advancedSearch = true;
                                                                    // The month counts only when the camera folder holds
                                                                    // at least one file with an extension other than
                                                                    // .db. Either way, the search stops at the first
                                                                    // matching camera.
                                                                    if (!CheckFilesInFolder(dir)) break;
                                                                    retValMonths.Rows.Add(month, month.ToString("yyyy.MM.dd"));
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        // Finding the wanted camera folder, with or without
                                                        // files, ends the scan of device folders for this
                                                        // month.
                                                        if (advancedSearch) break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing root is published and skipped; months it added earlier stay in the
                    // result.
                    ExceptionManager.Publish(ex);
                }
            }
            if (retValMonths.Rows.Count > 0)
            {
                retVal = retValMonths.Clone();
                // sort is placed straight after "SORT " in the DataTable sort expression, so it
                // must be ASC, DESC or empty, and empty means ascending.
                foreach(DataRow row in retValMonths.Select("", "SORT " + (sort.Length > 0? sort: "ASC")))
                {
                    retVal.LoadDataRow(row.ItemArray, true);
                }
                retVal.Columns.Remove("SORT");
            }
            else
            {
                // With nothing found, the empty table is returned with just the MONTH column.
                retValMonths.Columns.Remove("SORT");
                return retValMonths;
            }
            return retVal;
        }

        /// <summary>
        /// Unfiltered overload: all devices, channels and dates, in ascending order.
        /// </summary>
        public static DataTable GetArchiveDaysFromSQL(DBManager.DBManager videoFilesRegistrationDbManager)
        {
            return GetArchiveDaysFromSQL(videoFilesRegistrationDbManager, "", "", -1,
                                    new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }
        /// <summary>
        /// Lists the distinct days with both start and close times, filtered like
        /// GetArchiveMonthsFromSQL. Parameters are collected up front in the same order as the
        /// placeholders that the conditional SQL pieces add below. For example, setting deviceip
        /// and lowBound gives "deviceip=?" and "timetag&gt;=?" with those two values.
        /// </summary>
        public static DataTable GetArchiveDaysFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string sort, string deviceip, int channel, TimeSpanBound timeBounds)
        {
            List<object> parameters = new List<object>();
            if (deviceip.Length > 0)
                parameters.Add(deviceip);
            if (channel != -1)
                parameters.Add(channel);
            if (timeBounds.lowBound != DateTime.MinValue)
                parameters.Add(timeBounds.lowBound);
            if (timeBounds.highBound != DateTime.MaxValue)
                parameters.Add(timeBounds.highBound);
            // The manager builds the day expression from the timetag column.
            string SQLTimeTag = videoFilesRegistrationDbManager.GetSQLStringDateFromDateTime("timetag");
            DataSet result = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellect("select distinct " + SQLTimeTag + " as day from VideoArchive"
                                                        + " where timetag is not null and close_timetag is not null"
                                                        + (deviceip.Length == 0 ? "" : " and deviceip=?")
                                                        + (channel == -1 ? "" : " and channel=?")
                                                        + ((timeBounds.lowBound != DateTime.MinValue && timeBounds.highBound != DateTime.MaxValue) ? " and timetag between ? and ?" :
                                                            timeBounds.lowBound != DateTime.MinValue ? " and timetag>=?" :
                                                            timeBounds.highBound != DateTime.MaxValue ? " and timetag<=?" : "")
                                                        + " order by day "
                                                        + (sort.Trim().ToUpperInvariant() == "DESC" ? "DESC" : "ASC"),
                               parameters.Count > 0 ? parameters.ToArray() : null, -1);
            // Returns null when no DataSet or no table comes back.
            if (result != null && result.Tables.Count > 0)
                return result.Tables[0];
            else return null;
        }


        /// <summary>
        /// Unfiltered overload: all devices, channels and dates, in ascending order.
        /// </summary>
        public static DataTable GetArchiveDaysFromFS(string[] folders, string[] logins, string[] passwords)
        {
          return GetArchiveDaysFromFS(folders, logins, passwords, "", "", -1, 
                                        new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        /// <summary>
        /// Same as the unfiltered overload, but with a caller-chosen sort direction.
        /// </summary>
        public static DataTable GetArchiveDaysFromFS(string[] folders, string[] logins, string[] passwords, string sort)
        {
            return GetArchiveDaysFromFS(folders, logins, passwords, sort, "", -1,
                                          new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        /// <summary>
        /// Reports whether a folder holds at least one file whose extension is neither empty nor
        /// .db. For example, a.264, Thumbs.db and README give 3 - 2 = 1, so the result is true.
        /// </summary>
        private static bool CheckFilesInFolder(DirectoryInfo folder)
        {
            FileInfo[] fileInfoCollection = null;
            fileInfoCollection = folder.GetFiles();
            int count = fileInfoCollection.Length;
            foreach (FileInfo tmp in fileInfoCollection)
            {
                // The empty-extension test is exact, while .db is matched case-insensitively.
                if (tmp.Extension == "" || tmp.Extension.ToLower() == ".db")
                    count--;
            }
            if (count > 0)
                return true;
            else return false;
        }

        /// <summary>
        /// This is the day-level twin of GetArchiveMonthsFromFS, with the same SD, device and
        /// channel rules. It keeps each dated folder's own date instead of reducing it to its
        /// month, and it returns null when nothing is found.
        /// </summary>
        public static DataTable GetArchiveDaysFromFS(string[] folders, string[] logins, string[] passwords, string sort, string desired_ip, int desired_channel, TimeSpanBound timeBounds)
        {
            DataTable retValDays = new DataTable();
            DataTable retVal = null;
            retValDays.Columns.Add("DAY");
            retValDays.Columns.Add("SORT");
            for (int i = 0; i < folders.Length; i++)
            {
                string folder = folders[i];
                string login = logins[i];
                string password = passwords[i];
                try
                {
                    if (IsRecLogSDSource(folder, login, password))
                    {
                        if (folder == desired_ip)
                        {
                            foreach (var tmpMonth in GetSubdirs(folder, login, password))
                            {
                                DateTime tmp;
                                // As for months, highBound is exclusive here but inclusive in the
                                // folder-scan branch.
                                if (DateTime.TryParse(tmpMonth.Name, out tmp) && tmp >= timeBounds.lowBound && tmp < timeBounds.highBound)
                                {
                                    bool isAlreadyExist = false;
                                    foreach (DataRow row in retValDays.Rows)
                                    {
                                        if (Convert.ToDateTime(row["DAY"]) == tmp)
                                        {
                                            isAlreadyExist = true;
                                            break;
                                        }
                                    }
                                    if (!isAlreadyExist)
                                        retValDays.Rows.Add(tmp, tmp.ToString("yyyy.MM.dd"));
                                }
                            }
                        }
                    }
                    else
                    {
                        DirectoryInfo[] tmpSubdirs = GetSubdirs(folder, login, password);
                        if (tmpSubdirs == null)
                        {
                            continue;
                        }
                        foreach (var tmpTime in tmpSubdirs)
                        {
                            DateTime tmp;
                            if (DateTime.TryParse(tmpTime.Name, out tmp))
                            {
                                DateTime time = tmp.Date;
                                // An out-of-range folder is skipped with continue, so the order of
                                // subfolders doesn't limit which days are examined.
                                if (time < timeBounds.lowBound || time > timeBounds.highBound) continue;
                                bool advancedSearch = false;
                                foreach (DataRow row in retValDays.Rows)
                                {
                                    if (Convert.ToDateTime(row["DAY"]) == time)
                                    {
                                        advancedSearch = true;
                                        break;
                                    }
                                }
                                if (!advancedSearch)
                                {
                                    if (desired_ip.Length == 0)
                                        retValDays.Rows.Add(time, time.ToString("yyyy.MM.dd"));
                                    else
                                    {
                                        foreach (var tmpChannel in tmpTime.GetDirectories())
                                        {
                                            // The "(" test runs first, so Substring never gets a
                                            // negative length for names without one.
                                            if (tmpChannel.Name.IndexOf("(") != -1 && tmpChannel.Name.Substring(tmpChannel.Name.LastIndexOf("\\") + 1,
                                                tmpChannel.Name.IndexOf("(") - tmpChannel.Name.LastIndexOf("\\") - 1) == desired_ip)
                                            {
                                                if (desired_channel == -1)
                                                {
                                                    retValDays.Rows.Add(time, time.ToString("yyyy.MM.dd"));
                                                }
                                                else
                                                {
                                                    advancedSearch = false;
                                                    foreach (DirectoryInfo dir in tmpChannel.GetDirectories())
                                                    {
                                                        int cameraNumber;
                                                        if (int.TryParse(dir.Name.Substring(dir.Name.IndexOf("-CAM") + 4, dir.Name.Length - dir.Name.IndexOf("-CAM") - 4), out cameraNumber))
                                                        {
                                                            if (cameraNumber - 1 == desired_channel)
                                                            {
                                                                advancedSearch = true;
                                                                // This follows the same rule as for months: the
                                                                // first matching camera ends the search, and the day
                                                                // counts only if that folder holds a file whose
                                                                // extension is neither empty nor .db.
                                                                if (!CheckFilesInFolder(dir)) break;
                                                                retValDays.Rows.Add(time, time.ToString("yyyy.MM.dd"));
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (advancedSearch) break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
            }
            if (retValDays.Rows.Count > 0)
            {
                retVal = retValDays.Clone();
                foreach (DataRow row in retValDays.Select("", "SORT " + (sort.Length > 0 ? sort : "ASC")))
                {
                    retVal.LoadDataRow(row.ItemArray, true);
                }
                retVal.Columns.Remove("SORT");
            }
            // Returns null, not an empty table, when no day was found.
            return retVal;
        }

        //--------------------------------------------------------------------------------------------

        public static DataTable GetArchiveFilesFromFS(string[] folders, string[] logins, string[] passwords)
        {
            // Lists every file of every device, channel and date, with desired_port 0.
            return GetArchiveFilesFromFS(folders, logins, passwords, "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue), 0);
        }

        public static DataTable GetArchiveFilesFromFS(string[] folders, string[] logins, string[] passwords, string desired_ip)
        {
            // Filters by device only. Because desired_port stays 0, the folder-scan branch then
            // keeps only device folders whose name carries no "(port)_" part.
            return GetArchiveFilesFromFS(folders, logins, passwords, desired_ip, -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue), 0);
        }

        public static DataTable GetArchiveFilesFromFS(string[] folders, string[] logins, string[] passwords, string desired_ip, int desired_channel)
        {
            // Filters by device and channel, with the same port rule as the device-only overload.
            return GetArchiveFilesFromFS(folders, logins, passwords, desired_ip, desired_channel, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue), 0);
        }

        /// <summary>
        /// Lists recording files across roots as rows of CreateVideoArchiveTable, filtered by
        /// device, port, channel and time. SD roots take times, motion flags and channels from each
        /// day's RecLog.txt. Other roots derive them from folder names, file names and file times.
        /// Rows are ordered by SORT, which only the folder-scan branch fills.
        /// </summary>
        public static DataTable GetArchiveFilesFromFS(string[] folders, string[] logins, string[] passwords, string desired_ip, int desired_channel, TimeSpanBound timeBounds, UInt16 desired_port = 0)
        {
            // The loop variables are declared once and reused across roots; each row copies their
            // current values.
            DataTable retValArchive = CreateVideoArchiveTable();
            DataTable retVal = null;
            DateTime dayDate, dirDate, startTime, endTime, nameTime;
            string deviceIP = "", baseName = "";
            int channel = 0, motionDetection = 0;
            UInt16 port = 0;

            string logLine;
            FileInfo tmpFile;
            for (int i = 0; i < folders.Length; i++)
            {
                string folder = folders[i];
                string login = logins[i];
                string password = passwords[i];
                try
                {
                    if (IsRecLogSDSource(folder, login, password))
                    {
                        // An SD root is read when its path equals desired_ip or when no device is
                        // asked for; desired_channel and desired_port don't filter SD rows.
                        if (folder == desired_ip || desired_ip == "")
                        {
                            foreach (var tmpDir in GetSubdirs(folder, login, password))
                            {
                                // Day folders are kept by TimeSpanBound.Contains on the date
                                // parsed from the folder name.
                                if (DateTime.TryParse(tmpDir.Name, out dayDate) && timeBounds.Contains(dayDate))
                                {
                                    string cameraFolder = tmpDir.FullName;
                                    string fullNameSD = cameraFolder + "\\RecLog.txt";
                                    // One reader is opened per day folder, on that folder's
                                    // RecLog.txt.
                                    StreamReader SDInfoReader = new StreamReader(fullNameSD);
                                    while ((logLine = SDInfoReader.ReadLine()) != null)
                                    {
                                        // For each line, an ArgumentOutOfRangeException is
                                        // rethrown from inside a catch as
                                        // FormatRecLogIsBrokenException, so the sibling handler
                                        // below doesn't see it, and it ends the whole root at the
                                        // outer catch. A FormatRecLogIsBrokenException thrown
                                        // inside the try is published and stops reading only this
                                        // log.
                                        try
                                        {
                                            // Only lines whose last three characters are 264
                                            // describe a file.
                                            if (logLine.Substring(logLine.Length - extInRecLog.Length) == extInRecLog)
                                            {
                                                // The file's path relative to the day folder starts
                                                // at character 49 of the line and is joined with a
                                                // forward slash.
                                                tmpFile = new FileInfo(string.Format(@"{0}/{1}", cameraFolder, logLine.Substring(49)));
                                                // The start and end times are the eight characters
                                                // at offsets 4 and 40, and the channel is the name
                                                // of the file's parent folder. If the file is
                                                // missing or any parse fails, the log is treated as
                                                // broken.
                                                if (tmpFile.Exists && DateTime.TryParse(logLine.Substring(4, 8), out startTime) &&
                                                    DateTime.TryParse(logLine.Substring(40, 8), out endTime) &&
                                                    int.TryParse(tmpFile.Directory.Name, out channel))
                                                {
                                                    // The log gives only a time of day, so the date
                                                    // comes from the folder name and only the hours,
                                                    // minutes and seconds come from the log.
                                                    startTime = new DateTime(dayDate.Year, dayDate.Month, dayDate.Day, startTime.Hour, startTime.Minute, startTime.Second);
                                                    endTime = new DateTime(dayDate.Year, dayDate.Month, dayDate.Day, endTime.Hour, endTime.Minute, endTime.Second);
                                                    // The log times are also written back as the file's
                                                    // creation and last-access times. Any failure here
                                                    // is ignored and the row is still added.
                                                    try { tmpFile.IsReadOnly = false; tmpFile.CreationTime = startTime; tmpFile.LastAccessTime = endTime; }
                                                    catch { }
                                                    // The first three characters set the motion flag:
                                                    // 100 gives 1, 010 gives 0, and anything else marks
                                                    // the log as broken.
                                                    switch (logLine.Substring(0, 3))
                                                    {
                                                        case "100":
                                                            motionDetection = 1;
                                                            break;
                                                        case "010":
                                                            motionDetection = 0;
                                                            break;
                                                        default:
                                                            throw new FormatRecLogIsBrokenException(fullNameSD);
                                                    }
                                                    // Ten values fill the first ten columns by position.
                                                    // The channel becomes 0-based, and the eight
                                                    // characters from offset 15 go into PORT, an Int16
                                                    // column, so they must convert to a number. HTTP,
                                                    // SORT and ESTIMATED_DURATION stay null.
                                                    retValArchive.Rows.Add(new object[] {
													    /*01*/startTime,
													    /*02*/tmpFile.DirectoryName,
													    /*03*/tmpFile.Name,
													    /*04*/tmpFile.Length,
													    /*05*/folder,
													    /*06*/"",
                    									/*07*/motionDetection,
													    /*08*/endTime,
													    /*09*/--channel,
													    /*10*/logLine.Substring(15, 8)
												    });
                                                }
                                                else throw new FormatRecLogIsBrokenException(fullNameSD);
                                            }
                                        }
                                        catch (ArgumentOutOfRangeException ex) { throw new FormatRecLogIsBrokenException(fullNameSD, ex); }
                                        catch (FormatRecLogIsBrokenException ex) { ExceptionManager.Publish(ex); break; }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty listing skips the root.
                        var tmpFolders = GetSubdirs(folder, login, password);
                        if (tmpFolders == null || tmpFolders.Length == 0)
                        {
                            continue;
                        }
                        foreach (var tmpDir in tmpFolders)
                        {
                            // Dated folders are kept when their date part lies between the date
                            // parts of the bounds, inclusive. Exact times are checked per file
                            // further down.
                            if (DateTime.TryParse(tmpDir.Name, out dirDate) && 
                                dirDate.Date >= timeBounds.lowBound.Date && dirDate.Date <= timeBounds.highBound.Date)
                            {
                                foreach (DirectoryInfo deviceFolder in tmpDir.GetDirectories())
                                {
                                    if (deviceFolder.Name.IndexOf("(") != -1)
                                    {
                                        deviceIP = deviceFolder.Name.Substring(deviceFolder.Name.LastIndexOf("\\") + 1, deviceFolder.Name.IndexOf("(") - deviceFolder.Name.LastIndexOf("\\") - 1);
                                        // With desired_ip set, other devices are skipped, and so
                                        // are folders whose port differs from desired_port.
                                        if (desired_ip.Length > 0 && deviceIP != desired_ip) continue;

                                        port = GetPortFromDeviceFolder(deviceFolder);
                                        if (desired_ip.Length > 0 && port != desired_port) continue;

                                        foreach (DirectoryInfo cameraFolder in deviceFolder.GetDirectories())
                                        {
                                            if (int.TryParse(cameraFolder.Name.Substring(cameraFolder.Name.IndexOf("-CAM") + 4,
                                                                               cameraFolder.Name.Length - cameraFolder.Name.IndexOf("-CAM") - 4), out channel))
                                            {
                                                channel--;
                                                // A desired_channel of -1 keeps every channel;
                                                // otherwise only the 0-based channel asked for is
                                                // kept.
                                                if (desired_channel != -1 && channel != desired_channel) continue;
                                                foreach (FileInfo fileInfo in cameraFolder.GetFiles())
                                                {
                                                    // Only non-empty files whose extension
                                                    // IsTrueExtension accepts are listed.
                                                    if ((fileInfo.Exists && fileInfo.Length > 0) && (IsTrueExtension(fileInfo.Extension)))
                                                    {
                                                        bool estimatedDuration = false;
                                                        motionDetection = 0;
                                                        baseName = fileInfo.Name.Replace(fileInfo.Extension, "");
                                                        // A base name ending in an underscore and a digit
                                                        // carries the motion flag. For example,
                                                        // 13_45_07_1.avi gives base 13_45_07_1 and flag 1,
                                                        // while 13_45_07.avi ends in 0 and 7 and keeps flag
                                                        // 0.
                                                        if (baseName.Length > 2 && baseName.Substring(baseName.Length - 2, 1) == "_" && Char.IsDigit(Convert.ToChar(baseName.Substring(baseName.Length - 1, 1))))
                                                            motionDetection = Int32.Parse(baseName.Substring(baseName.Length - 1, 1));
                                                        // The start time defaults to the file's creation
                                                        // time. It is replaced by the folder date plus the
                                                        // time in the name when that parses.
                                                        startTime = fileInfo.CreationTime;
                                                        if (fileInfo.Name.Length > 8)
                                                            try
                                                            {
                                                                // .264 files with an underscore in the name are
                                                                // parsed as HH_mm_ss and other files as HH-mm-ss, in
                                                                // both cases from the first eight characters.
                                                                if (fileInfo.Name.Contains(".264") && fileInfo.Name.Contains("_"))
                                                                    nameTime = DateTime.ParseExact(fileInfo.Name.Substring(0, 8), @"HH_mm_ss", Thread.CurrentThread.CurrentCulture);
                                                                else
                                                                    nameTime = DateTime.ParseExact(fileInfo.Name.Substring(0, 8), @"HH-mm-ss", Thread.CurrentThread.CurrentCulture);
                                                                // The folder name gives the date and the file name
                                                                // gives the time of day, e.g. folder 2012-05-14 with
                                                                // file 13_45_07.264 gives 2012-05-14 13:45:07. If
                                                                // the parse fails, startTime keeps the creation time.
                                                                startTime = dirDate.Date.AddHours(nameTime.Hour).AddMinutes(nameTime.Minute).AddSeconds(nameTime.Second);
                                                                // The duration is marked as estimated when the
                                                                // name-based start differs from the creation time by
                                                                // more than a second. The int cast truncates, so 1.9
                                                                // seconds counts as 1 and isn't flagged.
                                                                estimatedDuration = ((int)Math.Abs((startTime - fileInfo.CreationTime).TotalSeconds) > 1);
                                                            }
                                                            catch { }
                                                        endTime = fileInfo.LastWriteTime;
                                                        // A last write earlier than the start is clamped to
                                                        // the start and flagged.
                                                        if (endTime < startTime)
                                                        {
                                                            endTime = startTime;
                                                            estimatedDuration = true;
                                                        }
                                                        // A zero-length span that started less than an hour
                                                        // ago is extended to the current time.
                                                        if (endTime == startTime)
                                                            if ((DateTime.Now - startTime).TotalHours < 1)
                                                                endTime = DateTime.Now;
                                                        // Spans over an hour are replaced by an estimate
                                                        // from the file size using integer division. For
                                                        // example, 31457280 bytes give 10 minutes, while
                                                        // anything under 3145728 bytes gives 0, so the end
                                                        // equals the start.
                                                        if ((endTime - startTime).TotalHours > 1)
                                                        {
                                                            endTime = startTime.AddMinutes(fileInfo.Length / 3145728);
                                                            estimatedDuration = true;
                                                        }
                                                        
                                                        // The full start time must fall inside both bounds,
                                                        // inclusive.
                                                        if (startTime >= timeBounds.lowBound && startTime <= timeBounds.highBound)
                                                        {
                                                            // Thirteen values go in column order. SORT is the
                                                            // start time as text with a "yyy" year, which prints
                                                            // all four digits of a four-digit year, so
                                                            // alphabetical order follows time.
                                                            retValArchive.Rows.Add(new object[] {
												                /*01*/startTime,
												                /*02*/fileInfo.DirectoryName,
												                /*03*/fileInfo.Name,
												                /*04*/fileInfo.Length,
											                    /*05*/deviceIP,
											                    /*06*/"",
                    							                /*07*/motionDetection,
											                    /*08*/endTime,
											                    /*09*/channel,
											                    /*10*/port,
											                    /*11*/0,
											                    /*12*/startTime.ToString("yyy.MM.dd-HH.mm.ss.fff"),
											                    /*13*/estimatedDuration
                                                            });
                                                        }
                                                    }
                                                }//end foreach files
                                            }
                                        }//end foreach cameras
                                    }
                                }//end foreach devices
                            }
                        }//end foreach date folders
                    }
                }
                catch (Exception ex)
                {
                    // A failing root is published and skipped; rows it added before the failure
                    // remain.
                    ExceptionManager.Publish(ex);
                }
            }
            // An empty result is the original table, so SORT is dropped from whichever table is
            // returned and the caller always gets twelve columns.
            if (retValArchive.Rows.Count > 0)
            {
                retVal = retValArchive.Clone();
                foreach (DataRow row in retValArchive.Select("", "SORT ASC"))
                {
                    retVal.LoadDataRow(row.ItemArray, true);
                }
            }
            else retVal = retValArchive;
            retVal.Columns.Remove("SORT");
            return retVal;
        }

        /// <summary>
        /// Column order matters because both GetArchiveFilesFromFS branches add rows by position.
        /// TIMETAG, FILESIZE, MOTIONDETECTION, CLOSE_TIMETAG, CHANNEL, PORT, HTTP and
        /// ESTIMATED_DURATION are typed; the rest are strings.
        /// </summary>
        public static DataTable CreateVideoArchiveTable()
        {
            return new DataTable() { Columns = { { "TIMETAG", typeof(DateTime) }, "DESTINATION", "FILENAME", { "FILESIZE", typeof(long) }, "DEVICEIP", "DEVICETYPE",
                        { "MOTIONDETECTION", typeof (Int16) }, { "CLOSE_TIMETAG", typeof (DateTime) }, { "CHANNEL", typeof(Int16) },
                        { "PORT", typeof(Int16) }, { "HTTP", typeof(Int16) }, "SORT", { "ESTIMATED_DURATION", typeof(bool) } } };
        }
        /// <summary>
        /// Returns 0 unless the folder name holds two to five digits in brackets followed by an
        /// underscore; for example, cam1(8000)_A gives 8000. cam1(99999)_A matches, but 99999
        /// exceeds UInt16, so TryParse fails and the result is 0.
        /// </summary>
        private static UInt16 GetPortFromDeviceFolder(DirectoryInfo deviceFolder)
        {
            UInt16 port = 0;
        	Match portMatch = Regex.Match(deviceFolder.Name, @"\(\d{2,5}\)_");
        	if (portMatch.Success)
        	{
        	    // A second pattern cuts the digits out of the matched text, dropping the brackets
        	    // and the underscore.
        	    Match portDigits = Regex.Match(portMatch.Value, @"\d{2,5}");
        	    if (portDigits.Success)
        		{
        		    if(!UInt16.TryParse(portDigits.Value, out port))
                        port = 0; 
        		}
        	}
            return port;
        }

        /// <summary>
        /// Lists recording files per root as untyped rows. A root with exactly one RecLog.txt at
        /// its top is read line by line. Any other root is walked as date, device and -CAM folders,
        /// impersonating the given user when that user differs from the current one and a password
        /// is set. Returns a copy of the table, or null for an empty folder list; other failures
        /// arrive as GetFilesListFromFSException.
        /// </summary>
        public static DataTable GetFilesListFromFS(string[] FoldersList, string[] userNames, string[] password)
        {
            Impersonator impersonation = null;
            try
            {
                // All nine columns are strings, so values such as DateTime and long are stored as
                // text.
                DataTable filesArgs = new DataTable();
                filesArgs.Columns.Add("TIMETAG");
                filesArgs.Columns.Add("DESTINATION");
                filesArgs.Columns.Add("FILENAME");
                filesArgs.Columns.Add("FILESIZE");
                filesArgs.Columns.Add("DEVICEIP");
                filesArgs.Columns.Add("DEVICETYPE");
                filesArgs.Columns.Add("MOTIONDETECTION");
                filesArgs.Columns.Add("CLOSE_TIMETAG");
                filesArgs.Columns.Add("CHANNEL");
                if (FoldersList.Length != 0)
                {
                    for (int d = 0; d < FoldersList.Length; d++)
                    {
                        FileInfo[] fileInfoCollection = GetFiles(FoldersList[d], userNames[d], password[d], "RecLog.txt");
                        // GetFiles returns null when the root is missing or the credentials prompt
                        // is cancelled, which sends the root to the folder walk below.
                        if (fileInfoCollection != null && fileInfoCollection.Length == 1)
                        {
                            StreamReader reader = new StreamReader(fileInfoCollection[0].FullName);
                            string rt;
                            while ((rt = reader.ReadLine()) != null)
                            {
                                try
                                {
                                    if (rt.Substring(rt.Length - extInRecLog.Length) == extInRecLog)
                                    {
                                        // The relative path starts after the first backslash that
                                        // follows the line's last colon, and it is joined to the
                                        // root with a backslash. A line without a colon makes
                                        // IndexOf throw ArgumentOutOfRangeException.
                                        FileInfo tmpFile = new FileInfo(string.Format(@"{0}\{1}", FoldersList[d], 
                                        						rt.Substring(rt.IndexOf('\\', rt.LastIndexOf(':')) + 1)));
                                        // The start and close times are the eight characters at
                                        // offsets 15 and 95, the motion value is the first three
                                        // characters, the channel is the file's folder name, and
                                        // DEVICEIP is the root path. tmpFile.Length throws
                                        // FileNotFoundException for a missing file, and that
                                        // leaves the method through the outer catch.
                                        filesArgs.Rows.Add(new object[] { rt.Substring(15, 8), tmpFile.DirectoryName, tmpFile.Name, tmpFile.Length,
                                                                              FoldersList[d], "", rt.Substring(0, 3), rt.Substring(95, 8), tmpFile.Directory.Name});
                                    }
                                }
                                catch (ArgumentOutOfRangeException ex) 
                                { 
                                    // A short line is published as a broken log, and reading
                                    // continues with the next line.
                                    ExceptionManager.Publish(new FormatRecLogIsBrokenException(fileInfoCollection[0].FullName, ex)); 
                                }
                            }
                        }
                        else
                        {
                            string folder = FoldersList[d];
                            DirectoryInfo tmpDir = new DirectoryInfo(folder);
                            // A missing root is created before it is walked, so a new root yields
                            // no rows instead of an error.
                            if (!tmpDir.Exists)
                                tmpDir.Create();
                            string recDomain = Environment.UserDomainName;
                            // For a UNC path, the domain is the server name; for example,
                            // \\server\share gives server. The test looks for two backslashes
                            // anywhere in the path.
                            if (folder.IndexOf(@"\\") != -1)
                                recDomain = folder.Substring(2, folder.Substring(2, folder.Length - 2).IndexOf(@"\"));
                            
                            // Impersonation is tried only when the account or domain differs and a
                            // password is given. If it fails, that is ignored and the walk runs as
                            // the current user.
                            if (Environment.UserName != userNames[d] || Environment.UserDomainName != recDomain)
                            {
                                if (password[d] != "")
                                {
                                    try
                                    {
                                        impersonation = new Impersonator(userNames[d], recDomain, password[d]);
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }

                            string[] subDirs = Directory.GetDirectories(folder);
                            foreach (string dirA in subDirs)
                            {
                                // Raised for each top-level subfolder, before the date check.
                                if (onCurrentFolderSelect != null) onCurrentFolderSelect(dirA);
                                string root2 = Path.GetFileName(dirA);
                                DateTime tmpDate;
                                if (DateTime.TryParse(root2, out tmpDate))
                                {
                                    string[] subDirs2 = Directory.GetDirectories(dirA);
                                    foreach (string dirB in subDirs2)
                                    {
                                        string deviceFolder = Path.GetFileName(dirB);
                                        if (deviceFolder.IndexOf("(") != -1)
                                        {
                                            // The device folder's name up to its first "(" becomes
                                            // DEVICEIP.
                                            string deviceIP = deviceFolder.Substring(0, deviceFolder.IndexOf("("));
                                            string[] subDirs3 = Directory.GetDirectories(dirB);

                                            foreach (string dirC in subDirs3)
                                            {
                                                string tmpChannel = Path.GetFileName(dirC);

                                                // This uses the same -CAM rule as GetChannelsList,
                                                // but the channel is kept as numbered in the folder,
                                                // not made 0-based.
                                                string camArr = tmpChannel.Substring(tmpChannel.IndexOf("-CAM") + 4,
                                                                                     tmpChannel.Length - tmpChannel.IndexOf("-CAM") - 4);

                                                int mChannel;
                                                if (int.TryParse(camArr, out mChannel))
                                                {
                                                    string[] filesA = Directory.GetFiles(dirC);

                                                    foreach (string fileA in filesA)
                                                    {
                                                        FileInfo tmpFile = new FileInfo(fileA);
                                                        if (tmpFile.Length > 0)
                                                        {
                                                            // File length

                                                            string fileName = Path.GetFileName(fileA);

                                                            int dotPosition = fileName.LastIndexOf(".");

                                                            if (dotPosition != -1)
                                                            {
                                                                string ext = fileName.Substring(dotPosition + 1, fileName.Length - dotPosition - 1);

                                                                // The extension is the text after the last dot,
                                                                // compared case-sensitively with avi, mp6 and 264,
                                                                // so A.AVI isn't listed.
                                                                if (ext == "avi" || ext == "mp6" || ext == extInRecLog)
                                                                {
                                                                    int underscoreIndex = fileName.IndexOf("_");
                                                                    
                                                                    string motionFlagText = "-1";
                                                                    if (underscoreIndex != -1)
                                                                    {
                                                                        // The motion flag is the text between the first
                                                                        // underscore and the first dot; for example,
                                                                        // cam_1.avi gives 1. Without an underscore the flag
                                                                        // is -1.
                                                                        motionFlagText = fileName.Substring(underscoreIndex + 1, fileName.IndexOf(".") - underscoreIndex - 1);
                                                                    }

                                                                    // int.Parse throws when that text isn't a whole
                                                                    // number, and the exception ends the whole listing
                                                                    // through the outer catch.
                                                                    int motionFlag = int.Parse(motionFlagText);

                                                                    // The creation and last-write times serve as the
                                                                    // start and close times.
                                                                    filesArgs.Rows.Add(new object[] {
                                                                        tmpFile.CreationTime,
                                                                        Path.GetDirectoryName(fileA),
                                                                        Path.GetFileName(fileA),
                                                                        tmpFile.Length,
                                                                        deviceIP,
                                                                        "",
                                                                        motionFlag,
                                                                        tmpFile.LastWriteTime,
                                                                        mChannel
                                                                    });
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The impersonation is ended after each walked root.
                            if (impersonation != null)
                                impersonation.Dispose();
                        }
                    }
                    if (filesArgs != null)
                    {
                        // A copy is returned, detached from the working table.
                        return filesArgs.Copy();
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The impersonation is ended before the failure is wrapped, so the caller's thread
                // doesn't keep the other identity.
                if (impersonation != null)
                    impersonation.Dispose();
                throw new GetFilesListFromFSException(ex);
            }

            // Reached only for an empty folder list; a caught thread abort is raised again by the
            // runtime at the end of its catch.
            return null;
        }

        /// <summary>
        /// Returns all columns of the rows whose DESTINATION starts with rootDirectory, ordered by
        /// TIMETAG. For example, D:\Arch builds " where SUBSTRING(DESTINATION, 1, 7)=?" with
        /// D:\Arch as the value.
        /// </summary>
        public static DataTable GetFilesListFromFolderSQL(DBManager.DBManager videoFilesRegistrationDbManager, string rootDirectory)
        {
            string query = " where SUBSTRING(DESTINATION, 1, " + rootDirectory.Length.ToString() + ")=?";
            return GetFilesListFromSQL(videoFilesRegistrationDbManager, "*", query, new object[] { rootDirectory });
        }

        /// <summary>
        /// Returns only DESTINATION and FILENAME of the rows under rootDirectory whose start is
        /// earlier than conditionalTime.
        /// </summary>
        public static DataTable GetFilesListFromFolderWhereTimeSQL(DBManager.DBManager videoFilesRegistrationDbManager, string rootDirectory, DateTime conditionalTime)
        {
            return GetFilesListFromSQL(videoFilesRegistrationDbManager, "DESTINATION, FILENAME", " where SUBSTRING(DESTINATION, 1, " + rootDirectory.Length.ToString() + ")=? and TIMETAG<?", new object[] { rootDirectory, conditionalTime });
        }


        /// <summary>
        /// Returns DESTINATION and FILENAME of every row under rootDirectory; no size condition is
        /// added to the query.
        /// </summary>
        public static DataTable GetFilesListNonZeroFromFolderSQL(DBManager.DBManager videoFilesRegistrationDbManager, string rootDirectory)
        {
            return
                GetFilesListFromSQL(videoFilesRegistrationDbManager, "DESTINATION, FILENAME",
                    " where SUBSTRING(DESTINATION, 1, " + rootDirectory.Length.ToString() + ")=?" , new object[] { rootDirectory });
        }

        /// <summary>
        /// Refreshes the rows under rootDirectory that started before conditionalTime and are
        /// selected by comparing CLOSE_TIMETAG with a DBNull parameter. Each path is rebuilt as
        /// DESTINATION, a backslash and FILENAME, and UpdateSizeAndTimeFileFromSQL splits it again.
        /// A row whose file is gone throws there and stops the loop with
        /// MSSQLFileRegistrationException.
        /// </summary>
        public static void UpdateLostFilesSQL(DBManager.DBManager videoFilesRegistrationDbManager, string rootDirectory, DateTime conditionalTime)
        {
            DataTable dt = GetFilesListFromSQL(videoFilesRegistrationDbManager, "*", " where SUBSTRING(DESTINATION, 1, " + rootDirectory.Length.ToString() + ")=?" +
                        	" and TIMETAG<? and CLOSE_TIMETAG=?", new object[] { rootDirectory, conditionalTime, System.DBNull.Value });
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    UpdateSizeAndTimeFileFromSQL(videoFilesRegistrationDbManager, row["DESTINATION"].ToString() + "\\" + row["FILENAME"].ToString());
                }
		    }
        }

        
        /// <summary>
        /// Reads the whole table, ordered by DEVICEIP, TIMETAG and DESTINATION, under the reader
        /// lock and returns a detached copy, or null if the manager returns no DataSet.
        /// UpdateFolderFromSQL and DeleteFolderFromSQL read destinations from it by column index.
        /// </summary>
        public static DataTable GetFilesListFromSQL(DBManager.DBManager videoFilesRegistrationDbManager)
        {
            try
            {
                DataSet recEntLog = null;
                rwl.AcquireReaderLock(-1);
                try
                {
                    recEntLog = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellectWithConnect("select * from VideoArchive order by DEVICEIP, TIMETAG, DESTINATION", null, -1);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }

                if (recEntLog != null)
                    return recEntLog.Tables[0].Copy();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new GetFilesListFromSQLException(ex);
            }
            return null;
        }

        /// <summary>
        /// whereQuery is appended verbatim after "from VideoArchive", so it must be empty or start
        /// with a space and contain the WHERE keyword itself.
        /// </summary>
        public static DataTable GetFilesListFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string whereQuery)
        {
            return GetFilesListFromSQL(videoFilesRegistrationDbManager, "*", whereQuery);
        }

        public static DataTable GetFilesListFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string selectItem, string whereQuery)
        {
            return GetFilesListFromSQL(videoFilesRegistrationDbManager, selectItem, whereQuery, null);
        }
        
        /// <summary>
        /// Builds "select &lt;selectItem&gt; from VideoArchive&lt;whereQuery&gt; order by TIMETAG
        /// ASC". whereQuery must not bring its own ORDER BY, and parameters fill its ? placeholders
        /// in order. The copy returned is detached from the manager's DataSet.
        /// </summary>
        public static DataTable GetFilesListFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string selectItem, string whereQuery, object[] parameters)
        {
            try
            {
                DataSet recEntLog = null;
                rwl.AcquireReaderLock(-1);
                try
                {
                    recEntLog = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellectWithConnect("select " + selectItem + " from VideoArchive" + whereQuery + " order by TIMETAG ASC" , parameters, -1);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
                if (recEntLog != null)
                    return recEntLog.Tables[0].Copy();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new GetFilesListFromSQLException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns all stored columns for one file, found by directory and file name. AddFileToSQL
        /// makes the same lookup to choose between insert and update.
        /// </summary>
        public static DataTable GetFileInformationFromSQL(DBManager.DBManager videoFilesRegistrationDbManager, string fileName)
        {
            try
            {
                DataSet recEntLog = null;
                rwl.AcquireReaderLock(-1);
                try
                {
                    recEntLog = videoFilesRegistrationDbManager.MSSQL_QuerryExecuteSellectWithConnect("select * from VideoArchive where DESTINATION=? and FILENAME=?",
                        new object[] { Path.GetDirectoryName(fileName), Path.GetFileName(fileName) }, -1);
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }

                if (recEntLog != null)
                    return recEntLog.Tables[0].Copy();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new GetFilesListFromSQLException(ex);
            }
            return null;
        }
        /// <summary>
        /// Counts the non-empty files directly in folder whose extension is avi, mp6 or 264,
        /// compared case-sensitively; subfolders aren't searched. For example, a.avi, b.264, an
        /// empty c.avi and d.AVI give a count of 2.
        /// </summary>
        public static int GetFilesNumberCurDir(string folder)
        {
            int filesCount = 0;
            try
            {
                string[] filesA = Directory.GetFiles(folder);

                foreach (string fileA in filesA)
                {
                    FileInfo tmpFile = new FileInfo(fileA);

                    if (tmpFile.Length > 0)
                    {
                        // File length

                        string fileName = Path.GetFileName(fileA);

                        int dotPosition = fileName.LastIndexOf(".");

                        if (dotPosition != -1)
                        {
                            string ext = fileName.Substring(dotPosition + 1, fileName.Length - dotPosition - 1);

                            if (ext == "avi" || ext == "mp6" || ext == extInRecLog)
                            {
                                filesCount++;
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new GetFilesListFromFSException(ex);
            }
            return filesCount;
        }
        //------------------------------------------
        public static DataTable GetDevicesAndChannels(DBManager.DBManager videoFilesRegistrationDbManager, string folder, string userName, string password, bool isSQL)
        {
            // Builds DeviceIP and ChannelsNum rows by counting consecutive channel rows per
            // device, from SQL or from the folder on disk. The count relies on one device's rows
            // being adjacent: rows A, A, B give A 2 and B 1, while A, B, A would give A twice.
            // Returns null when no channels are found.
            DataTable channelsArgs = null;
            try
            {
                DataTable channelTable = null;

                if (isSQL)
                {
                    // The SQL list is ordered by deviceip, which keeps each device's rows
                    // together.
                    channelTable = GetArchiveChannelsFromSQL(videoFilesRegistrationDbManager, folder, null);
                }
                else
                {
                    string[] folders = new string[] { folder };
                    string[] login = new string[] { userName };
                    string[] pass = new string[] { password };

                    // The file-system list is ordered by its SORT column instead.
                    channelTable = GetArchiveChannelsFromFS(folders, login, pass);
                }

                if (channelTable != null && channelTable.Rows.Count > 0)
                {
                    channelsArgs = new DataTable();
                    channelsArgs.Columns.Add("DeviceIP", System.Type.GetType("System.String"));
                    channelsArgs.Columns.Add("ChannelsNum");
                    string currentDevice = "";
                    int channels = 0;
                    foreach (DataRow channelRow in channelTable.Rows)
                    {
                        if ((string)channelRow["DEVICEIP"] != currentDevice)
                        {
                            // A new device closes the previous run; the empty starting value keeps
                            // the first row from adding an empty device.
                            if (currentDevice != "")
                            {
                                channelsArgs.Rows.Add(new object[] { currentDevice, channels });
                            }
                            currentDevice = (string)channelRow["DEVICEIP"];
                            channels = 0;
                        }
                        channels++;
                    }
                    // The last run is written after the loop.
                    if (currentDevice != "")
                    {
                        channelsArgs.Rows.Add(new object[] { currentDevice, channels });
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are wrapped with ErrorMessages.UnableToCountChannels.
                throw new System.Exception(ErrorMessages.UnableToCountChannels, ex);
            }
            return channelsArgs;
        }

        /// <summary>
        /// Built lazily on the first call from the RecordFileExtentionsEnum names, then kept for
        /// the life of the process.
        /// </summary>
        private static string extensionList = "";
        public static bool IsTrueExtension(string desired_extension)
        {
            if(extensionList == "")
            {
                // Each name gets "_" replaced by "." and is lowercased, with a leading space; for
                // example, a member _avi becomes " .avi".
                foreach (var val in Enum.GetValues(typeof(RecordFileExtentionsEnum)))
                    extensionList += " " + val.ToString().Replace("_", ".").ToLower();
            }
            // The check is a substring search in the joined list with the input lowercased. Part
            // of an extension therefore matches too, and an empty string always matches, because
            // IndexOf of "" is 0.
            return !(extensionList.IndexOf(desired_extension.ToLower()) == -1);
        }

        /// <summary>
        /// Treats a root as a RecLog SD source when it exists, has subfolders, and every subfolder
        /// whose name parses as a date holds a RecLog.txt. A root whose subfolders are all undated
        /// still counts. Access refusals are passed up; other errors are published and give false.
        /// </summary>
        public static bool IsRecLogSDSource(string folder, string login = "", string password = "")
        {
            if(!Directory.Exists(folder))
                return false;
            try
            {
                DateTime tmpTime;
                // GetSubdirs can prompt for credentials on a denied share, and it can throw
                // FolderUnauthorizedAccessException, which is rethrown below.
                var subDirs = GetSubdirs(folder, login, password);
                if (subDirs == null || subDirs.Length == 0)
                    return false;
                foreach (var dir in subDirs)
                {
                    if (DateTime.TryParse(dir.Name, out tmpTime))
                    {
                        var RecLogFI = GetFiles(dir.FullName, login, password, "RecLog.txt");
                        // If GetFiles returns null, reading Length throws, and the general catch
                        // turns that into false.
                        if (RecLogFI.Length == 0)
                            return false;
                    }
                }
            }
            catch (FolderUnauthorizedAccessException) { throw; }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return false;
            }
            // Reached only when no dated subfolder was found without a RecLog.txt.
            return true;
        }
    }
}
