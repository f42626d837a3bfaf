/*
 * Reads an mp6 recording that lives on a remote device, either frame by frame through the device
 * network client or from a full local copy kept in a shared temp cache. Open calls OpenFile, which
 * registers the stream in a static per-ip tracker, opens the remote handle in up to three
 * attempts, and then either allocates a read buffer or copies the file to the cache through
 * SaveFile and switches to a local FileStream. Reading, seeking, time searching and statistics all
 * funnel into the private Read, Seek and GetFrameFromDevice helpers, which reopen the remote file
 * when the client reports restart, not-found or pending codes. Instances share the per-ip open
 * list, the cached-stream access list and the storage directory. Position-changing work runs under
 * fileLocker, and most methods return early once isDisposed is set.
 */
#region using

using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.RecordFileStream;
using Peldatro.CameraStream;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;

using VideoSource;
using Net = Peldatro.BSeries.CamSettings.ExecNetClient;

#endregion using

namespace b900Cam.SDK
{
    /// <summary>
    /// Stream, playing video and audio from local mp6 file, located on camera (device)
    /// </summary>
    public class FrameStreamMP6onDevice : FrameStreamMP6
    {
        #region static members

        /// <summary>
        /// Subfolder joined to the system temp path to form storageDir; the trailing backslash lets
        /// the ip, channel and day parts be appended directly.
        /// </summary>
        private const string storageDirSuffix = @"Peldatro\";
        /// <summary>
        /// Root of the shared cache. It is set once by the first constructor, and CloseFile prunes
        /// its empty ip, channel and day folders when the last cached stream closes.
        /// </summary>
        private static string storageDir = null;
        /// <summary>
        /// Streams holding a remote file open, grouped by ip. RegisterFile keeps at most one entry
        /// per channel and at most four per ip, and UnRegisterFile removes entries.
        /// </summary>
        private static Dictionary<string, List<FrameStreamMP6onDevice>> openFileTracker = null;
        /// <summary>
        /// Streams that own a local cached copy, ordered oldest access first: Read moves the reader
        /// to the end, and StoreFileInTemp closes streams from the front when disk space runs
        /// short.
        /// </summary>
        private static List<FrameStreamMP6onDevice> fileAccessTimes = null;
        #endregion static members

        #region fields

        /// <summary>
        /// Unmanaged buffer of 128 * 1024 * 2 = 262144 bytes handed to HHNET_ReadNextFrame.
        /// OpenFile allocates it in remote mode, and UnRegisterFile frees it and resets it to zero.
        /// </summary>
        private IntPtr fileReadBuf = IntPtr.Zero;
        /// <summary>
        /// Full path of the cached copy. CloseFile sets it to "" after deleting the file, so a
        /// second close skips the delete.
        /// </summary>
        private string tempFileName = null;
        /// <summary>
        /// Chooses between the local FileStream and the remote handle in Read, Seek and OpenFile;
        /// SaveFile forces it to false before opening the remote file itself.
        /// </summary>
        private bool tempFileMode = false;
        /// <summary>
        /// True only when this stream wrote the cached copy, so CloseFile deletes files it created
        /// and leaves alone an existing copy that was reused because its length matched.
        /// </summary>
        private bool hasCreatedTemp = false;
        /// <summary>
        /// Set only around the OpenFile call in FileLength, so that OpenFile records dwFileSize and
        /// unregisters the file at once instead of keeping it open or caching it.
        /// </summary>
        private bool peekSizeOnly = false;
        /// <summary>
        /// Zero means not yet known; OpenFile fills it from dwFileSize, and reads, bounds checks
        /// and the time interpolation in SeekTime all depend on it.
        /// </summary>
        private long fileLength = 0;
        /// <summary>
        /// Remote path with backslash separators; ParseFileName needs the date in the fourth
        /// segment and the time of day at the start of the file name.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Byte offset of the next read. Read and Seek set it after success, and GetFrameFromDevice
        /// passes it by ref so the client advances it past each frame.
        /// </summary>
        private long filePosition;
        private DateTime fileTime;
        /// <summary>
        /// Client id taken once from NetClientStartup.GetID on the first OpenFile and reused for
        /// every reopen of this stream.
        /// </summary>
        private long ID;
        private string login;
        private string pass;
        private ushort port;

        #endregion fields

        #region properties

        /// <summary>
        /// Length of the file in bytes
        /// </summary>
        public long FileLength
        {
            // The remote file is opened only to learn its size when the length is still 0 and the
            // stream is not open. Because peekSizeOnly is set, OpenFile unregisters right after
            // storing dwFileSize. A file whose real size is 0 repeats this peek on every call.
            get
            {
                if (fileLength == 0 && !isOpen)
                {
                    lock (fileLocker)
                    {
                        peekSizeOnly = true;
                        OpenFile();
                        peekSizeOnly = false;
                    }
                }

                return fileLength;
            }
        }

        /// <summary>
        /// File name of the mp6 file
        /// </summary>
        public override string FileName { get { return filePath.Substring(filePath.LastIndexOf('\\') + 1); } }

        /// <summary>
        /// Full name (Remote FTP server path) of the mp6 file
        /// </summary>
        public override string FileFullName { get { return filePath; } }

        /// <summary>
        /// Current position on reading in bytes
        /// </summary>
        public override long StreamPosition
        {
            // Reads the position under fileLocker, so the value is never taken partway through a
            // read or seek that is updating it.
            get
            {
                long ret;
                lock (fileLocker)
                {
                    ret = filePosition;
                }

                return ret;
            }
            set
            {
                // Negative positions are ignored without any error, and the position stays where
                // it was.
                if (value < 0)
                    return;

                lock (fileLocker)
                {
                    // Seek can reopen the remote file and throws RemoteFileSeekException or
                    // LocalFileSeekException on failure, so the setter can throw.
                    Seek(value);
                }
            }
        }

        #endregion properties

        #region constructor

        /// <summary>
        /// Copies the connection values from cstr and derives the start time from the path. A path
        /// that does not parse throws FileTimeParsingException, so a malformed path fails
        /// construction.
        /// </summary>
        public FrameStreamMP6onDevice(ConString cstr, string devName, string fileName)
        {
            this.filePath = fileName;
            deviceName = devName;
            ip = cstr.ip;
            channel = (int)cstr.channel;
            login = cstr.login;
            pass = cstr.password;
            port = cstr.port;

            // Must run before firstFrameTime is assigned, because fileTime is still default until
            // ParseFileName sets it.
            ParseFileName();
            firstFrameTime = fileTime;

            // The shared tracker lists are created lazily by the first instance constructed, and
            // later instances reuse them.
            if (openFileTracker == null)
                openFileTracker = new Dictionary<string, List<FrameStreamMP6onDevice>>();

            if (fileAccessTimes == null)
                fileAccessTimes = new List<FrameStreamMP6onDevice>();

            // Path.GetTempPath ends with a separator, so the suffix joins directly, giving the
            // temp path followed by the suffix folder and a trailing backslash.
            if (storageDir == null || storageDir == "")
                storageDir = Path.GetTempPath() + storageDirSuffix;
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Reusable payload buffer that grows to the largest nByteNum seen and never shrinks, so
        /// bytes past the current frame's nByteNum may be left over from earlier frames.
        /// </summary>
        private byte[] framedata = new byte[1];
        /// <summary>
        /// IntPtr.Zero means no remote file is open; Read, Seek and GetFrameFromDevice call
        /// OpenFile when they find it zero.
        /// </summary>
        private IntPtr fileHandle = IntPtr.Zero;
        /// <summary>
        /// Guards the file position and handle. Methods here nest it freely because a Monitor lock
        /// can be re-entered by the thread that holds it.
        /// </summary>
        private object fileLocker = new object();

        #region work with file

        /// <summary>
        /// Latest intra video frame time seen by FindLastVideoFrame, or a value cached by
        /// GetNearIntraPosition; MinValue means none is known yet.
        /// </summary>
        private DateTime lastKeyFrameTime = DateTime.MinValue;

        /// <summary>
        /// parse file name for retrieving fileTime
        /// </summary>
        protected override void ParseFileName()
        {
            // The fourth backslash-separated segment must be in yyyy-MM-dd form. A path with fewer
            // segments makes tokens[3] throw inside the try, so that case is wrapped in
            // FileTimeParsingException as well.
            string[] tokens = FileFullName.Split('\\');
            try
            {
                // Parsing uses the current thread culture; with an all-numeric pattern, only the
                // separators and digit counts must match.
                fileTime = DateTime.ParseExact(tokens[3], @"yyyy-MM-dd", Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception ex)
            {
                throw new FileTimeParsingException(FileFullName, ex);
            }
            // FileName is the text after the last backslash, and this keeps only the part before
            // the first dot.
            string timestr = FileName.Split('.')[0];
            if (timestr.Length > 8)
                timestr = timestr.Substring(0, 8);  // removing postfix "-r" (u.e format 12_31_59-r.mp6)
            DateTime offset = DateTime.MinValue;
            try
            {
                // A time-only pattern yields a DateTime on the current day; only Hour, Minute and
                // Second are used below, so that date is discarded.
                offset = DateTime.ParseExact(timestr, @"HH_mm_ss", Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception ex)
            {
                throw new FileTimeParsingException(FileFullName, ex);
            }
            // Example: a name of 14_05_30.mp6 yields timestr 14_05_30, so the parsed day gets 14
            // hours, 5 minutes and 30 seconds added.
            fileTime = fileTime.AddHours(offset.Hour).AddMinutes(offset.Minute).AddSeconds(offset.Second);
        }

        /// <summary>
        /// Open file from Remote FTP server through SDK function and
        /// read header of mp6 file, first audio and video frames
        /// for recognition of existence audio and video
        /// </summary>
        public override void Open()
        {
            // isDisposed is both the lock object and the flag, unboxed to bool; a disposed stream
            // never opens.
            lock (isDisposed) { if ((bool)isDisposed) return; }
            if (isOpen)
                return;

            // The header size is the marshalled size of MP6_FILE_HEAD, which is also the offset
            // where GetFirstFrame starts reading frames.
            int fileHeadLength = Marshal.SizeOf(fileHead);

            byte[] data = new byte[fileHeadLength];
            // Scratch unmanaged memory for PtrToStructure; the finally block frees it on every
            // path.
            IntPtr pData = Marshal.AllocHGlobal(fileHeadLength);

            int frameCount = 0;
            // The caller's position is remembered so the finally block can seek back to it after
            // the header and frame probes have moved it.
            int pos = (int)filePosition;

            try
            {
                lock (fileLocker)
                {
                    byte[] readData;

                    // Registers and opens the remote file and seeks it to filePosition; in temp
                    // mode it copies the file locally and reads then go to the cache.
                    OpenFile();

                    // Read advances filePosition by the header size on success, so
                    // firstFramePosition becomes the offset just past the header.
                    if (Read((uint)data.Length, out readData))
                    {
                        Array.Copy(readData, data, readData.Length);
                        Marshal.Copy(data, 0, pData, data.Length);
                        fileHead = (MP6_FILE_HEAD)Marshal.PtrToStructure(pData, typeof(MP6_FILE_HEAD));
                        firstFramePosition = filePosition;

                        MP6Frame frame = new MP6Frame();
                        // Reads the first frame of any type right after the header, to learn
                        // whether audio, video or both are present.
                        if (GetFirstFrame(frame, FrameType.Any))
                        {
                            // If audio comes first, the first video frame is looked up for its
                            // timestamp and extended head. Otherwise up to six more frames are
                            // read, stopping at the first audio one; GetNextFrame records the
                            // audio timestamp and head when it meets that frame.
                            if (frame.Type == FrameType.Audio)
                            {
                                if (GetFirstVideoFrame(frame))
                                {
                                    firstVideoFrameTimestamp = frame.frameHead.nTimestamp;
                                    ExtVideoFrameHead = frame.ExtVideoFrameHead;
                                }
                            }
                            else
                            {
                                firstVideoFrameTimestamp = frame.frameHead.nTimestamp;
                                ExtVideoFrameHead = frame.ExtVideoFrameHead;

                                while (frameCount < 6)
                                {
                                    frameCount++;

                                    if (GetNextFrame(frame) && frame.Type == FrameType.Audio)
                                        break;
                                }
                            }
                        }

                        // lastFrameTime is needed by SeekTime's byte-per-second estimate and by
                        // GetNearIntraPosition, so it is located once here, scanning from near the
                        // file end.
                        if (lastFrameTime == DateTime.MinValue)
                            FindLastVideoFrame();
                    }

                    // A Dispose that lands during the open leaves isOpen false.
                    lock (isDisposed) { if ((bool)isDisposed) return; }
                    isOpen = true;
                }
            }
            catch (ThreadAbortException)
            {
                // ThreadAbortException is raised again automatically at the end of this catch;
                // isOpen is reset so a later call opens again.
                isOpen = false;
            }
            catch (Exception ex)
            {
                isOpen = false;
                // Other failures are wrapped with the ip and remote path, and the stream stays not
                // open.
                throw new RemoteFileOpeningException(ip, FileFullName, ex);
            }
            finally
            {
                if (pData != IntPtr.Zero)
                    Marshal.FreeHGlobal(pData);
                try
                {
                    // Restores the caller's position. Seek errors here are swallowed so they
                    // cannot replace the exception already in flight.
                    Seek(pos);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// opening file stream via camera SDK
        /// </summary>
        private void OpenFile()
        {
            HHERR_CODE errCode = HHERR_CODE.HHERR_NOERROR;
            HHOPEN_FILE_INFO fileInfo;
            byte[] buf;

            lock (fileLocker)
            {
                // Registration comes first. It may close another stream of the same ip, either on
                // the same channel or the oldest of four, so the device never holds more files for
                // this ip than that limit.
                RegisterFile();

                errCode = HHERR_CODE.HHERR_NOINIT;

                fileInfo = new HHOPEN_FILE_INFO();
                // The timeout value goes to the client as given; the open mode "rb" is copied into
                // a zero-filled five-byte field.
                fileInfo.dwSocketTimeOut = 10000;

                fileInfo.szOpenMode = new byte[5];
                buf = ToolsClass.StrToByte("rb");
                Array.Copy(buf, fileInfo.szOpenMode, buf.Length);

                // The client id is fetched only the first time and then reused, so reopens present
                // the same id.
                if (ID == 0)
                {
                    fileInfo.dwClientID = (uint)NetClientStartup.GetID();
                    ID = fileInfo.dwClientID;
                }

                fileInfo.dwClientID = (uint)ID;
                // Fixed-size fields matching the native structure; bytes past the copied string
                // stay zero. A path longer than 260 bytes makes Array.Copy throw
                // ArgumentException.
                fileInfo.hhFile.szFileName = new byte[260];
                buf = ToolsClass.StrToByte(filePath);
                Array.Copy(buf, fileInfo.hhFile.szFileName, buf.Length);

                // These name, ip, user and password fields stay zero-filled; those values are
                // passed as separate arguments to HHNET_OpenFile instead.
                fileInfo.szDeviceName = new byte[33];
                fileInfo.hhFile.szServerIP = new byte[129];
                fileInfo.hhFile.szUserName = new byte[17];
                fileInfo.hhFile.szUserPassword = new byte[17];

                string devName;
                // Drops everything from the last dash onward, so a device name of lobby-3 becomes
                // lobby; a name without a dash is used unchanged.
                if (deviceName.LastIndexOf('-') >= 0)
                    devName = deviceName.Substring(0, deviceName.LastIndexOf('-'));
                else
                    devName = deviceName;

                errCode = HHERR_CODE.HHERR_FILENOTFOUND;

                // Up to three open attempts. Disposal during the loop returns without throwing and
                // leaves the handle as it is.
                for (int i = 0; i < 3; i++)
                {
                    lock (isDisposed) { if ((bool)isDisposed) return; }

                    errCode = Net.HHNET_OpenFile(ip, port, devName,
                        login, pass, ref fileInfo, out fileHandle);

                    // A failure code that still returned a handle gets that handle closed, with up
                    // to three tries and each failed close published, before the next attempt.
                    if (errCode != HHERR_CODE.HHERR_NOERROR && fileHandle != IntPtr.Zero)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            try
                            {
                                errCode = Net.HHNET_CloseFile(fileHandle);
                                if (errCode == HHERR_CODE.HHERR_NOERROR)
                                    break;
                                else
                                    ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, errCode));
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, errCode, ex));
                            }
                        }

                        // The handle is cleared whatever the close result, so later checks treat
                        // the file as not open.
                        fileHandle = IntPtr.Zero;

                        continue;
                    }

                    // Success ends the loop. A third failure with a zero handle throws the timeout
                    // exception. A third failure with a non-zero handle closes it, leaves the loop
                    // and reaches the check below.
                    if (errCode == HHERR_CODE.HHERR_NOERROR && fileHandle != IntPtr.Zero)
                        break;
                    else if (i == 2 && errCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new RemoteFileOpeningTimeoutException(ip, FileFullName, errCode);
                    }
                }

                // Reached when every attempt ended with the handle cleared, for example when the
                // third attempt failed but returned a handle.
                if (fileHandle == IntPtr.Zero)
                {
                    throw new RemoteFileOpeningException(ip, FileFullName, errCode);
                }

                // Seeking to filePosition lets a reopen from ReOpenFile continue where reading
                // stopped; temp mode starts at 0 because the whole file is copied.
                errCode = Net.HHNET_SeekFile(fileHandle, (int)(tempFileMode ? 0 : filePosition), (int)HH_SEEK_TYPE.HH_SEEK_SET);      // FILE_BEGIN
                // Only HHERR_NOINIT from the seek or the end-of-file query stops the open; other
                // codes from these two calls are ignored.
                if (errCode == HHERR_CODE.HHERR_NOINIT)
                {
                    throw new RemoteFileOpeningException(ip, FileFullName, errCode);
                }

                bool eof;
                errCode = Net.HHNET_EofFile(fileHandle, out eof);
                if (errCode == HHERR_CODE.HHERR_NOINIT)
                {
                    throw new RemoteFileOpeningException(ip, FileFullName, errCode);
                }

                // dwFileSize was filled in by HHNET_OpenFile through the ref argument.
                fileLength = fileInfo.dwFileSize;

                // A size peek closes the handle and leaves the tracker right away, so FileLength
                // does not hold a device slot.
                if (peekSizeOnly)
                    UnRegisterFile();

                // Temp mode copies the file to the cache and then gives up the remote handle,
                // since Read and Seek then use the local stream.
                if (tempFileMode && !peekSizeOnly)
                {
                    StoreFileInTemp();
                    UnRegisterFile();
                }

                // Remote mode needs the native buffer for GetFrameFromDevice.
                if (!tempFileMode)
                    fileReadBuf = Marshal.AllocHGlobal(128 * 1024 * 2);
            }
        }

        /// <summary>
        /// Close opened file through SDK function
        /// </summary>
        private void CloseFile()
        {
            lock (isDisposed) { if ((bool)isDisposed) return; }  // don't close on disposing

            // In remote mode, closing means unregistering: the handle is closed and the buffer
            // freed, while cache files and folders are left untouched.
            if (!tempFileMode)
            {
                UnRegisterFile();
                return;
            }

            lock (fileLocker)
            {
                // The local stream is closed under its own lock as well, so no other holder of
                // that lock can use it midway through closing.
                if (stream != null)
                {
                    lock (stream)
                    {
                        stream.Close();
                        stream = null;
                    }
                }

                // Only a copy this stream wrote is deleted; the path is then cleared so a repeated
                // close does nothing here.
                if (tempFileName != null && tempFileName != "" && hasCreatedTemp)
                {
                    File.Delete(tempFileName);
                    tempFileName = "";
                    hasCreatedTemp = false;
                }

            }

            // The entry is removed and the loop left at once, so the foreach enumerator is never
            // advanced over the changed list.
            lock (fileAccessTimes)
            {
                foreach (FrameStreamMP6onDevice fs in fileAccessTimes)
                    if (fs == this)
                    {
                        fileAccessTimes.Remove(fs);
                        break;
                    }

                // Once no cached stream remains, the storageDir tree of ip, channel and day
                // folders is pruned bottom-up. Day folders without files are deleted, then channel
                // folders left with no day folders, then ip folders left with no channel folders.
                if (fileAccessTimes.Count == 0)
                {
                    DirectoryInfo ip2 = new DirectoryInfo(storageDir);
                    DirectoryInfo[] dis = ip2.GetDirectories();
                    if (dis != null)
                        foreach (DirectoryInfo di in dis)
                        {
                            DirectoryInfo[] dis2 = di.GetDirectories();
                            if (dis2 == null || dis2.Length == 0)
                            {
                                // An ip folder without channel folders is removed recursively,
                                // including any loose files directly in it.
                                di.Delete(true);
                            }
                            else
                                foreach (DirectoryInfo di2 in dis2) // channel
                                {
                                    DirectoryInfo[] dis3 = di2.GetDirectories();
                                    if (dis3 == null || dis3.Length == 0)
                                    {
                                        // This delete is non-recursive, so it succeeds only when
                                        // the channel folder holds no files.
                                        di2.Delete();
                                    }
                                    else
                                    {
                                        foreach (DirectoryInfo di3 in dis3) //dayNN
                                        {
                                            FileInfo[] fis = di3.GetFiles();
                                            if (fis == null || fis.Length == 0)
                                            {
                                                di3.Delete(true);
                                            }
                                        }

                                        // Day folders may have just been deleted, so the channel
                                        // folder is checked again before removing it.
                                        dis3 = di2.GetDirectories(); //recheck
                                        if (dis3 == null || dis3.Length == 0)
                                        {
                                            di2.Delete();
                                        }
                                    }
                                }

                            // Channel folders may have just been removed, so the ip folder is
                            // checked again.
                            dis2 = di.GetDirectories();
                            if (dis2 == null || dis2.Length == 0)
                            {
                                di.Delete(true);
                            }
                        }
                }
            }
        }

        /// <summary>
        /// stop all streams from specified server
        /// </summary>
        /// <param name="ip"></param>
        public static void CloseAllFiles(string ip)
        {
            // ToArray takes a copy because UnRegisterFile removes each stream from the live list.
            // The streams stay marked open, and their next Read, Seek or frame read finds a zero
            // handle and reopens.
            if (openFileTracker != null && openFileTracker.ContainsKey(ip))
            {
                foreach (FrameStreamMP6onDevice fs in openFileTracker[ip].ToArray())
                    fs.UnRegisterFile();
            }
        }

        /// <summary>
        /// Close and open file again
        /// </summary>
        private void ReOpenFile()
        {
            lock (isDisposed) { if ((bool)isDisposed) return; }  // don't reopen on disposing

            // Closing and reopening under one lock means no other read runs against a closed
            // handle, and OpenFile seeks back to filePosition so reading resumes in place.
            lock (fileLocker)
            {
                UnRegisterFile();
                OpenFile();
            }
        }

        /// <summary>
        /// register file as being opened. if there are already 4
        /// registered streams from the same device the first one is stopped and removed.
        /// </summary>
        private void RegisterFile()
        {
            bool foundFile;
            FrameStreamMP6onDevice closing = null;

            // A disposed stream neither registers nor closes others.
            lock (isDisposed) { if ((bool)isDisposed) return; }  // don't register on disposing
            if (openFileTracker == null)
                openFileTracker = new Dictionary<string, List<FrameStreamMP6onDevice>>();

            lock (openFileTracker)
            {
                // The first stream for an ip creates its list.
                if (!openFileTracker.ContainsKey(ip) || openFileTracker[ip] == null)
                    openFileTracker.Add(ip, new List<FrameStreamMP6onDevice>());

                foundFile = false;

                lock (openFileTracker[ip])
                {
                    if (openFileTracker[ip].Count > 0)
                    {
                        foreach (FrameStreamMP6onDevice fs in openFileTracker[ip])
                        {
                            // Only one open file per ip and channel is allowed, so opening here
                            // closes the earlier stream on the same channel. If that channel has
                            // none open and four files are already open for this ip, the oldest
                            // one is closed. Another stream is taken off the list here and closed
                            // after the list locks are released, as closing takes its fileLocker;
                            // this stream's own earlier file is closed at once.
                            if (fs.channel == channel)
                            {
                                if (fs == this)
                                    fs.UnRegisterFile();
                                else
                                    closing = fs;
                                foundFile = true;
                                break;
                            }
                        }

                        // With no match on this channel and four streams open, index 0 is the
                        // oldest, since streams are appended. Example: channels 1 to 4 are open
                        // and channel 5 opens, so the channel 1 stream is closed.
                        if (!foundFile && openFileTracker[ip].Count == 4)
                            closing = openFileTracker[ip][0];
                        // When this stream was the match, UnRegisterFile has already removed it
                        // and closing is null, so Remove(null) changes nothing; likewise when no
                        // stream needs closing.
                        openFileTracker[ip].Remove(closing);
                    }

                    // Appending makes this stream the newest, so it is the last one picked for
                    // eviction.
                    openFileTracker[ip].Add(this);
                }
            }

            // The evicted stream is already off the list; its UnRegisterFile closes its handle and
            // frees its buffer, and its own Remove finds nothing.
            if (closing != null)
                closing.UnRegisterFile();
        }

        /// <summary>
        /// unregister the file as stop using
        /// </summary>
        private void UnRegisterFile()
        {
            HHERR_CODE errCode = HHERR_CODE.HHERR_NOINIT;

            // A disposed stream skips closing and stays in the tracker.
            lock (isDisposed) { if ((bool)isDisposed) return; }

            lock (fileLocker)
            {
                // Close the file
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        errCode = Net.HHNET_CloseFile(fileHandle);
                        if (errCode == HHERR_CODE.HHERR_NOERROR)
                            break;
                        else
                            ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, errCode));
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, errCode, ex));
                    }
                }

                // Zeroed whatever the close outcome, so the next Read, Seek or frame read reopens
                // the file.
                fileHandle = IntPtr.Zero;

                // The finally block clears the pointer even if freeing throws, so the buffer is
                // never freed twice.
                if (fileReadBuf != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(fileReadBuf);
                    }
                    finally
                    {
                        fileReadBuf = IntPtr.Zero;
                    }
                }

            }

            lock (openFileTracker[ip])
            {
                // Removing a stream that is not in the list leaves the list unchanged.
                openFileTracker[ip].Remove(this);
            }
        }

        /// <summary>
        /// forget the device
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Remote streams with a live handle, and temp-mode streams whose local stream is null,
            // go through CloseFile. CloseFile returns at once if isDisposed is already set.
            if ((fileHandle != IntPtr.Zero && !tempFileMode) || (tempFileMode && stream == null))
                CloseFile();
        }
        #endregion work with file

        #region frame getting, seeking, timing

        /// <summary>
        /// get first video frame in the stream
        /// </summary>
        /// <param name="frame">video frame instance from calling procedure</param>
        /// <returns>if first video frame is successfully read</returns>
        public override bool GetFirstVideoFrame(RawFrame frame)
        {
            lock (isDisposed) { if ((bool)isDisposed) return false; }

            // GetNextFrame treats Video as matching any frame whose IsVideo is true, so intra
            // frames also qualify.
            return GetFirstFrame(frame, FrameType.Video);
        }

        /// <summary>
        /// get first frame of specified type ("any" type if stream is ended)
        /// </summary>
        /// <param name="frame">frame instance from calling procedure</param>
        /// <param name="type">type of frame</param>
        /// <returns>if first frame is successfully read</returns>
        public override bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed) { if ((bool)isDisposed) return false; }

            lock (fileLocker)
            {
                // Frames start right after the file header, at the marshalled size of fileHead.
                if (Seek(Marshal.SizeOf(fileHead)))
                    return GetNextFrame(frame, type);

                return false;
            }
        }

        /// <summary>
        /// Get next frame of specified type in stream
        /// </summary>
        /// <param name="frame">frame instance from calling procedure</param>
        /// <param name="type">type of frame</param>
        /// <returns>if next frame is successfully read</returns>
        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed) { if ((bool)isDisposed) return false; }

            // Only MP6Frame instances can be filled; any other RawFrame returns false without
            // reading.
            MP6Frame mp6Frame = frame as MP6Frame;
            if (mp6Frame == null) { return false; }

            // Opens lazily only when the stream is neither open nor has a known length.
            if (!isOpen && fileLength == 0)
                Open();

            if (frameHeadLength == 0)
                frameHeadLength = Marshal.SizeOf(mp6Frame.frameHead);

            //	read frame header and decided frame length compared with total file length
            try
            {
                // FillHead parses at most the basic and extended head, or fewer bytes if the frame
                // read back is shorter.
                int needLength = frameHeadLength + extFrameHeadLength;
                lock (fileLocker)
                {
                    // Frames of other types are skipped until a match, the end of the file or
                    // disposal.
                    while (true)
                    {
                        lock (isDisposed) { if ((bool)isDisposed) return false; }

                        // GetFrameFromDevice advances filePosition past the frame, so the start
                        // offset has to be captured first.
                        long thisPosition = filePosition;

                        // Example: with fileLength 1000 and position 990, any head longer than 10
                        // bytes means no further frame fits.
                        if (fileLength - thisPosition < frameHeadLength)
                            return false;

                        if (!GetFrameFromDevice(out frame_content))
                            return false;

                        if (frame_content.Length < frameHeadLength)
                            return false;

                        mp6Frame.FillHead(frame_content, this, thisPosition, Math.Min(needLength, frame_content.Length));

                        // A head with wrong marker flags, an empty payload, or a size reaching
                        // past the end is treated as the end of valid data. Example: at offset 900
                        // with nByteNum 200 in a 1000-byte file, the read returns false.
                        if (mp6Frame.frameHead.zeroFlag != 0 || mp6Frame.frameHead.oneFlag != 1 || mp6Frame.frameHead.nByteNum < 1 || 		// read past mp6 file
                            thisPosition + mp6Frame.frameHead.nByteNum > fileLength)
                            return false;

                        if (framedata.Length < mp6Frame.frameHead.nByteNum)
                            framedata = new byte[mp6Frame.frameHead.nByteNum];

                        // Any matches every frame, an exact type matches itself, and Video also
                        // matches intra frames through IsVideo.
                        if (type == FrameType.Any || type == frame.Type || (type == FrameType.Video && frame.IsVideo))
                        {
                            // The payload is taken from just after the basic head in the bytes
                            // returned by the device.
                            Array.Copy(frame_content, frameHeadLength, framedata, 0, mp6Frame.frameHead.nByteNum);

                            mp6Frame.Fill(framedata);

                            // The offset is recorded in the base index that GetNearIntraPosition
                            // later looks up by time.
                            RegFramePosition(mp6Frame.Type, mp6Frame.FrameTime, thisPosition);

                            // streamTime follows video frames only, so audio frames leave the
                            // stream clock unchanged.
                            if (mp6Frame.IsVideo)
                                streamTime = mp6Frame.FrameTime;
                            if (firstAudioFrameTimestamp == 0 && frame.Type == FrameType.Audio)
                            {
                                firstAudioFrameTimestamp = mp6Frame.firstAudioFrameTimestamp = mp6Frame.frameHead.nTimestamp;
                                ExtAudioFrameHead = mp6Frame.ExtAudioFrameHead;
                            }
                            return true;
                        }
                        else
                        {
                            // A skipped audio frame still fixes firstAudioFrameTimestamp and
                            // ExtAudioFrameHead when none has been recorded yet.
                            if (firstAudioFrameTimestamp == 0)
                            {
                                if (frame.Type == FrameType.Audio)
                                {
                                    firstAudioFrameTimestamp = mp6Frame.frameHead.nTimestamp;

                                    mp6Frame.Fill(framedata);
                                    ExtAudioFrameHead = mp6Frame.ExtAudioFrameHead;
                                }
                            }
                        }
                    }
                }

            }
            catch (ThreadAbortException tae)
            {
                // A thread abort passes through without wrapping.
                throw tae;
            }
            catch (Exception ex)
            {
                // Other errors are wrapped, naming the cached file in temp mode or the remote path
                // otherwise.
                throw new ReadingNextFrameException(ip, (tempFileMode) ? tempFileName : FileFullName, ex);
            }
        }

        /// <summary>
        /// Seeking in stream on specified position and get next frame
        /// </summary>
        /// <param name="position">wanted position in bytes from stream begin</param>
        /// <param name="frame">frame instance from calling procedure</param>
        /// <returns>if next frame after seek is successfully read</returns>
        public override bool GetFrame(long position, RawFrame frame)
        {
            // Open, Seek and the read all run under one lock, so no other thread can move
            // filePosition between the seek and the read.
            lock (fileLocker)
            {
                if (!isOpen)
                    Open();

                if (Seek(position))
                    return GetNextFrame(frame);
                else
                    return false;
            }
        }

        /// <summary>
        /// Seeking time in source and takes position of first key frame with time greater or equal wanted
        /// Use algorithm of linear interpolation
        /// </summary>
        /// <param name="wantedTime"></param>
        /// <returns></returns>
        protected override DateTime SeekTime(DateTime wantedTime)
        {
            lock (isDisposed) { if ((bool)isDisposed) return DateTime.MinValue; }

            // Holds the time of the last frame parsed, of any type; every early return passes it
            // back as the result.
            DateTime keyFrameTime = DateTime.MinValue;
            // Latest intra frame time seen during the search; returned when reading fails after an
            // earlier key frame has been seen.
            DateTime nextVideoFrameTime = DateTime.MinValue;
            MP6Frame frame = new MP6Frame();
            // Set once an intra frame before wantedTime has been read, so the search stops
            // stepping back and reads forward to the next key frame.
            bool lastframe = false;

            if (!isOpen)
                Open();

            lock (fileLocker)
            {
                // The caller's position is restored in the finally block, so the search does not
                // disturb normal reading.
                long currentPos = filePosition;

                try
                {
                    if (frameHeadLength == 0)
                        frameHeadLength = Marshal.SizeOf(frame.frameHead);

                    // frame_content and frame_length belong to the base; they are grown to hold at
                    // least a head.
                    if (frameHeadLength > frame_length)
                    {
                        frame_length = frameHeadLength;
                        frame_content = new byte[frame_length];
                    }

                    // Times at or before the start return the first frame time without reading
                    // anything.
                    if (wantedTime <= firstFrameTime)
                    {
                        return firstFrameTime;
                    }

                    int needLength = frameHeadLength + extFrameHeadLength;

                    // as file can have different bitrate and frame size, we cannot follow fixed rules
                    int frameByteSample = (int)((double)fileLength / (lastFrameTime - fileTime).TotalSeconds);

                    // Aims one second before the wanted time. Example: with 1000 bytes per second
                    // and a wanted time 60 seconds in, the search starts at byte 59,000.
                    int seekTo = frameByteSample * ((int)(wantedTime - fileTime).TotalSeconds - 1);

                    // Clamped to the range from 16 up to one second before the file end, so the
                    // first read stays inside the file.
                    if (seekTo < 16)
                        seekTo = 16;
                    else
                        if (seekTo > fileLength - frameByteSample)
                            seekTo = (int)fileLength - frameByteSample;

                    if (!Seek(seekTo))
                        return keyFrameTime;

                    long position = filePosition;

                    // Steps back one second's worth of bytes until an intra frame before
                    // wantedTime is seen, then reads forward to the first intra frame at or after
                    // it.
                    while (true)
                    {
                        while (true)
                        {
                            if (GetFrameFromDevice(out frame_content))
                                break;

                            // Reading failed after an earlier key frame was seen, so the latest
                            // key frame found is returned when the wanted time lies beyond it.
                            if (lastframe && wantedTime > nextVideoFrameTime)
                            {
                                return nextVideoFrameTime;
                            }

                            if (!lastframe)
                            {
                                // Already at the floor of 16 bytes, so stepping back further is
                                // impossible and the last parsed time is returned.
                                if (seekTo == 16)
                                {
                                    return keyFrameTime;
                                }

                                seekTo -= frameByteSample;

                                if (seekTo < 16)
                                    seekTo = 16;

                                if (!Seek(seekTo))
                                    return keyFrameTime;
                            }
                        }

                        frame.FillHead(frame_content, this, position, Math.Min(needLength, frame_content.Length));

                        if (frame.frameHead.zeroFlag != 0 || frame.frameHead.oneFlag != 1 || frame.frameHead.nByteNum < 1 || 		// read past mp6 file
                            position + frame.frameHead.nByteNum > fileLength)
                            return keyFrameTime;

                        // Registered at filePosition minus the bytes just read, which is the start
                        // of this frame.
                        RegFramePosition(frame.Type, frame.FrameTime, filePosition - frame_content.Length);

                        keyFrameTime = frame.FrameTime;

                        if (frame.Type == FrameType.IntraVideo && frame.FrameTime > nextVideoFrameTime)
                            nextVideoFrameTime = frame.FrameTime;

                        // A key frame after the wanted time either ends the search, when an
                        // earlier key frame was already seen, or moves the search back one more
                        // second.
                        if (frame.Type == FrameType.IntraVideo && frame.FrameTime > wantedTime)
                        {
                            lastIntraVideoFrameTime = frame.FrameTime;

                            if (lastframe && wantedTime > firstFrameTime)
                            {
                                return keyFrameTime;
                            }

                            if (!lastframe)
                            {
                                if (seekTo == 16)
                                {
                                    return keyFrameTime;
                                }

                                seekTo = seekTo - frameByteSample;

                                if (seekTo < 16)
                                {
                                    seekTo = 16;
                                }

                                if (!Seek(seekTo))
                                    return keyFrameTime;
                            }
                        }

                        // files have key frame at wanted time
                        if (frame.Type == FrameType.IntraVideo && frame.FrameTime == wantedTime)
                        {
                            lastIntraVideoFrameTime = frame.FrameTime;

                            return keyFrameTime;
                        }

                        // A key frame before the wanted time switches the search to reading
                        // forward.
                        if (frame.Type == FrameType.IntraVideo && frame.FrameTime < wantedTime)
                        {
                            lastframe = true;
                        }

                        lock (isDisposed) { if ((bool)isDisposed) return DateTime.MinValue; }
                    }
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    throw new SeekTimeInFrameStreamException(ip, (tempFileMode) ? tempFileName : FileFullName, ex);
                }
                finally
                {
                    // The frame is disposed and the caller's position restored on every exit; seek
                    // errors here are published instead of replacing the result.
                    frame.Dispose();

                    try
                    {
                        Seek(currentPos);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                }
            }
        }

        /// <summary>
        /// takes statistic information about info-frames in the mp6 file
        /// if frameStatistic field is null, lock the file stream and read all content.
        /// in other time uses frameStatistic filled in previous time as results.
        /// </summary>
        /// <returns>audio and video info-frames collection of the mp6 file</returns>
        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            lock (isDisposed) { if ((bool)isDisposed) return null; }

            if (!isOpen)
                Open();

            // Nothing is readable, so null is returned rather than an empty list.
            if ((fileHandle == IntPtr.Zero && !tempFileMode) || (tempFileMode && stream == null))
                return null;

            // The full scan runs once; later calls return the same list object.
            if (frameStatistic == null)
            {
                lock (fileLocker)
                {
                    //saving prior file position
                    long oldPos = filePosition;

                    // Scanning starts at the first frame after the header, and the finally block
                    // restores the old position.
                    if (!Seek(firstFramePosition))
                        return null;

                    frameStatistic = new List<FrameStatisticItem>();

                    MP6Frame frame = new MP6Frame();

                    try
                    {
                        // Size of HV_FRAME_HEAD, used as the payload offset when the first audio
                        // frame is copied.
                        int frameLength = Marshal.SizeOf(typeof(HV_FRAME_HEAD));
                        long posStart, posEnd;
                        posStart = filePosition;

                        while (GetFrameFromDevice(out frame_content))
                        {
                            bool eof;
                            // The scan also stops when the client reports end of file or
                            // HHERR_NOINIT.
                            HHERR_CODE errCode = Net.HHNET_EofFile(fileHandle, out eof);
                            if (eof || errCode == HHERR_CODE.HHERR_NOINIT)
                                break;

                            frame.FillHead(frame_content, this, posStart, -1);

                            // Records the audio timestamp and extended head from the first audio
                            // frame met, if Open did not already find one.
                            if (firstAudioFrameTimestamp == 0 && frame.Type == FrameType.Audio)
                            {
                                firstAudioFrameTimestamp = frame.frameHead.nTimestamp;

                                if (framedata.Length < frame.frameHead.nByteNum)
                                    framedata = new byte[frame.frameHead.nByteNum];

                                Array.Copy(frame_content, frameLength, framedata, 0, frame.frameHead.nByteNum);

                                frame.Fill(framedata);
                                ExtAudioFrameHead = frame.ExtAudioFrameHead;
                            }

                            // Every frame's offset goes into the base index, which
                            // GetNearIntraPosition uses.
                            RegFramePosition(frame.Type, frame.FrameTime, posStart);

                            frameStatistic.Add(new FrameStatisticItem(frame.Type, frame.FrameTime, (int)posStart, frame.Frame_Length, 0, ""));

                            // A frame with an empty payload ends the scan after it is listed.
                            if (frame.frameHead.nByteNum == 0)
                                break;

                            // The next frame starts where this read left filePosition.
                            posStart = filePosition;

                            lock (isDisposed) { if ((bool)isDisposed) return null; }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // The list is reset to null so the next call scans again; the abort is
                        // raised again at the end of this catch.
                        frameStatistic = null;
                    }
                    catch (Exception ex)
                    {
                        // A failed scan leaves no partial list cached before the error is wrapped.
                        frameStatistic = null;
                        throw new FrameStatisticUpdateException(ip, (tempFileMode) ? tempFileName : FileFullName, ex);
                    }
                    finally
                    {
                        frame.Dispose();
                        // The caller's reading position is restored on every path.
                        Seek(oldPos);
                    }
                }
            }

            return frameStatistic;
        }

        /// <summary>
        /// Get position in mp6 source (path or byte array) of intra video frame (key frame) nearest to wanted time
        /// </summary>
        /// <param name="wantedTime"></param>
        /// <param name="type">if you need key frame nearest to wanted time or only that previous incident</param>
        /// <returns>time of key frame in the stream</returns>
        public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
        {
            lock (isDisposed) { if ((bool)isDisposed) return -1; }

            if (!isOpen)
                Open();

            // -1 means no position could be found; it is also returned when there is no source to
            // read.
            if (!tempFileMode && (FileFullName == null || FileFullName == ""))
                return -1;
            else
                if (tempFileMode && stream == null)
                    return -1;

            // wanted time is lees than src begin
            if (wantedTime <= firstFrameTime)
                if (type != PositionSeekType.Previous)
                    return intraVideoFramesPositions[firstFrameTime];
                else
                    return -1;

            // wanted time is exceeding src lastKeyFrameTime
            if (lastKeyFrameTime != DateTime.MinValue &&
                wantedTime > lastKeyFrameTime && type != PositionSeekType.Precise)
                return intraVideoFramesPositions[lastKeyFrameTime];

            // Past the last video frame, non-Precise requests get the final key frame. Its time is
            // found once through SeekTime and cached in lastKeyFrameTime.
            if (wantedTime > lastFrameTime && type != PositionSeekType.Precise)
            {
                if (lastKeyFrameTime == DateTime.MinValue)
                    lastKeyFrameTime = SeekTime(lastFrameTime);

                return intraVideoFramesPositions[lastKeyFrameTime];
            }

            // Precise requests never go beyond the last frame.
            if (type == PositionSeekType.Precise && wantedTime > lastFrameTime)
                return -1;

            // Stays MinValue when no key frame qualifies, which leads to -1 below.
            DateTime nearestIntraIruFrameTime = DateTime.MinValue;

            if (!isIntraVideoFramesPositionCompleted &&
                lastIntraVideoFrameTime < wantedTime)
            // positions of ivfs dictionary are filled only on GetFrameStatistic
            // and SeekTime. so we cannot use in this case dictionary functionality
            {
                // Only the side effects are used: SeekTime fills intraVideoFramesPositions and
                // sets lastIntraVideoFrameTime to the key frame it stopped at.
                SeekTime(wantedTime);

                lock (isDisposed) { if ((bool)isDisposed) return -1; }

                // The loop keeps the last key seen before the first one at or after wantedTime,
                // which gives the previous key frame when the keys enumerate in ascending order.
                if (lastIntraVideoFrameTime != DateTime.MinValue)
                {
                    //we need to change result (especially for PositionSeekType.Previous)
                    if (type == PositionSeekType.Previous && lastIntraVideoFrameTime > wantedTime && intraVideoFramesPositions.Count > 1)
                    {
                        foreach (DateTime item in intraVideoFramesPositions.Keys)
                        {
                            if (item >= wantedTime)
                                break;

                            nearestIntraIruFrameTime = item;
                        }
                    }
                    else
                        nearestIntraIruFrameTime = lastIntraVideoFrameTime;
                }
            }
            else // if ivf list completeness
            {
                // if type == Next search the next nearest time
                // if type == Previous we use the previous nearest time
                foreach (DateTime item in intraVideoFramesPositions.Keys)
                {
                    // Example: with keys at 10 s, 20 s and 30 s and a wanted time of 25 s,
                    // Previous gives 20 s and the other types give 30 s. A wanted time past every
                    // key gives the last key for all types.
                    if (item >= wantedTime)
                    {
                        if (type == PositionSeekType.Previous)
                            break;

                        nearestIntraIruFrameTime = item;
                        break;
                    }

                    nearestIntraIruFrameTime = item;
                }

            }

            // Precise rejects key frames earlier than wantedTime, so it only ever answers with one
            // at or after it.
            if (nearestIntraIruFrameTime == DateTime.MinValue ||
                (type == PositionSeekType.Precise && nearestIntraIruFrameTime < wantedTime))
                return -1;
            else
                return intraVideoFramesPositions[nearestIntraIruFrameTime];
        }

        /// <summary>
        /// Find last frame time in the file based on file length - time of last frame is before file end at 10000 bytes.
        /// </summary>
        private bool FindLastVideoFrame()
        {
            lock (isDisposed) { if ((bool)isDisposed) return false; }

            // Start of the scan window: 10000 bytes before the end, or 0 for files of 10000 bytes
            // or less.
            int seekTo = 0;
            // Upper bound for each widened pass. The first pass reads to the end, and later passes
            // stop once they move past the previous window's start.
            int seekToPrior = int.MaxValue;
            bool videoFound = false;
            DateTime lastVideoFrameTimeTemp = DateTime.MinValue;
            MP6Frame frame = new MP6Frame();

            lock (fileLocker)
            {
                // The scan needs an open remote handle and a usable length; otherwise only true is
                // returned.
                if (fileHandle != IntPtr.Zero && fileLength != -1)
                {
                    long currentPos = filePosition;

                    try
                    {
                        // Example: a 50,000-byte file is first scanned from 40,000; if no video
                        // frame turns up, the next passes start at 38,000, 36,000 and so on down
                        // to 0.
                        if (fileLength > 10000)
                            seekTo = (int)(fileLength - 10000);

                        if (!Seek(seekTo))
                            return false;

                        int needLength = frameHeadLength + extFrameHeadLength;

                        while (true)
                        {
                            while (GetFrameFromDevice(out frame_content))
                            {
                                // The frame's start offset is where reading stood before this
                                // frame was read.
                                frame.FillHead(frame_content, this, filePosition - frame_content.Length, Math.Min(needLength, frame_content.Length));

                                if (frame.frameHead.zeroFlag != 0 || frame.frameHead.oneFlag != 1 || frame.frameHead.nByteNum < 1 || 		// read past mp6 file
                                    currentPos + frame.frameHead.nByteNum > fileLength)
                                    return false;

                                RegFramePosition(frame.Type, frame.FrameTime, filePosition - frame_content.Length);

                                // Keeps the latest intra frame time for GetNearIntraPosition.
                                if (frame.Type == FrameType.IntraVideo && frame.FrameTime > lastKeyFrameTime)
                                {
                                    lastKeyFrameTime = frame.FrameTime;
                                }

                                // file have any video frames
                                if (frame.IsVideo)
                                {
                                    // Holds the last video frame read in file order, which becomes
                                    // lastFrameTime.
                                    videoFound = true;
                                    lastVideoFrameTimeTemp = frame.FrameTime;
                                }

                                lock (isDisposed) { if ((bool)isDisposed) return false; }

                                // The part past the previous window's start was already scanned,
                                // so this pass ends there.
                                if (seekToPrior < filePosition)
                                    break;
                            }

                            // Stops once any video frame is found, or after the pass that began at
                            // offset 0.
                            if (videoFound || seekTo == 0)
                                break;

                            seekToPrior = seekTo;
                            seekTo -= 2000;

                            if (seekTo < 0)
                                seekTo = 0;

                            if (!Seek(seekTo))
                                return false;

                            lock (isDisposed) { if ((bool)isDisposed) return false; }
                        }
                    }
                    finally
                    {
                        // Set on every exit, including early returns, and left as MinValue when no
                        // video frame was found.
                        lastFrameTime = lastVideoFrameTimeTemp;
                        try
                        {
                            Seek(currentPos);
                        }
                        catch
                        { }
                    }
                }
            }

            // Returns true also when no scan ran because no handle was open.
            return true;
        }

        #endregion frame getting, seeking

        #region loading file

        /// <summary>
        /// <para>Save mp6 file on device to a local file</para>
        /// <para>mp6 file on device could be physically edited on device itself (cuted...)</para>
        /// </summary>
        /// <param name="destPath">mp6file that must be created</param>
        public override void SaveFile(string destPath, string typeSuffix)
        {
            lock (isDisposed) { if ((bool)isDisposed) return; }

            // cancelSave is a boxed bool used both as lock and flag. The flags are reset, and
            // backedFileList starts empty so that only this copy's output can be erased.
            lock (cancelSave)
            {
                cancelSave = false;
                eraseCopied = false;

                isSavingFileNow = true;
                backedFileList.Clear();
            }

            HHERR_CODE errCode = HHERR_CODE.HHERR_NOERROR;

            FileStream destFile = null;
            int prePosition = 0;
            bool isAvailable = false;

            try
            {
                lock (fileLocker)
                {
                    // With no open handle, this call opens the remote file itself. isAvailable
                    // records that, so the finally block unregisters it again.
                    if (fileHandle == IntPtr.Zero)
                    {
                        tempFileMode = false;
                        isAvailable = true;

                        Open();
                    }

                    // lastFrameTime is needed for the destination file's write and access times.
                    if (lastFrameTime == DateTime.MinValue)
                        FindLastVideoFrame();
                }

                // Example: with typeSuffix -b, a name of 12_31_59.264 becomes 12-31-59-b.264,
                // appended straight to destPath, so destPath must end with a separator.
                destPath += FileName.Replace("_", "-").Replace(".264", typeSuffix + ".264");
                DirectoryInfo isloc = new DirectoryInfo(Path.GetDirectoryName(destPath));
                if (!isloc.Exists)
                    isloc.Create();

                long freeSpace;
                long totalFreeSpace, freeSpaceForCurrentUser;

                Peldatro.FSTools.GetDirFreeSpace(isloc.FullName, out freeSpace, out totalFreeSpace, out freeSpaceForCurrentUser);

                // Example: a 100 MB source needs at least 200 MB free on the destination drive, or
                // the copy is refused before anything is written.
                if (freeSpace < 2 * fileLength)
                    throw new NotEnoughSpaceOnDriveException(ip, FileFullName, freeSpace);

                uint remainLength = (uint)fileLength;
                // Copies in 256 KB chunks. Example: a 614,400-byte file is read as 262,144, then
                // 262,144, then 90,112 bytes, and remainLength reaching 0 ends the loop.
                uint mustReadLength = 256 * 1024;	// 256 kbytes

                if (remainLength < mustReadLength)
                    mustReadLength = remainLength;

                byte[] readData = null;
                bool llast = false;

                lock (fileLocker)
                {
                    // FileMode.Create overwrites any existing file; FileShare.Read lets others
                    // read it while it is written.
                    destFile = new FileStream(destPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

                    // Recorded before writing, so a cancelled or failed copy can still be erased
                    // when eraseCopied is set.
                    backedFileList.Add(destPath);

                    // The current position is saved for the finally block, and copying starts at
                    // byte 0.
                    prePosition = (int)filePosition;
                    Seek(0);

                    // read stream from source
                    while (!llast)
                    {
                        // Cancellation is checked before each chunk. It clears the flag and stops,
                        // leaving the partial file unless eraseCopied removes it.
                        lock (cancelSave)
                        {
                            if ((bool)cancelSave)
                            {
                                cancelSave = false;
                                break;
                            }
                        }

                        // The error code reported is the one from the previous end-of-file query,
                        // which is HHERR_NOERROR on the first chunk.
                        if (!Read(mustReadLength, out readData))
                        {
                            throw new RemoteFileReadException(ip, FileFullName, errCode);
                        }

                        destFile.Write(readData, 0, readData.Length);

                        remainLength -= mustReadLength;

                        if (remainLength < mustReadLength)
                            mustReadLength = remainLength;


                        // The copy also ends when the client reports end of file before
                        // remainLength reaches 0.
                        errCode = Net.HHNET_EofFile(fileHandle, out llast);
                        if (errCode != HHERR_CODE.HHERR_NOERROR)
                        {
                            throw new RemoteFileReadException(ip, FileFullName, errCode);
                        }

                        if (remainLength == 0)
                            llast = true;

                        if (savingProgressHandler != null)
                        {
                            // Example: after the first 262,144 bytes of a 614,400-byte file,
                            // progress is about 42.
                            float prog = ((float)(fileLength - remainLength) / (float)fileLength) * 100;
                            savingProgressHandler((int)prog);
                        }

                        destFile.Flush();
                    }
                }

                // close temp file
                destFile.Close();
                destFile = null;

                FileInfo dstFileInfo = new FileInfo(destPath);
                // The copy carries the recording's start as its creation time and the later of
                // start and last video frame as its write and access times.
                dstFileInfo.CreationTime = fileTime;
                dstFileInfo.LastWriteTime = lastFrameTime > fileTime ? lastFrameTime : fileTime;
                dstFileInfo.LastAccessTime = lastFrameTime > fileTime ? lastFrameTime : fileTime;
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ex)
            {
                // A not-enough-space error passes through unwrapped, so callers can tell it apart
                // from copy failures.
                if (ex is NotEnoughSpaceOnDriveException)
                {
                    throw ex;
                }

                throw new FrameStreamToFileException(ip, FileFullName, destPath, ex);
            }
            finally
            {
                try
                {
                    // The nested finally sets filePosition even if seeking back throws.
                    Seek(prePosition);
                }
                finally
                {
                    filePosition = prePosition;

                    try
                    {
                        // Closes the handle only when this call opened it; errors while closing
                        // are ignored.
                        if (isAvailable)
                            UnRegisterFile();

                        if (destFile != null)
                        {
                            destFile.Close();
                            destFile = null;
                        }
                    }
                    catch
                    {
                    }

                    // Every file recorded for this copy is deleted, ignoring failures for each
                    // file.
                    if (eraseCopied)
                    {
                        foreach (String backedFile in backedFileList)
                        {
                            try
                            {
                                if (File.Exists(backedFile))
                                    File.Delete(backedFile);
                            }
                            catch
                            {
                            }
                        }

                        backedFileList.Clear();
                    }

                }

                // Cleared last, after cleanup, so the flag stays set for the whole save.
                isSavingFileNow = false;
            }
        }
        #endregion loading file

        #region get bytes from MP6 file

        /// <summary>
        /// Read bytes from opened file
        /// </summary>
        /// <param name="length">reading bytes length</param>
        /// <param name="readData">takes byte array gotten from opened file</param>
        /// <returns>if operation successfully executed</returns>
        private bool Read(uint length, out byte[] readData)
        {
            lock (isDisposed) { if ((bool)isDisposed) { readData = null; return false; } }

            readData = null;

            // Starting at RESTARTNEED makes the loop below run at least once.
            HHERR_CODE errCode = HHERR_CODE.HHERR_RESTARTNEED;

            if (!tempFileMode)
            {
                try
                {
                    // Opens lazily; this also runs after CloseAllFiles or an eviction has cleared
                    // the handle.
                    if (fileHandle == IntPtr.Zero)
                        OpenFile();

                    // Each restart, not-found or pending code reopens the file and tries again
                    // with no attempt limit; only another code or disposal ends the loop.
                    while (errCode == HHERR_CODE.HHERR_RESTARTNEED)
                    {
                        lock (isDisposed) { if ((bool)isDisposed) return false; }

                        errCode = Net.HHNET_ReadFile(fileHandle, length, 1, out readData);

                        if (errCode == HHERR_CODE.HHERR_RESTARTNEED ||
                            errCode == HHERR_CODE.HHERR_FILENOTFOUND ||
                            errCode == HHERR_CODE.HHERR_FILEPENDING)
                        {
                            lock (isDisposed) { if ((bool)isDisposed) return false; }

                            ReOpenFile();

                            continue;
                        }
                    }

                    if (errCode != HHERR_CODE.HHERR_NOERROR)
                        return false;

                    // A short read returns false and leaves filePosition unchanged.
                    if (readData.Length != length)
                        return false;

                    // Only a full read advances the position, by exactly the requested length.
                    filePosition += length;
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    throw new RemoteFileReadException(ip, FileFullName, errCode, ex);
                }
            }
            else
                try
                {
                    if (stream == null)
                        OpenFile();

                    readData = new byte[length];
                    int readen = stream.Read(readData, 0, (int)length);

                    // A short local read, such as one at the end of the cached file, returns
                    // false.
                    if (readen < length)
                        return false;

                    // The reader moves to the end of the access list, so StoreFileInTemp evicts
                    // the least recently read cached stream first.
                    if (fileAccessTimes.Contains(this))
                    {
                        fileAccessTimes.Remove(this);
                        fileAccessTimes.Add(this);
                    }

                    filePosition = stream.Position;
                }
                catch (ThreadAbortException)
                {
                    // The abort is raised again at the end of this catch, so the false return
                    // below is never reached.
                    readData = null;
                }
                catch (Exception ex)
                {
                    readData = null;
                    throw new LocalFileReadException(tempFileName, ex);
                }

            
            if (readData == null)
                return false;

            return true;
        }

        /// <summary>
        /// Seek in local/remote mp6 file
        /// </summary>
        /// <param name="position">media file position where to seek</param>
        /// <returns>if operation successfully done</returns>
        private bool Seek(long position)
        {
            lock (isDisposed) { if ((bool)isDisposed) return false; }

            HHERR_CODE errCode = HHERR_CODE.HHERR_RESTARTNEED;

            if (!tempFileMode)
            {
                try
                {
                    if (fileHandle == IntPtr.Zero)
                        OpenFile();

                    // Up to three attempts for any failure code; the reopen codes also reopen the
                    // file before the next try.
                    for (int i = 0; i < 3; i++)
                    {
                        errCode = Net.HHNET_SeekFile(fileHandle, (int)position, (int)HH_SEEK_TYPE.HH_SEEK_SET); // wSeekType   FILE_BEGIN 0 

                        if (errCode == HHERR_CODE.HHERR_RESTARTNEED ||
                            errCode == HHERR_CODE.HHERR_FILENOTFOUND ||
                            errCode == HHERR_CODE.HHERR_FILEPENDING)
                        {
                            lock (isDisposed) { if ((bool)isDisposed) return false; }

                            ReOpenFile();

                            continue;
                        }

                        if (errCode == HHERR_CODE.HHERR_NOERROR)
                            break;
                    }

                    // Failing all three attempts throws, so callers see false only on disposal.
                    if (errCode != HHERR_CODE.HHERR_NOERROR)
                        throw new RemoteFileSeekException(ip, FileFullName, errCode);

                    // filePosition changes only after the device confirms the seek.
                    filePosition = position;

                    return true;
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    // An exception already of this type is not wrapped a second time.
                    if (ex is RemoteFileSeekException)
                        throw ex;

                    throw new RemoteFileSeekException(ip, FileFullName, errCode, ex);
                }
            }
            else
                try
                {
                    if (stream == null)
                        OpenFile();

                    // FileStream.Seek returns the new absolute position, which becomes
                    // filePosition.
                    filePosition = stream.Seek(position, SeekOrigin.Begin);
                    return true;
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    throw new LocalFileSeekException(tempFileName, ex);
                }
        }

        /// <summary>
        /// Get frame from Remote FTP server
        /// </summary>
        /// <param name="frame">frame instance from calling procedure</param>
        /// <returns>if frame successfully readen</returns>
        private bool GetFrameFromDevice(out byte[] frame)
        {
            frame = null;

            lock (isDisposed) { if ((bool)isDisposed) return false; }

            HHERR_CODE errCode = HHERR_CODE.HHERR_RESTARTNEED;

            try
            {
                // The buffer can be missing while a handle exists, for example after a failed
                // free, so either one triggers a reopen.
                if (fileHandle == IntPtr.Zero || fileReadBuf == IntPtr.Zero)
                    OpenFile();

                while (errCode == HHERR_CODE.HHERR_RESTARTNEED)
                {
                    // The client reads the next frame through fileReadBuf, returns its bytes and
                    // advances filePosition by ref; it also receives fileLength.
                    errCode = Net.HHNET_ReadNextFrame(fileHandle, fileReadBuf, out frame, ref this.filePosition, (int)fileLength);	// get data from socket then copy to buffer

                    if (errCode == HHERR_CODE.HHERR_RESTARTNEED ||
                        errCode == HHERR_CODE.HHERR_FILENOTFOUND ||
                        errCode == HHERR_CODE.HHERR_FILEPENDING)
                    {
                        lock (isDisposed) { if ((bool)isDisposed) return false; }

                        ReOpenFile();

                        continue;
                    }

                    // Any other code ends reading with false; the existing note links this to end
                    // of file on the server.
                    if (errCode != HHERR_CODE.HHERR_NOERROR)		// end of file on remote server
                    {
                        frame = null;
                        return false;
                    }
                }

                // An empty frame also counts as no frame.
                if (frame == null || frame.Length == 0)
                    return false;
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ex)
            {
                frame = null;
                throw new RemoteFileFrameReadException(ip, FileFullName, errCode, ex);
            }

            return true;
        }

        private void StoreFileInTemp()
        {
            lock (isDisposed) { if ((bool)isDisposed) return; }

            // Cache layout is ip, channel, day, then the file name, which matches the three folder
            // levels that CloseFile prunes.
            string tempContname = ip.ToString() + @"\" +
                                    channel.ToString() + @"\" +
                                    fileTime.ToString("yyyy-MM-dd") + @"\" +
                                    FileName;

            bool needSave = true;

            // An existing copy of the same length is reused. hasCreatedTemp stays false, so
            // closing this stream will not delete it.
            if (File.Exists(storageDir + tempContname))
            {
                FileInfo fi = new FileInfo(storageDir + tempContname);

                if (fi.Length == fileLength)
                    needSave = false;
            }

            if (needSave)
            {
                long bytes, bytesDir, bytesPerUser;
                Peldatro.FSTools.GetDirFreeSpace(Path.GetTempPath(), out bytes, out bytesDir, out bytesPerUser);

                // Evicts cached streams oldest first until twice the file size is free. CloseFile
                // removes each one from the list, so the loop ends once the list is empty.
                while (bytes < 2 * fileLength)
                {
                    if (fileAccessTimes.Count > 0)
                    {
                        fileAccessTimes[0].CloseFile();
                        Peldatro.FSTools.GetDirFreeSpace(storageDir, out bytes, out bytesDir, out bytesPerUser);
                    }
                    else
                        break;
                }

                // SaveFile reads the whole remote file and writes the local copy.
                SaveFile(storageDir + tempContname, "");
                hasCreatedTemp = true;
            }

            tempFileName = storageDir + tempContname;

            // FileShare.ReadWrite lets other cached streams on the same path open it alongside
            // this one.
            stream = new FileStream(tempFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The local stream is positioned where the remote reading stood.
            stream.Seek(this.filePosition, SeekOrigin.Begin);

            lock (fileAccessTimes)
            {
                // This stream joins the access list as the most recent.
                fileAccessTimes.Add(this);
            }
        }

        #endregion get bytes from MP6 file

        #endregion methods
    }
}
