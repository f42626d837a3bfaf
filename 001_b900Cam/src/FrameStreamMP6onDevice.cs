/*
 * Reads a recorded MP6 file that lives on a remote device and serves its header, frames, key-frame
 * positions and byte copies to the FrameStreamMP6 base. Open reads the file header, then reads
 * frames at the start and near the end of the file to set the first video timestamp, the first
 * audio data and the last frame time. All device I/O goes through Read, Seek and
 * GetFrameFromDevice, which open the remote handle lazily and call ReOpenFile after timeout,
 * broken-connection or busy errors. Static state is shared by every instance: a tracker keeps at
 * most four registered handles per ip value, and an access-ordered list picks which local temp
 * copies to close when disk space runs short. Almost every method first checks isDisposed and
 * takes fileLocker, and the scanning methods put the read position back when they finish.
 */
using Peldatro.DirectShowFilter;
using System;
using System.Collections.Generic;
using Peldatro.RecordFileStream;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.BSeries.CamSettings;
using Peldatro.CameraStream;
using Peldatro.Camera;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;

namespace b900Cam
{
    /// <summary>
    /// The remote handle, the read buffer, the local copy and the scan results are per instance,
    /// while openFileTracker, fileAccessTimes and storageDir are static and shared by every
    /// instance in the process.
    /// </summary>
    public class FrameStreamMP6onDevice : FrameStreamMP6
    {
        /// <summary>
        /// Appended to the system temp path in the constructor when no storage root is set yet; the
        /// trailing backslash lets the ip/channel/date subpaths be concatenated straight after it.
        /// </summary>
        const string storageDirSuffix = "Peldatro\\";
        /// <summary>
        /// Starts at one byte and is replaced only when a frame payload (nByteNum) is larger, so it
        /// grows to the largest payload seen so far and is then reused for later frames.
        /// </summary>
        private byte[] framedata = new byte[1];
        /// <summary>
        /// IntPtr.Zero means no remote handle is open; Read, Seek and GetFrameFromDevice call
        /// OpenFile when they find it zero, and UnRegisterFile sets it back to zero.
        /// </summary>
        private IntPtr fileHandle = IntPtr.Zero;
        /// <summary>
        /// Unmanaged 262144-byte buffer that OpenFile allocates outside temp mode and hands to
        /// HHNET_ReadNextFrame; UnRegisterFile frees it and zeroes the pointer, and
        /// GetFrameFromDevice reopens the file when it is zero.
        /// </summary>
        private IntPtr fileReadBuf;
        /// <summary>
        /// Selects the access path in Read, Seek, OpenFile, CloseFile and the null checks: false
        /// reads through the remote handle, true reads the local copy through stream.
        /// </summary>
        private bool tempFileMode = false;
        /// <summary>
        /// Guards the handle, the buffer, filePosition and the local stream; because C# locks are
        /// re-entrant, nested paths such as Open to OpenFile to Seek can take it again on the same
        /// thread.
        /// </summary>
        private object fileLocker = new object();
        /// <summary>
        /// Latest full video frame time found by FindLastVideoFrame, or MinValue while unknown;
        /// GetNearIntraPosition uses it as a key into intraVideoFramesPositions and fills it
        /// through SeekTime when it is still MinValue.
        /// </summary>
        private DateTime lastKeyFrameTime = DateTime.MinValue;


        /// <summary>
        /// Copies the connection values from cstr, derives the start time from the path so
        /// firstFrameTime begins at the file's start, and makes sure the static collections and the
        /// storage root exist before any file work happens.
        /// </summary>
        public FrameStreamMP6onDevice(VideoSource.ConString cstr, string devName, string fileName)
        {
            filePath = fileName;
            deviceName = devName;
            ip = cstr.ip;
            channel = (int)cstr.channel;
            login = cstr.login;
            pass = cstr.password;
            port = cstr.port;
            // Must come after filePath is assigned, because ParseFileName reads FileFullName and
            // FileName, and both properties are computed from filePath.
            ParseFileName();
            firstFrameTime = fileTime;

            // These static collections are created by the first instance and then shared by every
            // later one, so an instance never replaces another instance's tracker or access list.
            if (openFileTracker == null) openFileTracker = new Dictionary<string, List<FrameStreamMP6onDevice>>();
            if (fileAccessTimes == null) fileAccessTimes = new List<FrameStreamMP6onDevice>();

            // storageDir is static, so the temp-path default is set only while it is still null or
            // empty and stays fixed for every later instance.
            if (storageDir == null || storageDir == "") storageDir = System.IO.Path.GetTempPath() + storageDirSuffix;
        }

        #region FrameStream override
        /// <summary>
        /// Builds fileTime from two parts of the path: the date folder at index 3 of the
        /// backslash-split path, parsed as yyyy-MM-dd, and the file name before its first dot,
        /// parsed as HH_mm_ss. Each part is parsed with the current thread culture.
        /// </summary>
        override protected void ParseFileName()
        {
            string[] FileNameParts = FileFullName.Split('\\');
            try
            {
                fileTime = DateTime.ParseExact(FileNameParts[3], "yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception lException)
            {
                // Any parse failure, including an index error when the path has fewer than four
                // segments, is rethrown as FileTimeParsingException carrying the full path.
                throw new FileTimeParsingException(FileFullName, lException);
            }

            // Only the part before the first dot is kept, so extra dotted suffixes never reach the
            // time parser.
            string FileTimePart = FileName.Split('.')[0];
            // Anything after the eighth character is dropped, so a name such as 08_15_30x1 is
            // parsed as 08_15_30.
            if (FileTimePart.Length > 8)
                FileTimePart = FileTimePart.Substring(0, 8);

            DateTime tempTime = DateTime.MinValue;
            try
            {
                // ParseExact with only a time pattern still yields a full DateTime; only its hour,
                // minute and second are used below.
                tempTime = DateTime.ParseExact(FileTimePart, "HH_mm_ss", System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception lException)
            {
                throw new FileTimeParsingException(FileFullName, lException);
            }

            // Adds the parsed time of day to the midnight date taken from the folder; for example
            // 13_05_20 moves the date forward by 13 hours, 5 minutes and 20 seconds.
            fileTime = fileTime.AddHours(tempTime.Hour).AddMinutes(tempTime.Minute).AddSeconds(tempTime.Second);
        }


        /// <summary>
        /// Reads the file header, records where frames begin, and reads the leading frames so the
        /// first video timestamp, the video extension header and, when audio appears early, the
        /// first audio data are known. It then finds the last frame time if that is still unknown,
        /// and puts the position back to where the caller had it.
        /// </summary>
        public override void Open()
        {
            // Блокируем, если объект уничтожен
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            // A second Open on an already open stream does nothing, so callers can call it freely
            // before reading.
            if (isOpen)
                return;

            // The header size comes from the marshalled layout of fileHead, so exactly one
            // MP6_FILE_HEAD worth of bytes is read.
            int length = Marshal.SizeOf(fileHead);
            byte[] data = new byte[length];
            IntPtr dataPtr = Marshal.AllocHGlobal(length);
            byte[] readData;

            int i = 0;
            // Saved before OpenFile and the scans move the position; the finally block seeks back
            // to it so Open does not change the caller's read position.
            int savedPos = (int)filePosition;
            try
            {
                lock (fileLocker)
                {
                    OpenFile();

                    // Read advances filePosition by the header length, so the position right after
                    // it is where the first frame begins.
                    if (Read((uint)data.Length, out readData))
                    {
                        Array.Copy(readData, data, readData.Length);

                        // PtrToStructure works only on unmanaged memory, so the bytes go through
                        // dataPtr, which the finally block frees on every path.
                        Marshal.Copy(data, 0, dataPtr, data.Length);
                        fileHead = (MP6_FILE_HEAD)Marshal.PtrToStructure(dataPtr, typeof(MP6_FILE_HEAD));

                        // Recorded here and later used by GetFrameStatistic as the start of its
                        // full scan.
                        firstFramePosition = filePosition;

                        MP6Frame frame = new MP6Frame();
                        // GetFirstFrame seeks back to just past the header on its own, so the
                        // current position does not matter here.
                        if (GetFirstFrame(frame, FrameType.Undetermined))
                        {
                            // When the file opens with audio, the first video frame is looked up
                            // separately, because the video timestamp and extension header are
                            // what this method needs.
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

                                // Reads at most six more frames and stops at the first audio one;
                                // GetNextFrame called with its default type records the first
                                // audio timestamp and extension header as a side effect.
                                while (i < 6)
                                {
                                    i++;
                                    if (GetNextFrame(frame) && frame.Type == FrameType.Audio)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // The backwards tail scan runs only once per instance; after it,
                        // lastFrameTime is no longer MinValue.
                        if (lastFrameTime == DateTime.MinValue)
                            FindLastVideoFrame();
                    }

                    // Блокируем, если объект уничтожен
                    lock (isDisposed)
                    {
                        if ((bool)isDisposed)
                            return;
                    }

                    // isOpen becomes true only after the header and the scans succeeded and the
                    // object was not disposed meanwhile.
                    isOpen = true;
                }
            }
            catch (ThreadAbortException)
            {
                isOpen = false;
            }
            catch (Exception lException)
            {
                isOpen = false;
                throw new RemoteFileOpeningException(ip, FileFullName, lException);
            }
            finally
            {
                if (dataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dataPtr);
                }
                // Errors while restoring the position are ignored so they cannot hide the
                // exception that is already leaving Open.
                try
                {
                    Seek(savedPos);
                }
                catch { }
            }
        }

        /// <summary>
        /// Registers this instance in the shared tracker, opens the remote file with up to three
        /// attempts, seeks to the right start position, records the file size, then either drops
        /// the handle at once (size peek), copies the file locally (temp mode), or allocates the
        /// frame read buffer.
        /// </summary>
        private void OpenFile()
        {
            lock (fileLocker)
            {
                // Registration comes before the open call, so another instance on the same
                // channel, or the oldest one when four are already held, loses its handle first.
                RegisterFile();

                HHERR_CODE Error = HHERR_CODE.HHERR_FAULT;
                HHOPEN_FILE_INFO OpenFileInfo = new HHOPEN_FILE_INFO();
                OpenFileInfo.dwSocketTimeOut = 10000;
                // The mode text is copied into a five-byte array; the bytes after it stay zero.
                OpenFileInfo.szOpenMode = new byte[5];
                byte[] Temp = ToolsClass.StrToByte("rb");
                Array.Copy(Temp, OpenFileInfo.szOpenMode, Temp.Length);
                // The client id is fetched from NetClientStartup once and then reused by later
                // opens of this instance.
                if (ID == 0)
                {
                    OpenFileInfo.dwClientID = (uint)NetClientStartup.GetID();
                    ID = OpenFileInfo.dwClientID;
                }
                OpenFileInfo.dwClientID = (uint)ID;
                // The fixed sizes of these byte arrays are what the open structure receives; a
                // path longer than 260 bytes makes Array.Copy throw.
                OpenFileInfo.hhFile.szFileName = new byte[260];
                Temp = ToolsClass.StrToByte(filePath);
                Array.Copy(Temp, OpenFileInfo.hhFile.szFileName, Temp.Length);
                // The device, server, user and password arrays are passed zeroed, because the
                // connection values go to HHNET_OpenFile as separate arguments.
                OpenFileInfo.szDeviceName = new byte[33];
                OpenFileInfo.hhFile.szServerIP = new byte[129];
                OpenFileInfo.hhFile.szUserName = new byte[17];
                OpenFileInfo.hhFile.szUserPassword = new byte[17];

                string baseName;
                // Drops everything after the last dash, so a device name cam-2 is opened as cam; a
                // name with no dash is used whole.
                if (deviceName.LastIndexOf('-') >= 0)
                    baseName = deviceName.Substring(0, deviceName.LastIndexOf('-'));
                else
                    baseName = deviceName;

                Error = HHERR_CODE.DevBusy;

                // Each attempt ends one of three ways: an error that still returned a handle makes
                // the code close that handle (up to three tries, publishing failures instead of
                // throwing) and retry; success with a handle stops the loop; a failure on the
                // third attempt throws the timeout exception.
                for (int counter = 0; counter < 3; counter++)
                {
                    // Блокируем, если объект уничтожен
                    lock (isDisposed)
                    {
                        if ((bool)isDisposed)
                            return;
                    }

                    Error = ExecNetClient.HHNET_OpenFile(ip, port, baseName, login, pass, ref OpenFileInfo, out fileHandle);
                    if (Error != HHERR_CODE.HHERR_NOERROR && fileHandle != IntPtr.Zero)
                    {
                        for (int tryNum = 0; tryNum < 3; tryNum++)
                        {
                            try
                            {
                                Error = ExecNetClient.HHNET_CloseFile(fileHandle);
                                if (Error == HHERR_CODE.HHERR_NOERROR) break;
                                else
                                    ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, Error));
                            }
                            catch (Exception lException)
                            {
                                ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, Error, lException));
                            }
                        }
                        fileHandle = IntPtr.Zero;
                    }
                    else if (Error == HHERR_CODE.HHERR_NOERROR && fileHandle != IntPtr.Zero)
                        break;
                    else
                    {
                        // Only the last of the three attempts throws; earlier failures without a
                        // handle simply try again.
                        if (counter == 2 && Error != HHERR_CODE.HHERR_NOERROR)
                            throw new RemoteFileOpeningTimeoutException(ip, FileFullName, Error);
                    }
                }

                // Reached with a zero handle when all three attempts returned errors together with
                // handles that had to be closed.
                if (fileHandle == IntPtr.Zero)
                    throw new RemoteFileOpeningException(ip, FileFullName, Error);

                // Temp mode starts at byte 0 because the whole file is about to be copied;
                // otherwise the handle is moved to filePosition, so a reopen after a dropped
                // connection carries on where reading stopped.
                Error = ExecNetClient.HHNET_SeekFile(fileHandle, (tempFileMode)?0:(int)filePosition, 0);
                if (Error == HHERR_CODE.HHERR_FAULT)
                {
                    throw new RemoteFileOpeningException(ip, FileFullName, Error);
                }

                bool result;
                // The end-of-file flag is not used here; only a HHERR_FAULT result counts as a
                // failure of the new handle.
                Error = ExecNetClient.HHNET_EofFile(fileHandle, out result);
                if (Error == HHERR_CODE.HHERR_FAULT)
                {
                    throw new RemoteFileOpeningException(ip, FileFullName, Error);
                }

                // The size comes from dwFileSize as filled in by the open call, and it is the
                // bound used by every later read and seek.
                fileLength = OpenFileInfo.dwFileSize;

                // Set only by the FileLength getter: the handle is closed right after the size is
                // known, so a size query does not keep a device slot.
                if (peekSizeOnly)
                    UnRegisterFile();

                // In temp mode the file is copied once and the remote handle is released, because
                // later reads go to the local copy.
                if (tempFileMode && !peekSizeOnly)
                {
                    StoreFileInTemp();
                    UnRegisterFile();
                }

                // A new buffer is allocated on every non-temp open; ReOpenFile calls
                // UnRegisterFile first, which frees the previous buffer before this line runs
                // again.
                if (!tempFileMode)
                    fileReadBuf = Marshal.AllocHGlobal(262144);
            }
        }

        /// <summary>
        /// Releases what this instance holds. Outside temp mode that means the remote handle; in
        /// temp mode it means the local stream, the temp file when this instance made it, and its
        /// entry in the access list, after which empty folders are pruned once no temp copies are
        /// open.
        /// </summary>
        private void CloseFile()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            if (!tempFileMode)
            {
                UnRegisterFile();
            }
            else
            {
                lock (fileLocker)
                {
                    if (stream != null)
                    {
                        lock (stream)
                        {
                            stream.Close();
                            stream = null;
                        }
                    }

                    // hasCreatedTemp is false when StoreFileInTemp found an existing copy of the
                    // same length, so a copy this instance did not make stays on disk.
                    if (tempFileName != null && tempFileName != "" && hasCreatedTemp)
                    {
                        File.Delete(tempFileName);
                        tempFileName = "";
                        hasCreatedTemp = false;
                    }
                }

                lock (fileAccessTimes)
                {
                    foreach (FrameStreamMP6onDevice stream in fileAccessTimes)
                    {
                        if (stream == this)
                        {
                            fileAccessTimes.Remove(stream);
                            break;
                        }
                    }
                    // Pruning runs only when no instance holds a temp copy, and it walks the ip,
                    // channel and date folder levels that StoreFileInTemp creates under
                    // storageDir.
                    if (fileAccessTimes.Count == 0)
                    {
                        DirectoryInfo dir = new DirectoryInfo(storageDir);
                        DirectoryInfo[] subDirArr = dir.GetDirectories();
                        if (subDirArr != null)
                        {
                            foreach (DirectoryInfo subDir in subDirArr)
                            {
                                DirectoryInfo[] deviceDirArr = subDir.GetDirectories();
                                // A top-level folder with no subfolders is removed recursively,
                                // together with any loose files in it.
                                if (deviceDirArr == null || deviceDirArr.Length == 0)
                                {
                                    subDir.Delete(true);
                                    continue;
                                }
                                foreach (DirectoryInfo deviceDir in deviceDirArr)
                                {
                                    DirectoryInfo[] dateDirArr = deviceDir.GetDirectories();
                                    if (dateDirArr == null || dateDirArr.Length == 0)
                                    {
                                        deviceDir.Delete();
                                        continue;
                                    }
                                    foreach (DirectoryInfo dateDir in dateDirArr)
                                    {
                                        // A date folder is removed only when it holds no files, so
                                        // copies that are still on disk survive.
                                        FileInfo[] fileArr = dateDir.GetFiles();
                                        if (fileArr == null || fileArr.Length == 0)
                                        {
                                            dateDir.Delete(true);
                                        }
                                    }
                                    // The device folder's children are listed again after the date
                                    // folders were deleted, so a device folder emptied in this
                                    // pass is removed now as well.
                                    dateDirArr = deviceDir.GetDirectories();
                                    if (dateDirArr == null || dateDirArr.Length == 0)
                                    {
                                        deviceDir.Delete();
                                    }
                                }
                                // The same re-check one level up removes an ip folder whose device
                                // folders were all deleted above.
                                deviceDirArr = subDir.GetDirectories();
                                if (deviceDirArr == null || deviceDirArr.Length == 0)
                                {
                                    subDir.Delete(true);
                                }
                            }
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Releases the remote handle of every instance registered under the given ip value, for
        /// example before the device connection is dropped.
        /// </summary>
        static public void CloseAllFiles(string ip)
        {
            if (openFileTracker != null)
            {
                if (openFileTracker.ContainsKey(ip))
                {
                    // Works on a copy because UnRegisterFile removes each instance from
                    // openFileTracker[ip] while the loop is running.
                    List<FrameStreamMP6onDevice> openStreams = new List<FrameStreamMP6onDevice>(openFileTracker[ip]);
                    for (int i = 0; i < openStreams.Count; i++)
                    {
                        openStreams[i].UnRegisterFile();
                    }
                }
            }
        }

        /// <summary>
        /// Called by Read, Seek and GetFrameFromDevice after timeout, broken-connection or busy
        /// errors; OpenFile then seeks the new handle to filePosition, so reading continues from
        /// the same byte.
        /// </summary>
        private void ReOpenFile()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            lock (fileLocker)
            {
                UnRegisterFile();
                OpenFile();            
            }
        }

        /// <summary>
        /// Adds this instance to the per-ip list of open handles. An existing entry on the same
        /// channel is closed first; otherwise, when four are already held, the oldest entry (index
        /// 0) is closed. Either way the list holds at most four entries afterwards.
        /// </summary>
        private void RegisterFile()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            if (openFileTracker == null)
                openFileTracker = new Dictionary<string, List<FrameStreamMP6onDevice>>();

            lock (openFileTracker)
            {
                // Creates the list the first time an ip value is seen.
                if (!openFileTracker.ContainsKey(ip) || openFileTracker[ip] == null)
                    openFileTracker.Add(ip, new List<FrameStreamMP6onDevice>());

                bool replaced = false;

                lock (openFileTracker[ip])
                {
                    if (openFileTracker[ip].Count > 0)
                    {
                        foreach (FrameStreamMP6onDevice fileStream in openFileTracker[ip])
                        {
                            // Only the first match on this channel is replaced, and the break ends
                            // the enumeration right after UnRegisterFile has removed that entry
                            // from the list being enumerated.
                            if (fileStream.channel == channel)
                            {
                                fileStream.UnRegisterFile();
                                replaced = true;
                                break;
                            }
                        }
                        if (!replaced)
                        {
                            // Example: with four instances on other channels, a fifth registration
                            // closes the handle of the one registered first, then appends itself
                            // as the fourth.
                            if (openFileTracker[ip].Count == 4)
                            {
                                openFileTracker[ip][0].UnRegisterFile();
                            }
                        }
                    }

                    openFileTracker[ip].Add(this);
                }
            }
        }

        /// <summary>
        /// Closes the remote handle with up to three attempts, publishing each failure instead of
        /// throwing, then clears the handle, frees the read buffer and removes this instance from
        /// the tracker, whether or not the close succeeded.
        /// </summary>
        private void UnRegisterFile()
        {
            HHERR_CODE Error = HHERR_CODE.HHERR_FAULT;

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            lock (fileLocker)
            {
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        Error = ExecNetClient.HHNET_CloseFile(fileHandle);
                        if (Error == HHERR_CODE.HHERR_NOERROR) break;
                        else
                            ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, Error));
                    }
                    catch (Exception lException)
                    {
                        ExceptionManager.Publish(new RemoteFileCloseException(ip, filePath, Error, lException));
                    }
                }
                // The handle is cleared even when all three closes failed, so later calls open a
                // fresh one instead of reusing a handle that may be gone.
                fileHandle = IntPtr.Zero;

                if (fileReadBuf != IntPtr.Zero)
                {
                    // try/finally clears the pointer even if the free throws, so the buffer can
                    // never be freed twice.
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

            // Removal happens outside fileLocker but under the list's own lock, matching how
            // RegisterFile changes the same list.
            lock (openFileTracker[ip])
            {
                openFileTracker[ip].Remove(this);
            }
        }

        /// <summary>
        /// Delegates with FrameType.Video, which GetNextFrame matches against IsVideo, so any kind
        /// of video frame counts, not only full frames.
        /// </summary>
        public override bool GetFirstVideoFrame(RawFrame frame)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            return GetFirstFrame(frame, FrameType.Video);
        }

        /// <summary>
        /// Starts just past the file header, whose size is the marshalled size of fileHead, and
        /// reads forward to the first frame of the requested type; the position is left just after
        /// the frame that is returned.
        /// </summary>
        public override bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            lock (fileLocker)
            {
                // When Seek returns false (only after disposal), no frame is read and the result
                // is false.
                return Seek(Marshal.SizeOf(fileHead)) ? GetNextFrame(frame, type) : false;
            }
        }

        /// <summary>
        /// Reads frames forward from filePosition until one matches type, fills it, records its
        /// position and returns true. It returns false at the end of the file, on a read failure,
        /// on disposal or when frame is not an MP6Frame.
        /// </summary>
        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            // Блокируем, если объект уничтожен
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            MP6Frame mp6Frame = frame as MP6Frame;

            if (mp6Frame == null)
                return false;

            // Opens lazily only when the stream is closed and the size is still unknown, so the
            // length checks below have a real bound.
            if (!isOpen && fileLength == 0)
            {
                Open();
            }

            // The frame-header size is computed once and cached in frameHead_length.
            if (frameHead_length == 0)
                frameHead_length = Marshal.SizeOf(mp6Frame.frameHead);

            try
            {
                lock (fileLocker)
                {
                    while (true)
                    {
                        lock (isDisposed)
                        {
                            if ((bool)isDisposed)
                                return false;
                        }

                        long posit = filePosition;
                        // Stops once fewer bytes remain than one frame header; for example, with a
                        // 40-byte header, position 970 of a 1000-byte file leaves 30 bytes and
                        // returns false.
                        if (fileLength - posit < frameHead_length)
                        {
                            return false;
                        }

                        // GetFrameFromDevice reads one whole frame, header and payload, into
                        // frame_content and advances filePosition past it.
                        if (!GetFrameFromDevice(out frame_content))
                        {
                            return false;
                        }

                        // FillHead parses only the header, so the type test below can skip frames
                        // without copying their payloads.
                        mp6Frame.FillHead(frame_content, this);
                        if (framedata.Length < mp6Frame.frameHead.nByteNum)
                            framedata = new byte[mp6Frame.frameHead.nByteNum];
                        // Undetermined matches anything, an exact type matches itself, and Video
                        // also matches any frame whose IsVideo is true.
                        if (type == FrameType.Undetermined || type == mp6Frame.Type || (type == FrameType.Video && mp6Frame.IsVideo))
                        {
                            // The payload starts right after the header inside frame_content and
                            // is nByteNum bytes long.
                            Array.Copy(frame_content, frameHead_length, framedata, 0, mp6Frame.frameHead.nByteNum);
                            mp6Frame.Fill(framedata);

                            // posit was read before the frame was read, so the recorded position
                            // is the start of the frame's header.
                            RegFramePosition(mp6Frame.Type, mp6Frame.FrameTime, posit);

                            if (mp6Frame.IsVideo)
                            {
                                // streamTime follows only video frames; audio frames leave it
                                // unchanged.
                                streamTime = mp6Frame.FrameTime;
                            }
                            // The first audio timestamp and extension header are taken only once,
                            // from the first audio frame returned here.
                            if (firstAudioFrameTimestamp == 0)
                                if (frame.Type == FrameType.Audio)
                                {
                                    firstAudioFrameTimestamp = mp6Frame.firstAudioFrameTimestamp = mp6Frame.frameHead.nTimestamp;
                                    ExtAudioFrameHead = mp6Frame.ExtAudioFrameHead;
                                }
                            return true;
                        }
                        else
                        {
                            // A skipped audio frame still records the first audio timestamp, so it
                            // is set even when the caller asked only for video.
                            if (firstAudioFrameTimestamp == 0)
                                if (frame.Type == FrameType.Audio)
                                {
                                    firstAudioFrameTimestamp = mp6Frame.frameHead.nTimestamp;
                                    mp6Frame.Fill(framedata);
                                    ExtAudioFrameHead = mp6Frame.ExtAudioFrameHead;
                                }
                        }
                        continue;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException t)
            {
                throw t;
            }
            catch (Exception lException)
            {
                throw new ReadingNextFrameException(ip, tempFileMode ? tempFileName : FileFullName, lException);
            }
        }

        /// <summary>
        /// Opens when needed, moves to the absolute byte position given, and reads the frame stored
        /// there through the one-argument GetNextFrame; false when the seek fails.
        /// </summary>
        public override bool GetFrame(long position, RawFrame frame)
        {
            lock (fileLocker)
            {
                if (!isOpen)
                {
                    Open();
                }

                if (!Seek(position))
                    return false;

                return GetNextFrame(frame);
            }
        }

        /// <summary>
        /// Finds a full video frame close to wantedTime and returns its time. It first estimates a
        /// byte offset from the average bytes per second and scans forward from there; when the
        /// first full frame it meets is already later than wantedTime, it steps back by one
        /// second's worth of bytes and scans again. Every frame read is registered, and the
        /// position is restored in finally.
        /// </summary>
        protected override DateTime SeekTime(DateTime wantedTime)
        {

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return DateTime.MinValue;
            }

            DateTime frameTime = DateTime.MinValue;
            DateTime prevframeTime = DateTime.MinValue;
            MP6Frame frame = new MP6Frame();
            bool second = false;


            if (!isOpen)
            {
                Open();
            }

            lock (fileLocker)
            {
                // Saved so the finally block can put the stream back where the caller had it after
                // the scan.
                long pos = filePosition;

                try
                {

                    if (frameHead_length == 0)
                        frameHead_length = Marshal.SizeOf(frame.frameHead);

                    // Makes sure frame_content can hold at least one header before the first read.
                    if (frameHead_length > frame_length)
                    {
                        frame_length = frameHead_length;
                        frame_content = new byte[frame_length];
                    }

                    // Times at or before the start return firstFrameTime without any reading.
                    if (wantedTime <= firstFrameTime)
                        return firstFrameTime;

                    // seeker is the average number of bytes per second. Example: 3,600,000 bytes
                    // over 600 seconds gives 6000, and a wantedTime 120 seconds after fileTime
                    // gives a first offset of 6000 × 119 = 714,000 bytes.
                    int seeker = (int)(fileLength / (lastFrameTime - fileTime).TotalSeconds);
                    int seekingDelta = seeker * ((int)(wantedTime - fileTime).TotalSeconds - 1);
                    // The start offset is kept between 16 and fileLength minus one second's worth
                    // of bytes, so the scan never starts at the very start or past the last
                    // second.
                    if (seekingDelta < 16)
                        seekingDelta = 16;
                    else if (seekingDelta > fileLength - seeker)
                        seekingDelta = (int)fileLength - seeker;

                    if (!Seek(seekingDelta))
                        return frameTime;

                    while (true)
                    {
                        while (GetFrameFromDevice(out frame_content))
                        {
                            frame.FillHead(frame_content, this);
                            // filePosition has already moved past the frame, so subtracting its
                            // length gives the frame's starting offset.
                            RegFramePosition(frame.Type, frame.FrameTime, filePosition - frame_content.Length);
                            frameTime = frame.FrameTime;
                            // prevframeTime keeps the latest full-frame time seen across every
                            // pass and is the fallback result when the frames run out.
                            if (frame.Type == FrameType.VideoFull)
                                if (frame.FrameTime > prevframeTime)
                                    prevframeTime = frame.FrameTime;
                            // A full frame later than the target ends the search only when an
                            // earlier full frame was already seen (second); otherwise the start
                            // offset was too late and the scan moves back.
                            if (frame.Type == FrameType.VideoFull && frame.FrameTime > wantedTime)
                            {
                                lastIntraVideoFrameTime = frame.FrameTime;
                                if (second)
                                {
                                    if (wantedTime > firstFrameTime)
                                    {
                                        return frameTime;
                                    }
                                }
                                else
                                {
                                    // At the lower bound of 16 there is nothing earlier to scan,
                                    // so the first later full frame is the result.
                                    if (seekingDelta == 16)
                                    {
                                        return frameTime;
                                    }

                                    // Moves the scan start back by one second's worth of bytes,
                                    // not lower than 16, and keeps reading from there.
                                    seekingDelta -= seeker;
                                    if (seekingDelta < 16)
                                        seekingDelta = 16;

                                    if (!Seek(seekingDelta))
                                    {
                                        return frameTime;
                                    }
                                }
                            }

                            // An exact match on a full frame returns at once and becomes
                            // lastIntraVideoFrameTime.
                            if (frame.Type == FrameType.VideoFull && frame.FrameTime == wantedTime)
                            {
                                lastIntraVideoFrameTime = frame.FrameTime;
                                return frameTime;
                            }

                            // Once a full frame earlier than the target has been seen, the next
                            // later full frame is accepted as the answer.
                            if (frame.Type == FrameType.VideoFull && frame.FrameTime < wantedTime)
                            {
                                second = true;
                            }

                            // Блокируем, если объект уничтожен
                            lock (isDisposed)
                            {
                                if ((bool)isDisposed)
                                    return DateTime.MinValue;
                            }
                        }

                        // Reached when the frames ran out; if the target lies after every full
                        // frame seen, the latest one is returned.
                        if (second)
                        {
                            if (wantedTime > prevframeTime)
                                return prevframeTime;
                        }
                        else
                        {
                            // With no earlier full frame seen, the start moves back one second and
                            // the outer loop scans again, until the lower bound of 16 is reached.
                            if (seekingDelta == 16)
                            {
                                return frameTime;
                            }

                            seekingDelta -= seeker;
                            if (seekingDelta < 16)
                                seekingDelta = 16;

                            if (!Seek(seekingDelta))
                            {
                                // Seek fails only after disposal, which ends the search with the
                                // last frame time read.
                                break;
                            }
                        }
                    }


                    return frameTime;
                }
                catch (System.Threading.ThreadAbortException t)
                {
                    throw t;
                }
                catch (Exception lException)
                {
                    throw new SeekTimeInFrameStreamException(ip, tempFileMode ? tempFileName : FileFullName, lException);
                }
                finally
                {
                    // Restoring the position is best effort: thread aborts are swallowed here and
                    // other errors are published instead of replacing the result or the exception.
                    frame.Dispose();
                    try
                    {
                        Seek(pos);
                    }
                    catch (System.Threading.ThreadAbortException)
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
        /// Builds the frame list once (type, time, start offset and length for each frame from the
        /// first frame to the end of the file) and returns the cached list on later calls. It
        /// returns null when disposed, when nothing is open, or after a thread abort during the
        /// scan.
        /// </summary>
        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return null;
            }

            if (!isOpen)
            {
                Open();
            }

            // Needs a remote handle outside temp mode, or a local stream in temp mode; otherwise
            // there is nothing to scan.
            if (fileHandle == IntPtr.Zero && !tempFileMode ||
                tempFileMode && stream == null)
                return null;

            HHERR_CODE lError;
            bool lEof;
            MP6Frame frame;

            if (frameStatistic == null)
            {
                frameStatistic = new List<FrameStatisticItem>();
                lock (fileLocker)
                {
                    long pos = filePosition;
                    if (!Seek(firstFramePosition))
                        return null;

                    frame = new MP6Frame();

                    try
                    {
                        // Frame payloads are copied from just after an HV_FRAME_HEAD-sized header.
                        int headLength = Marshal.SizeOf(typeof(HV_FRAME_HEAD));

                        long filePos = filePosition;

                        while (GetFrameFromDevice(out frame_content))
                        {
                            // The end-of-file flag is checked after each read and before the frame
                            // is added, and a HHERR_FAULT result stops the scan as well.
                            lError = ExecNetClient.HHNET_EofFile(fileHandle, out lEof);
                            if (lEof || lError == HHERR_CODE.HHERR_FAULT)
                                break;

                            frame.FillHead(frame_content, this);
                            // The first audio frame met also fills the first audio timestamp and
                            // extension header when they are still unset.
                            if (firstAudioFrameTimestamp == 0)
                                if (frame.Type == FrameType.Audio)
                                {
                                    firstAudioFrameTimestamp = frame.frameHead.nTimestamp;
                                    if (framedata.Length < frame.frameHead.nByteNum)
                                        framedata = new byte[frame.frameHead.nByteNum];
                                    Array.Copy(frame_content, headLength, framedata, 0, frame.frameHead.nByteNum);
                                    frame.Fill(framedata);
                                    ExtAudioFrameHead = frame.ExtAudioFrameHead;
                                }

                            // filePos holds the offset from before the read, so each entry points
                            // at the start of its frame.
                            RegFramePosition(frame.Type, frame.FrameTime, filePos);

                            frameStatistic.Add(new FrameStatisticItem(
                                frame.Type,
                                frame.FrameTime,
                                (int)filePos,
                                frame.Frame_Length,
                                0));


                            // A frame with a zero-byte payload ends the scan after its entry has
                            // been added.
                            if ((int)frame.frameHead.nByteNum == 0)
                                break;

                            filePos = filePosition;

                            // Блокируем, если объект уничтожен
                            lock (isDisposed)
                            {
                                if ((bool)isDisposed)
                                    return null;
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Clearing the cache on an abort or an error means the next call scans the
                        // whole file again instead of returning a partial list.
                        frameStatistic = null;
                    }
                    catch (Exception lException)
                    {
                        frameStatistic = null;
                        throw new FrameStatisticUpdateException(ip, tempFileMode ? tempFileName : FileFullName, lException);
                    }
                    finally
                    {
                        frame.Dispose();
                        // The position is restored on every path, including after an exception.
                        Seek(pos);

                    }
                }
            }

            return frameStatistic;
        }

        /// <summary>
        /// Returns the byte offset of a full video frame near wantedTime: with Prev the last one
        /// before it, with Next the first one at or after it, and with other types the first at or
        /// after when possible. It returns -1 when there is none or the object is disposed. Known
        /// positions come from intraVideoFramesPositions, and SeekTime is called to fill it when
        /// needed.
        /// </summary>
        public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
        {
            // Блокируем, если объект уничтожен
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return -1;
            }

            if (!isOpen)
            {
                Open();
            }

            if (!tempFileMode)
            {
                if (FileFullName == null || FileFullName == "")
                    return -1;
            }
            else if (stream == null)
            {
                return -1;
            }

            // At or before the start, every type except Prev gets the first frame's position; Prev
            // has nothing earlier and gets -1.
            if (wantedTime <= firstFrameTime)
            {
                if (type != PositionSeekType.Prev)
                    return intraVideoFramesPositions[firstFrameTime];
                else
                    return -1;
            }
            // Past the last known full frame, every type except Next gets that last frame's
            // position.
            if (lastKeyFrameTime != DateTime.MinValue && wantedTime > lastKeyFrameTime && type != PositionSeekType.Next)
            {
                return intraVideoFramesPositions[lastKeyFrameTime];
            }
            // Past the last frame time, a missing lastKeyFrameTime is computed with SeekTime so
            // the last full frame's position can be returned.
            if (wantedTime > lastFrameTime && type != PositionSeekType.Next)
            {
                if (lastKeyFrameTime == DateTime.MinValue)
                    lastKeyFrameTime = SeekTime(lastFrameTime);
                return intraVideoFramesPositions[lastKeyFrameTime];
            }

            // Next has no candidate after the last frame.
            if (type == PositionSeekType.Next && wantedTime > lastFrameTime)
                return -1;

            DateTime presetTime = DateTime.MinValue;
            // When the position map is incomplete and has not reached wantedTime yet, SeekTime
            // scans that area and registers the frames it reads.
            if (!isIntraVideoFramesPositionCompleted && lastIntraVideoFrameTime < wantedTime)
            {
                SeekTime(wantedTime);

                // Блокируем, если объект уничтожен
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return -1;
                }

                if (lastIntraVideoFrameTime != DateTime.MinValue)
                {
                    // When SeekTime stopped on a full frame after the target, Prev walks the keys
                    // in their enumeration order and keeps the last one before wantedTime.
                    if (type == PositionSeekType.Prev && lastIntraVideoFrameTime > wantedTime && intraVideoFramesPositions.Count > 1)
                    {
                        foreach (DateTime time in intraVideoFramesPositions.Keys)
                        {
                            if (time >= wantedTime)
                                break;
                            presetTime = time;
                        }
                    }
                    else
                        presetTime = lastIntraVideoFrameTime;
                }
            }
            else
            {
                // Walks the known keys in enumeration order: Prev keeps the last key before
                // wantedTime, while other types take the first key at or after it.
                foreach (DateTime time in intraVideoFramesPositions.Keys)
                {
                    if (time >= wantedTime)
                    {
                        if (type == PositionSeekType.Prev)
                            break;
                        presetTime = time;
                        break;
                    }
                    presetTime = time;
                }
            }

            // Nothing found, or a Next result earlier than wantedTime, gives -1.
            if (presetTime == DateTime.MinValue || (type == PositionSeekType.Next && !(presetTime >= wantedTime)))
                return -1;

            return intraVideoFramesPositions[presetTime];
        }

        /// <summary>
        /// Finds the time of the last video frame by scanning the last 10000 bytes of the file.
        /// When no video frame is found there, it moves back 2000 bytes at a time and scans each
        /// window only up to where the previous window began. It also tracks the latest full frame
        /// in lastKeyFrameTime, stores the result in lastFrameTime even on failure, and restores
        /// the position.
        /// </summary>
        private bool FindLastVideoFrame()
        {

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            int pos = 0;
            int theEnd = Int32.MaxValue;
            bool firstFrameIsFound = false;
            DateTime lastframeTime = DateTime.MinValue;

            MP6Frame frame = new MP6Frame();

            lock (fileLocker)
            {
                if (fileHandle != IntPtr.Zero)
                {
                    if (fileLength != -1)
                    {
                        int savedPos = (int)filePosition;

                        try
                        {
                            // Example: a 25,000-byte file is scanned from offset 15,000; a file of
                            // 10,000 bytes or fewer is scanned from 0.
                            if (fileLength > 10000)
                            {
                                pos = (int)(fileLength - 10000);
                            }

                            if (!Seek(pos))
                                return false;

                            while (GetFrameFromDevice(out frame_content))
                            {


                                frame.FillHead(frame_content, this);
                                RegFramePosition(frame.Type, frame.FrameTime, filePosition - frame_content.Length);
                                if (frame.Type == FrameType.VideoFull && frame.FrameTime > lastKeyFrameTime)
                                    lastKeyFrameTime = frame.FrameTime;
                                if (frame.IsVideo)
                                {
                                    firstFrameIsFound = true;
                                    lastframeTime = frame.FrameTime;
                                }

                                // Блокируем, если объект уничтожен
                                lock (isDisposed)
                                {
                                    if ((bool)isDisposed)
                                        return false;
                                }

                                // theEnd is Int32.MaxValue on the first pass, so that pass reads
                                // to the end of the file.
                                if (theEnd < filePosition)
                                    break;

                            }

                            // Each backward step rescans only the new window; for example, after
                            // starting at 15,000 the next pass reads from 13,000 and stops once
                            // past 15,000, then from 11,000, and so on down to 0.
                            while (!firstFrameIsFound && pos != 0)
                            {
                                theEnd = pos;
                                pos -= 2000;
                                if (pos < 0) pos = 0;
                                if (!Seek(pos))
                                    return false;

                                // Блокируем, если объект уничтожен
                                lock (isDisposed)
                                {
                                    if ((bool)isDisposed)
                                        return false;
                                }

                                while (GetFrameFromDevice(out frame_content))
                                {
                                    frame.FillHead(frame_content, this);
                                    RegFramePosition(frame.Type, frame.FrameTime, filePosition - frame_content.Length);

                                    if (frame.Type == FrameType.VideoFull && frame.FrameTime > lastKeyFrameTime)
                                        lastKeyFrameTime = frame.FrameTime;
                                    if (frame.IsVideo)
                                    {
                                        firstFrameIsFound = true;
                                        lastframeTime = frame.FrameTime;
                                    }

                                    // Блокируем, если объект уничтожен
                                    lock (isDisposed)
                                    {
                                        if ((bool)isDisposed)
                                            return false;
                                    }

                                    if (theEnd < filePosition)
                                        break;
                                }
                            }
                        }
                        finally
                        {
                            // Set in finally, so a failed or interrupted scan stores MinValue or
                            // the last video time found before the failure.
                            lastFrameTime = lastframeTime;

                            try
                            {
                                Seek(savedPos);
                            }
                            catch { }
                        }
                    }
                }
            }

            // Also returns true when there was no handle or the size was -1, in which case nothing
            // was scanned.
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Closes only while a remote handle is open, or in temp mode while the local stream is
            // open.
            if (fileHandle != IntPtr.Zero && !tempFileMode ||
                tempFileMode && stream != null)
            {
                CloseFile();
            }
        }

        #endregion

        #region MP6FrameStream private
        /// <summary>
        /// Reads exactly length bytes from the current position. Remotely, filePosition moves by
        /// length only on a full, successful read. Locally, filePosition follows the stream and
        /// this instance moves to the end of the access list. A short read, a non-transient error
        /// or disposal gives false.
        /// </summary>
        private bool Read(uint length, out byte[] readData)
        {
            readData = null;
            HHERR_CODE lError = HHERR_CODE.HHERR_CONNBROK;

            // Блокируем, если объект уничтожен
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            if (!tempFileMode)
            {
                try
                {
                    if (fileHandle == IntPtr.Zero)
                        OpenFile();

                    // Only HHERR_CONNBROK keeps the loop going. After a timeout or busy error the
                    // file is reopened once, the while test fails, and the method returns false; a
                    // broken connection is retried with no limit.
                    while (lError == HHERR_CODE.HHERR_CONNBROK)
                    {
                        lock (isDisposed)
                        {
                            if ((bool)isDisposed)
                                return false;
                        }


                        lError = ExecNetClient.HHNET_ReadFile(fileHandle, length, 1, out readData);
                        if (lError == HHERR_CODE.HHERR_TIMEOUT ||
                            lError == HHERR_CODE.HHERR_CONNBROK ||
                            lError == HHERR_CODE.DevBusy)
                        {
                            lock (isDisposed)
                            {
                                if ((bool)isDisposed)
                                    return false;
                            }

                            ReOpenFile();
                            continue;
                        }
                    }

                    if (lError != HHERR_CODE.HHERR_NOERROR)
                        return false;

                    // A short read returns false without moving filePosition.
                    if (readData.Length != length)
                        return false;

                    filePosition += (int)length;
                }
                catch (System.Threading.ThreadAbortException t)
                {
                    throw t;
                }
                catch (Exception lException)
                {
                    throw new RemoteFileReadException(ip, FileFullName, lError, lException);
                }
            }
            else
            {
                try
                {
                    if (stream == null)
                        OpenFile();
                    readData = new byte[length];
                    int lenRead = stream.Read(readData, 0, (int)length);
                    if (lenRead < length)
                        return false;
                    // Moving this instance to the end keeps the least recently read copy at index
                    // 0, which is the one StoreFileInTemp closes first when space is short.
                    if (fileAccessTimes.Contains(this))
                    {
                        fileAccessTimes.Remove(this);
                        fileAccessTimes.Add(this);
                    }
                    filePosition = stream.Position;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // In temp mode an abort is swallowed; readData is cleared, so the method
                    // returns false.
                    readData = null;
                }
                catch (Exception lException)
                {
                    readData = null;
                    throw new LocalFileReadException(tempFileName, lException);
                }
            }

            if (readData == null)
                return false;
            return true;
        }

        /// <summary>
        /// Moves to an absolute byte position. Remotely it makes up to three attempts, reopening
        /// after timeout, broken-connection or busy errors, and throws RemoteFileSeekException if
        /// all three fail; locally it seeks the stream. filePosition is updated only on success,
        /// and the result is false only after disposal.
        /// </summary>
        private bool Seek(long position)
        {

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            HHERR_CODE lError = HHERR_CODE.HHERR_CONNBROK;


            if (!tempFileMode)
            {
                try
                {
                    if (fileHandle == IntPtr.Zero)
                        OpenFile();

                    for (int i = 0; i < 3; i++)
                    {
                        lError = ExecNetClient.HHNET_SeekFile(fileHandle, (int)position, 0);
                        if (lError == HHERR_CODE.HHERR_TIMEOUT ||
                            lError == HHERR_CODE.HHERR_CONNBROK ||
                            lError == HHERR_CODE.DevBusy)
                        {
                            lock (isDisposed)
                            {
                                if ((bool)isDisposed)
                                    return false;
                            }

                            // ReOpenFile leaves the new handle at the old filePosition, and the
                            // next attempt seeks it to position.
                            ReOpenFile();
                            continue;
                        }

                        if (lError == HHERR_CODE.HHERR_NOERROR)
                            break;
                    }

                    if (lError != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new RemoteFileSeekException(ip, FileFullName, lError);
                    }

                    filePosition = position;
                    return true;
                }
                catch (System.Threading.ThreadAbortException t)
                {
                    throw t;
                }
                catch (Exception lException)
                {
                    // A seek exception thrown above is passed on as it is rather than wrapped a
                    // second time.
                    if (lException is RemoteFileSeekException)
                        throw lException;
                    throw new RemoteFileSeekException(ip, FileFullName, lError, lException);
                }
            }
            else
            {
                try
                {
                    if (stream == null)
                        OpenFile();

                    // The local stream's answer is taken as the new position.
                    filePosition = stream.Seek(position, SeekOrigin.Begin);
                    return true;
                }
                catch (System.Threading.ThreadAbortException t)
                {
                    throw t;
                }
                catch (Exception lException)
                {
                    throw new LocalFileSeekException(tempFileName, lException);
                }
            }
        }

        /// <summary>
        /// Reads the next whole frame (header and payload) through HHNET_ReadNextFrame, which gets
        /// the read buffer, filePosition by reference and the file size. It returns false on a
        /// non-transient error, on an empty frame or on disposal, and wraps other exceptions in
        /// RemoteFileFrameReadException.
        /// </summary>
        private bool GetFrameFromDevice(out byte[] frame)
        {
            frame = null;
            HHERR_CODE lError = HHERR_CODE.HHERR_CONNBROK;

            // Блокируем, если объект уничтожен
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
            }

            try
            {
                // A missing buffer also forces a reopen, because only a non-temp OpenFile
                // allocates fileReadBuf.
                if (fileHandle == IntPtr.Zero || fileReadBuf == IntPtr.Zero)
                    OpenFile();

                // As in Read, only HHERR_CONNBROK is retried indefinitely; after a timeout or busy
                // error the reopen happens once and the loop ends with that error, so the method
                // returns false.
                while (lError == HHERR_CODE.HHERR_CONNBROK)
                {
                    lError = ExecNetClient.HHNET_ReadNextFrame(fileHandle, fileReadBuf, out frame, ref filePosition, (int)fileLength);
                    if (lError == HHERR_CODE.HHERR_TIMEOUT ||
                        lError == HHERR_CODE.HHERR_CONNBROK ||
                        lError == HHERR_CODE.DevBusy)
                    {
                        lock (isDisposed)
                        {
                            if ((bool)isDisposed)
                                return false;
                        }

                        ReOpenFile();
                        continue;
                    }

                    if (lError == HHERR_CODE.HHERR_NOERROR)
                        break;
                    else
                    {
                        frame = null;
                        return false;
                    }
                }

                if (frame == null || frame.Length == 0)
                    return false;
            }
            catch (System.Threading.ThreadAbortException t)
            {
                throw t;
            }
            catch (Exception lException)
            {
                frame = null;
                throw new RemoteFileFrameReadException(ip, FileFullName, lError, lException);
            }

            return true;
        }

        /// <summary>
        /// Copies the whole remote file, byte for byte, to destPath plus a renamed file name, in
        /// chunks of up to 262144 bytes. It reports progress as a percentage, stops early when
        /// cancelSave is set, gives the copy the file's start and end times, and deletes every
        /// copied file at the end when eraseCopied is true.
        /// </summary>
        public override void SaveFile(string destPath, string typeSuffix)
        {
            // Блокируем, если объект уничтожен
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            // The flags and the copied-file list are reset under the cancelSave lock so a cancel
            // request cannot land between the resets.
            lock (cancelSave)
            {
                cancelSave = false;
                eraseCopied = false;

                isSavingFileNow = true;

                backedFileList.Clear();
            }

            HHERR_CODE lError = HHERR_CODE.HHERR_NOERROR;
            FileStream destFileStream = null;
            int savedPos = 0;
            bool eofFile;
            bool isOpenedBySelf = false;

            try
            {
                lock (fileLocker)
                {
                    // Without a handle the file is opened here in remote mode, and isOpenedBySelf
                    // makes the finally block release that handle again.
                    if (fileHandle == IntPtr.Zero)
                    {
                        tempFileMode = false;
                        isOpenedBySelf = true;
                        Open();
                    }

                    if (lastFrameTime == DateTime.MinValue)
                        FindLastVideoFrame();
                }

            // Example: FileName 08_15_30.264 with suffix _a becomes 08-15-30_a.264, appended to
            // destPath.
            destPath += FileName.Replace('_', '-').Replace(".264", typeSuffix + ".264");

            DirectoryInfo dest = new DirectoryInfo(Path.GetDirectoryName(destPath));
            if (!dest.Exists)
                dest.Create();

            long FreeBytesAvailable, TotalNumberOfBytes, TotalNumberOfFreeBytes;
            ToolsClass.GetDirFreeSpace(dest.FullName, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
            // The target drive must have at least twice the file size free, or
            // NotEnoughSpaceOnDriveException is thrown unwrapped.
            if (FreeBytesAvailable < 2 * fileLength)
                throw new NotEnoughSpaceOnDriveException(ip, FileFullName, FreeBytesAvailable);

            // dataLen counts the bytes still to copy; example: 600,000 bytes go as 262,144,
            // 262,144 and 75,712, reporting 43, 87 and 100 percent.
            uint dataLen = (uint)fileLength;
            uint buflen = 262144;

            // A file smaller than the buffer is copied in a single read.
            if (dataLen < buflen)
                buflen = dataLen;

            byte[] readData = null;
            eofFile = false;

                lock (fileLocker)
                {
                    // FileMode.Create overwrites an existing target, and FileShare.Read lets other
                    // readers open the file while it is being written.
                    destFileStream = new FileStream(destPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    backedFileList.Add(destPath);

                    savedPos = (int)filePosition;
                    // The copy always starts at byte 0; savedPos is restored in finally.
                    Seek(0);

                    while (!eofFile)
                    {
                        lock (cancelSave)
                        {
                            // A cancel leaves the partial file in place and clears the flag so the
                            // next save starts fresh.
                            if ((bool)cancelSave)
                            {
                                cancelSave = false;
                                break;
                            }
                        }

                        // A failed read throws with the last end-of-file status code, which is
                        // HHERR_NOERROR before the first check.
                        if (!Read(buflen, out readData))
                            throw new RemoteFileReadException(ip, FileFullName, lError);
                        destFileStream.Write(readData, 0, readData.Length);

                        dataLen -= buflen;
                        if (dataLen < buflen)
                            buflen = dataLen;
                        // The loop ends when the device reports end of file or when the remaining
                        // count reaches zero, whichever comes first.
                        lError = ExecNetClient.HHNET_EofFile(fileHandle, out eofFile);
                        if (lError != HHERR_CODE.HHERR_NOERROR)
                            throw new RemoteFileReadException(ip, FileFullName, lError);

                        if (dataLen == 0)
                            eofFile = true;
                        if (savingProgressHandler != null)
                        {
                            savingProgressHandler((int)((float)(fileLength - dataLen) / (float)fileLength * 100f));
                        }
                        destFileStream.Flush();                        
                    }
                }

                destFileStream.Close();
                destFileStream = null;

                FileInfo destFile = new FileInfo(destPath);
                // The copy carries the recording's start as its creation time and the later of the
                // last frame time and the start as its write and access times.
                destFile.CreationTime = fileTime;
                destFile.LastWriteTime = lastFrameTime > fileTime ? lastFrameTime : fileTime;
                destFile.LastAccessTime = lastFrameTime > fileTime ? lastFrameTime : fileTime;
            }
            catch (System.Threading.ThreadAbortException a)
            {
                throw a;
            }
            
            catch (Exception lException)
            {
                // The space exception passes through unwrapped; every other failure becomes
                // FrameStreamToFileException with source and target paths.
                if (lException is NotEnoughSpaceOnDriveException)
                    throw lException;
                throw new FrameStreamToFileException(ip, FileFullName, destPath, lException);
            }
            finally
            {
                try
                {
                    // Nested finally blocks set filePosition back to savedPos even if the seek
                    // throws.
                    Seek(savedPos);
                }
                finally
                {
                    filePosition = savedPos;

                    try
                    {
                        // Only a handle this method opened itself is released; a handle that
                        // already existed stays open.
                        if (isOpenedBySelf)
                            UnRegisterFile();
                        if (destFileStream != null)
                        {
                            destFileStream.Close();
                            destFileStream = null;
                        }
                    }
                    catch { }

                    // When eraseCopied is true at this point, every file recorded in
                    // backedFileList is deleted, ignoring per-file errors.
                    if (eraseCopied)
                    {
                        foreach (string fileName in backedFileList)
                        {
                            try
                            {
                                if (File.Exists(fileName))
                                    File.Delete(fileName);
                            }
                            catch { }
                        }
                        backedFileList.Clear();
                    }
                }

                // Cleared last, after cleanup, whether the copy succeeded or not.
                isSavingFileNow = false;
            }

        }
        #endregion

        /// <summary>
        /// Makes a local copy at storageDir/ip/channel/yyyy-MM-dd/ with underscores in the name
        /// replaced by dashes. A copy of the same length already on disk is reused; otherwise the
        /// least recently read copies are closed until enough space is free, and SaveFile does the
        /// copy. Finally the local stream is opened at the current position and this instance joins
        /// the access list.
        /// </summary>
        private void StoreFileInTemp()
        {

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            string dirName = ip.ToString() + @"\" + channel.ToString() + @"\" + fileTime.ToString("yyyy-MM-dd") + @"\";
            string fullName = dirName + FileName.Replace('_', '-');
            bool CanCopy = true;

            // A matching size is taken as proof that the copy is complete, so it is reused and not
            // marked as created by this instance.
            if (File.Exists(storageDir + fullName))
            {
                FileInfo currentFile = new FileInfo(storageDir + fullName);
                if (currentFile.Length == fileLength)
                    CanCopy = false;
            }
            if (CanCopy)
            {
                long FreeBytesAvailable, TotalNumberOfBytes, TotalNumberOfFreeBytes;
                // The first space check looks at the system temp path and the later ones at
                // storageDir, which is under that path by default.
                ToolsClass.GetDirFreeSpace(Path.GetTempPath(), out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
                while (FreeBytesAvailable < 2 * fileLength)
                {
                    // The loop gives up when no open copies are left to close, and copying goes
                    // ahead with whatever space is free.
                    if (fileAccessTimes.Count <= 0)
                        break;
                    // CloseFile on the least recently read copy deletes its file when that
                    // instance created it and removes the instance from the list, which moves this
                    // loop forward.
                    fileAccessTimes[0].CloseFile();
                    ToolsClass.GetDirFreeSpace(storageDir, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
                }

                // The copy goes through SaveFile with an empty suffix, so the local name is the
                // remote name with dashes in place of underscores.
                tempFileMode = false;
                try
                {
                    SaveFile(storageDir + dirName, "");
                }
                finally
                {
                    tempFileMode = true;
                }

                // Marks the copy as created by this instance, so CloseFile deletes it later.
                hasCreatedTemp = true;
            }


            tempFileName = storageDir + fullName;
            // FileShare.ReadWrite lets other instances and writers keep the same file open at the
            // same time.
            stream = new FileStream(tempFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Places the local stream where filePosition stood, so reading continues at the same
            // byte.
            stream.Seek(filePosition, SeekOrigin.Begin);
            lock (fileAccessTimes)
                fileAccessTimes.Add(this);
        }

        /// <summary>
        /// Set by OpenFile from the device's size; 0 means not yet known, which makes FileLength
        /// peek at it.
        /// </summary>
        private long fileLength;

        /// <summary>
        /// Static root for all temp copies; set once in the constructor and shared by every
        /// instance.
        /// </summary>
        private static string storageDir;
        /// <summary>
        /// Path of the local copy; reset to an empty string after CloseFile deletes it.
        /// </summary>
        private string tempFileName;
        private bool hasCreatedTemp = false;
        /// <summary>
        /// True only inside the FileLength getter, so OpenFile releases the handle as soon as it
        /// has the size.
        /// </summary>
        private bool peekSizeOnly = false;

        /// <summary>
        /// Maps each ip value to the instances holding registered handles there; RegisterFile keeps
        /// each list at four entries at most.
        /// </summary>
        private static Dictionary<string, List<FrameStreamMP6onDevice>> openFileTracker;

        /// <summary>
        /// Instances holding open temp copies, ordered from least to most recently read.
        /// </summary>
        private static List<FrameStreamMP6onDevice> fileAccessTimes;

        /// <summary>
        /// Device-side path; FileName, FileFullName and ParseFileName are all computed from it.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Current read offset, updated by Read, Seek and HHNET_ReadNextFrame (through ref);
        /// OpenFile seeks a new handle to it outside temp mode.
        /// </summary>
        private long filePosition;
        /// <summary>
        /// Recording start from the path; it is the base for SeekTime's estimate and the creation
        /// time of saved copies.
        /// </summary>
        private DateTime fileTime;
        private long ID;
        private string login;
        private string pass;
        private ushort port;

        #region FrameStreamMP6 properties

        /// <summary>
        /// When the size is unknown and the stream is closed, opens the file just long enough to
        /// read its size and then releases the handle. Registering during that peek can still close
        /// another instance's handle.
        /// </summary>
        public long FileLength
        {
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
        /// Text after the last backslash; a path with no backslash is returned whole, because
        /// LastIndexOf returns -1 and the substring starts at 0.
        /// </summary>
        public override string FileName
        {
            get { return filePath.Substring(filePath.LastIndexOf('\\') + 1); }
        }

        public override string FileFullName
        {
            get { return filePath; }
        }

        /// <summary>
        /// Reads the offset under fileLocker; setting a negative value is ignored, and setting any
        /// other value seeks there, so a failed remote seek throws from the setter.
        /// </summary>
        public override long StreamPosition
        {
            get
            {
                long tempFilePosition;
                lock (fileLocker)
                {
                    tempFilePosition = filePosition;
                }
                return tempFilePosition;
            }
            set
            {
                if (value >= 0)
                {
                    lock (fileLocker)
                    {
                        Seek(value);
                    }
                }
            }
        }

        #endregion

    }
}
