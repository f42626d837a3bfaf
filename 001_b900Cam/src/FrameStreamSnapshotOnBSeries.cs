/*
 * Serves snapshot frames from a camera's remote archive and copies them to local disk. The
 * constructor stores the connection and a list of remote paths. Open parses each path into a
 * timestamp key in snapshotFiles, which fixes the stream's first and last frame times. LoadFile
 * and SaveFile both fetch bytes through SavePic, which opens the remote file with the
 * ExecNetClient calls, pulls it in chunks through Read over the shared fileHandle field, and
 * closes the handle again. Frames shown by LoadFile are cached under a per-process temp folder
 * tracked in tempFileNames, and Dispose deletes that cache and prunes empty folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using Peldatro.RecordFileStream;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;


namespace b900Cam
{
    /// <summary>
    /// Класс для обработки архива снимков на камерах B900 (B900 Beta, B900 HiLook, MK31-223, MK33-221)
    /// Поставляет кадры, сделанные на заданном интервале, закрепленные за определенной камерой
    /// </summary>
    public class FrameStreamSnapshotOnBSeries : FrameStreamSnapshot
    {        
        #region Fields and Constants

        /// <summary>
        /// Appended to the system temp path to form storageDir; the trailing backslash lets
        /// relative cache paths be concatenated directly.
        /// </summary>
        private const string storageDirSuffix = @"Peldatro\";
        /// <summary>
        /// Private copy of the caller's connection fields, filled field by field in the constructor
        /// and passed to every HHNET_OpenFile call.
        /// </summary>
        ConString devStr = new ConString();
        /// <summary>
        /// Handle of the remote file currently open; SavePic sets it and resets it to IntPtr.Zero,
        /// and Read uses it, so Read only works while SavePic holds a file open.
        /// </summary>
        IntPtr fileHandle;
        /// <summary>
        /// Running count of bytes read through Read; it grows by the requested length on each
        /// successful read.
        /// </summary>
        long filePosition;
        long fileLength;
        /// <summary>
        /// Client id passed to the network SDK; zero means not yet obtained, and SavePic fetches it
        /// once and reuses it for this instance.
        /// </summary>
        long ID;
        /// <summary>
        /// Static, so every instance in the process shares one cache root and Dispose's folder
        /// sweep covers folders made by all of them.
        /// </summary>
        static string storageDir;
        /// <summary>
        /// Static lock taken by SavePic, so remote downloads from all instances run one at a time.
        /// </summary>
        static object accessLocker = new object();
                
        /// <summary>
        /// Кэш загруженных файлов
        /// Ключ - имя файла на сервере, значение - имя файла в локальном кэше.
        /// </summary>
        Dictionary<string, string> tempFileNames = new Dictionary<string, string>();

        #endregion

        /// <summary>
        /// Создает экземпляр класса с заданными настройками
        /// </summary>
        /// <param name="cstr">Структура для текущего клиента</param>
        /// <param name="snapshotFileNames">Список имен файлов со снимками.
        /// <para>
        /// Передается как GetSnapshotFileList для камер B900 Beta и B900 HiLook,
        /// или как System.IO.Directory.GetFiles для камер обновленной линейки MK31-221
        /// </para></param>        
        public FrameStreamSnapshotOnBSeries(ConString cstr, string devName, List<string> snapshotFileNames)
        {                        
            this.snapshotFileNames = snapshotFileNames;
            devStr.channel = cstr.channel;
            this.ip = cstr.ip;
            channel = (int)cstr.channel;
            devStr.ip = cstr.ip;
            devStr.login = cstr.login;
            devStr.password = cstr.password;
            devStr.port = cstr.port;
            this.deviceName = devName;
            // The cache root is computed only once per process, on the first construction.
            if (storageDir == null || storageDir == "")
            {
                storageDir = Path.GetTempPath() + storageDirSuffix;
            }
        }

        /// <summary>
        /// Подготавливает поток кадров к работе.
        /// Прогружает все время последовательно по камере, чтобы знать об имеющихся кадрах
        /// </summary>
        public override void Open()
        {
            if (isOpen)
            {
                return;
            }

            // Ставим замок против начала операций после уничтожения.
            lock (isDisposed)
            {
                // Holding the isDisposed lock for the whole parse keeps Dispose-related checks
                // from interleaving with it; a disposed stream stays unopened.
                if ((bool)isDisposed)
                {
                    return;
                }

                DateTime time = DateTime.MinValue;
                int i;
                DateTime curTime;
                string fileName, resFileName, t;
                if (snapshotFileNames != null)
                {
                    for (i = 0; i < snapshotFileNames.Count; i++)
                    {
                        fileName = snapshotFileNames[i];
                        time = DateTime.MinValue;
                        try
                        {
                            // For a name containing spaces, the path keeps its first 19 characters
                            // plus the tail from the last space, space included, and the list
                            // entry is overwritten with that shortened form.
                            if (fileName.Contains(" "))
                            {
                                t = fileName.Substring(fileName.LastIndexOf(' '));
                                resFileName = fileName.Substring(0, 19);
                                resFileName += t;
                                snapshotFileNames[i] = resFileName;
                            }
                            else
                            {
                                resFileName = fileName;
                            }
                            // Paths must have at least six backslash-separated segments: segment 3
                            // holds the date as yyyy-MM-dd and segment 5 the file name; a shorter
                            // path throws and lands in the catch below.
                            string fn = resFileName.Split('\\')[5];
                            t = fn.Split('.')[0];
                            time = DateTime.ParseExact(t.Substring(0, 8), "HH_mm_ss", System.Threading.Thread.CurrentThread.CurrentCulture);
                            if (t.Length > 8)
                            {
                                // Digits after the eight-character HH_mm_ss part count hundredths
                                // of a second: for "12_30_4512" the extra "12" adds 12 * 10 = 120
                                // ms.
                                time = time.AddMilliseconds(Convert.ToDouble(t.Substring(8)) * 10);
                            }

                            // The date comes from the unmodified fileName, not resFileName, so the
                            // space-trimming above cannot shift segment 3.
                            curTime = DateTime.ParseExact(fileName.Split('\\')[3], "yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture);
                            time = curTime.AddHours(time.Hour).AddMinutes(time.Minute).AddSeconds(time.Second).AddMilliseconds(time.Millisecond);
                            // When two files share a timestamp, only the first one found is
                            // mapped; the later one stays in snapshotFileNames but gets no key.
                            if (!snapshotFiles.ContainsKey(time))
                            {
                                snapshotFiles.Add(time, resFileName);
                            }                  
                            time = DateTime.MinValue;
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.Publish(new FileTimeParsingException(fileName, e));
                            // A path that fails to parse is dropped from the list, and i is
                            // stepped back so the element that slid into slot i is not skipped.
                            snapshotFileNames.RemoveAt(i);
                            i--;
                        }
                    }

                    if (snapshotFiles.Count > 0)
                    {
                        firstFrameTime = snapshotFiles.Keys.First();
                        // The stream position is the binary form of the first frame's DateTime,
                        // not a byte offset.
                        streamPosition = firstFramePosition = firstFrameTime.ToBinary();
                        lastFrameTime = snapshotFiles.Keys.Last();
                        // Duration is in milliseconds between the first and last keys; with one
                        // frame it is zero.
                        duration = (long)(lastFrameTime - firstFrameTime).TotalMilliseconds;
                    }
                }
                isOpen = true;
            }
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Only files recorded in tempFileNames are removed here; SavePic may already have
            // deleted some of them while freeing space, hence the Exists check.
            foreach (string file in tempFileNames.Values)
            {
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }

            // The sweep follows LoadFile's layout, storageDir\ip\channel\date\file: top level per
            // ip, second per channel, third per date.
            DirectoryInfo storage = new DirectoryInfo(storageDir);
            DirectoryInfo[] cur = storage.Exists ? storage.GetDirectories() : null;
            DirectoryInfo[] temp;
            
            if (cur != null)
            {
                foreach (DirectoryInfo dir in cur)
                {
                    temp = dir.GetDirectories();
                    if (temp == null || temp.Length == 0)
                    {
                        // An ip folder with no subfolders is removed recursively, together with
                        // any loose files inside it.
                        dir.Delete(true);                        
                    }
                    else
                    {
                        foreach (DirectoryInfo tempDir in temp)
                        {
                            DirectoryInfo[] file = tempDir.GetDirectories();
                            if (file == null || file.Length == 0)
                            {
                                // Non-recursive delete, used for a channel folder that has no date
                                // folders left.
                                tempDir.Delete();
                            }
                            else
                            {
                                foreach (DirectoryInfo tempFile in file)
                                {
                                    // A date folder is removed only if it holds no files, so
                                    // frames cached by another live instance survive.
                                    FileInfo[] files = tempFile.GetFiles();
                                    if (files == null || files.Length == 0)
                                    {
                                        tempFile.Delete(true);                                        
                                    }
                                }
                                file = tempDir.GetDirectories();
                                if (file == null || file.Length == 0)
                                {
                                    tempDir.Delete();
                                }
                            }
                        }
                    }
                    // The ip folder is checked again because the inner pass may have just emptied
                    // it.
                    temp = dir.GetDirectories();
                    if (temp == null || temp.Length == 0)
                    {
                        dir.Delete(true);                        
                    }
                }
            }
        }

        protected override Bitmap LoadFile(string fileName)
        {            
            string tempFile;
            if (!tempFileNames.ContainsKey(fileName))
            {                
                // Cache path is ip\channel\dateSegment\fileSegment under storageDir; the remote
                // name is the key, so each remote file is downloaded once per instance.
                tempFile = devStr.ip.ToString() + "\\" + devStr.channel.ToString() + "\\" + fileName.Split('\\')[3] + "\\" + fileName.Split('\\')[5];
                // If SavePic returns early because the stream was disposed, no file is written and
                // the Exists check below yields null.
                SavePic(storageDir + tempFile, fileName);
                tempFileNames.Add(fileName, storageDir + tempFile);
            }

            string tempName = "";
            if (tempFileNames.ContainsKey(fileName))
            {
                tempName = tempFileNames[fileName];
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(tempName);
                if (fileInfo.Exists)
                {
                    try
                    {
                        // The decoded image is copied into a new Bitmap. The Image.FromFile object
                        // itself is disposed here, so the cached file is released.
                        using (Image loaded = Image.FromFile(tempName, true))
                        {
                            return new Bitmap(loaded);
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        // Thread aborts are rethrown as they are, so they are not wrapped into
                        // SnapshotLoadException like other load errors.
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw new SnapshotLoadException(tempName, e);
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public override void SaveFile(string destPath, string typeSuffix)
        {
            // All save flags are reset together under the cancelSave lock before the batch starts,
            // so a cancel left over from an earlier run does not stop this one.
            lock (cancelSave)
            {
                cancelSave = false;
                eraseCopied = false;
                isSavingFileNow = true;
                backedFileList.Clear();
            }
            try
            {
                for (int i = 0; i < snapshotFileNames.Count; i ++)
                {
                    // Проверяем отмену операции загрузки снимков
                    lock (cancelSave)
                    {
                        // A cancel request is consumed here: the flag is cleared and the loop
                        // ends, leaving already copied files in place unless eraseCopied is set.
                        if ((bool)cancelSave)
                        {
                            cancelSave = false;
                            break;
                        }
                    }
                    string currentFile = snapshotFileNames[i];

                    try
                    {                        
                        // Only the directory part of destPath is used. The remote file name gets
                        // underscores turned into dashes, then typeSuffix is inserted before
                        // ".jpg": "12_30_45.jpg" with suffix "_x" becomes "12-30-45_x.jpg", the
                        // suffix's own underscore kept.
                        string dstFileName = Path.GetDirectoryName(destPath) + @"\" + currentFile.Split('\\')[5].Replace('_', '-').Replace(".jpg", typeSuffix + ".jpg");

                        SavePic(dstFileName, currentFile);
                        backedFileList.Add(dstFileName);

                        if (savingProgressHandler != null)
                        {
                            // Progress is the percentage of files processed, truncated by the int
                            // cast: file 3 of 8 gives 37.
                            savingProgressHandler(((int)(((float)(i + 1)) / ((float)snapshotFileNames.Count) * 100)));
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Оставлено специально. Пусть молча, гад, отрабатывает, чтобы мы смогли закрыть поток
                    }
                    catch (RemoteSnapshotSaveCriticalException e)
                    {
                        // A critical save error ends the whole batch; the finally block still
                        // runs.
                        throw e;
                    }
                    catch (Exception ex)
                    {
                        // Any other per-file error is published and the loop moves on to the next
                        // file.
                        ExceptionManager.Publish(ex);
                    }
                }
            }
            finally
            {
                // When eraseCopied was set during the run, every file this batch copied is
                // deleted, ignoring individual delete failures.
                if (eraseCopied)
                {
                    foreach (string fileName in backedFileList)
                    {
                        try
                        {
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }
                        }
                        catch
                        {
                            // Ничего не делаем
                        }
                    }
                    backedFileList.Clear();
                }
                isSavingFileNow = false;
            }
        }

        public void SavePic(string destPath, string fileName)
        {
            // The lock spans open, read and close, so fileHandle and the other shared fields are
            // not changed by a concurrent SavePic.
            lock (accessLocker)
            {
                HHERR_CODE error = HHERR_CODE.HHERR_FAILURE;
                try
                {
                    HHOPEN_FILE_INFO fileInfo = new HHOPEN_FILE_INFO();

                    // Socket timeout and the "rb" open mode are written into fixed-size byte
                    // buffers that the SDK structure carries.
                    fileInfo.dwSocketTimeOut = 10000;
                    fileInfo.szOpenMode = new byte[5];
                    byte[] tempBytes = ToolsClass.StrToByte("rb");
                    Array.Copy(tempBytes, fileInfo.szOpenMode, tempBytes.Length);
                    // The SDK client id is requested only on the first download and then kept in
                    // ID for later ones.
                    if (ID == 0)
                    {
                        fileInfo.dwClientID = (uint)NetClientStartup.GetID();
                        ID = fileInfo.dwClientID;
                    }
                    fileInfo.dwClientID = (uint)ID;
                    // The remote path is copied into a 260-byte buffer; a longer path makes
                    // Array.Copy throw, which the outer catch wraps as
                    // RemoteSnapshotSaveException.
                    fileInfo.hhFile.szFileName = new byte[260];
                    tempBytes = ToolsClass.StrToByte(fileName);
                    Array.Copy(tempBytes, fileInfo.hhFile.szFileName, tempBytes.Length);

                    fileInfo.szDeviceName = new byte[33];
                    fileInfo.hhFile.szServerIP = new byte[129];
                    fileInfo.hhFile.szUserName = new byte[17];
                    fileInfo.hhFile.szUserPassword = new byte[17];

                    string tempDName;
                    // The device name is cut at its last dash, so "CAM-2" is sent as "CAM"; a name
                    // without a dash is sent unchanged.
                    if (deviceName.LastIndexOf('-') >= 0)
                    {
                        tempDName = deviceName.Substring(0, deviceName.LastIndexOf('-'));
                    }
                    else
                    {
                        tempDName = deviceName;
                    }
                    #region Необходимый вызов и охрана

                    // Seeding error with a nonzero code makes the retry loop run at least once.
                    error = (HHERR_CODE)102;

                    DateTime startTime = DateTime.Now;
                    // Open is retried with 5-second pauses until it succeeds, the stream is
                    // disposed (then the method returns without writing anything) or more than 30
                    // seconds have passed, so about six attempts are made.
                    while (error != 0)
                    {
                        lock (isDisposed)
                        {
                            if ((bool)isDisposed)
                            {
                                return;
                            }
                        }

                        if ((DateTime.Now - startTime).TotalSeconds > 30)
                        {
                            // Тревога! Прошло слишком много времени со старта попыток открытия файла.
                            throw new RemoteFileOpeningTimeoutException(ip, FileFullName, error);
                        }
                        error = HHERR_CODE.HHERR_NONE;
                        error = ExecNetClient.HHNET_OpenFile(devStr.ip,
                            devStr.port, tempDName,
                            devStr.login, devStr.password, ref fileInfo, out fileHandle);
                        if (error != HHERR_CODE.HHERR_NONE)
                        {
                            // After a failed open, any handle the SDK still returned is closed and
                            // cleared so the next attempt starts clean.
                            Thread.Sleep(5000);
                            if (fileHandle != IntPtr.Zero)
                            {
                                try
                                {
                                    ExecNetClient.HHNET_CloseFile(fileHandle);
                                }
                                catch { }
                                finally
                                {
                                    fileHandle = IntPtr.Zero;
                                }
                            }
                        }
                    }
                    #endregion

                    if (fileHandle == IntPtr.Zero)
                    {
                        throw new RemoteFileOpeningException(ip, FileFullName, error);
                    }

                    // The file is rewound to offset 0 before copying; only a HHERR_FILE_SEEKOFF
                    // result is treated as fatal here and after the EOF query.
                    error = ExecNetClient.HHNET_SeekFile(fileHandle, 0, 0);
                    if (error == HHERR_CODE.HHERR_FILE_SEEKOFF)
                    {
                        throw new RemoteFileOpeningException(ip, FileFullName, error);
                    }

                    bool eof;
                    error = ExecNetClient.HHNET_EofFile(fileHandle, out eof);
                    if (error == HHERR_CODE.HHERR_FILE_SEEKOFF)
                    {
                        throw new RemoteFileOpeningException(ip, FileFullName, error);
                    }
                    // The size reported by the open call in fileInfo drives both the copy-skip
                    // check and the chunked read.
                    fileLength = fileInfo.dwFileSize;

                    // A destination that already exists with exactly the remote size counts as
                    // already downloaded and is not fetched again.
                    bool needsCopy = true;
                    if (File.Exists(destPath))
                    {
                        FileInfo destInfo = new FileInfo(destPath);
                        if (destInfo.Length == fileLength)
                            needsCopy = false;
                    }
                    if (needsCopy)
                    {
                        DirectoryInfo destDir = new DirectoryInfo(Path.GetDirectoryName(destPath));
                        if (!destDir.Exists)
                            destDir.Create();

                        // At least twice the file size must be free; cached frames are deleted one
                        // by one, taking the first entry the dictionary enumerates, until that
                        // holds, and NotEnoughSpaceOnDriveException is thrown once the cache is
                        // empty.
                        ToolsClass.GetDirFreeSpace(Path.GetTempPath(), out long freeSpace, out long totalSpace, out long totalFreeSpace);
                        while (freeSpace < 2 * fileLength)
                        {
                            if (tempFileNames.Count > 0)
                            {
                                File.Delete(tempFileNames.Values.ToArray()[0]);
                                tempFileNames.Remove(tempFileNames.Keys.ToArray()[0]);
                            }
                            else
                            {
                                throw new NotEnoughSpaceOnDriveException(ip, FileFullName, freeSpace);
                            }

                            ToolsClass.GetDirFreeSpace(storageDir, out freeSpace, out totalSpace, out totalFreeSpace);
                        }                        

                        uint remaining = (uint)fileLength;
                        // Reads go in 256 KiB chunks, the last one shrunk to what is left: a
                        // 600000-byte file is read as 262144, 262144 and 75712 bytes, after which
                        // remaining is 0 and the loop ends.
                        uint chunkSize = 262144;
                        if (remaining < chunkSize)
                            chunkSize = remaining;
                        byte[] savedFile = null;
                        eof = false;
                        using (FileStream output = new FileStream(destPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                        {
                            try
                            {
                                while (!eof)
                                {
                                    // Read fails unless it returns exactly chunkSize bytes, so a
                                    // short read aborts the copy.
                                    if (!Read(chunkSize, out savedFile))
                                    {
                                        throw new RemoteFileReadException(ip, FileFullName, error);
                                    }
                                    output.Write(savedFile, 0, savedFile.Length);                                    
                                    // remaining is unsigned, so chunkSize has to be clamped before
                                    // the next subtraction or it would wrap around.
                                    remaining -= chunkSize;
                                    if (remaining < chunkSize)
                                        chunkSize = remaining;
                                    
                                    error = ExecNetClient.HHNET_EofFile(fileHandle, out eof);
                                    if (error != 0)
                                    {
                                        throw new RemoteFileReadException(ip, FileFullName, error);
                                    }                                
                                    
                                    // Reaching zero remaining bytes ends the loop even when the
                                    // SDK has not yet reported end of file.
                                    if (remaining == 0)
                                        eof = true;

                                    output.Flush();
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                
                            }
                            finally
                            {                                
                                output.Close();
                            }
                        }

                        // The file's creation, write and access times are set to the capture
                        // moment parsed from the remote path, down to whole seconds; if parsing
                        // fails they get the default DateTime value.
                        DateTime date = new DateTime();
                        try
                        {
                            date = DateTime.ParseExact(fileName.Split('\\')[3], "yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture);
                            string s0 = fileName.Split('\\')[5];
                            string tempTime = s0.Split('.')[0];
                            string[] tempArr = tempTime.Split('_');
                            // The third time part is cut to two digits, so "12_30_4512" is parsed
                            // as 12:30:45.
                            if (tempArr[2].Length > 2)
                            {
                                tempArr[2] = tempArr[2].Substring(0, 2);
                            }
                            tempTime = tempArr[0] + "_" + tempArr[1] + "_" + tempArr[2];
                            DateTime time = DateTime.ParseExact(tempTime, "HH_mm_ss", System.Threading.Thread.CurrentThread.CurrentCulture);
                            date = date.AddHours(time.Hour).AddMinutes(time.Minute).AddSeconds(time.Second);
                        }
                        catch
                        {
                        }
                        FileInfo finfo = new FileInfo(destPath);
                        finfo.CreationTime = date;
                        finfo.LastWriteTime = date;
                        finfo.LastAccessTime = date;
                    }
                }
                catch (ThreadAbortException)
                {
                    // Наличие этой ветки обязательно, чтобы отловить звонок на прерывание
                }
                catch (Exception ex)
                {
                    // An SDK parameter error is escalated to RemoteSnapshotSaveCriticalException,
                    // which SaveFile rethrows to stop the batch; every other failure is a plain
                    // RemoteSnapshotSaveException.
                    if (error != HHERR_CODE.HHERR_PARAMISERROR)
                    {
                        throw new RemoteSnapshotSaveException(ip, fileName, error, ex);
                    }
                    else
                    {
                        throw new RemoteSnapshotSaveCriticalException(ip, fileName, new RemoteSnapshotSaveException(ip, fileName, error, ex));
                    }
                }
                finally
                {
                    try
                    {
                        if (fileHandle != IntPtr.Zero)
                        {
                            try
                            {
                                // Closing is tried up to three times, each failure published; the
                                // handle is cleared afterwards whether or not a close succeeded.
                                for (int i = 0; i < 3; i++)
                                {
                                    try
                                    {
                                        error = ExecNetClient.HHNET_CloseFile(fileHandle);
                                        if (error == HHERR_CODE.HHERR_NONE)
                                            break;
                                        else
                                            ExceptionManager.Publish(new RemoteFileCloseException(ip, fileName, error));
                                    }
                                    catch (Exception e)
                                    {
                                        ExceptionManager.Publish(new RemoteFileCloseException(ip, fileName, error, e));
                                    }
                                }
                            }
                            finally
                            {
                                fileHandle = IntPtr.Zero;
                            }
                        }
                    }
                    catch
                    {
                        // Специально ничего не делаем. Даже если не получилось закрыть - ничего страшного:
                        // Рекомендуют проверять несколько раз. Типа не закрылся и не закрылся, не хватило операции - повторно закроется потом.
                    }
                }
            }
        }

        /// <summary>
        /// Reads exactly length bytes from the file SavePic opened, retrying the SDK call up to
        /// three times; it returns false when disposed or when the read fails or comes back short.
        /// </summary>
        private bool Read(uint length, out byte[] readData)
        {
            readData = null;

            // Ставим замок против начала операций после уничтожения.
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                {
                    return false;
                }
            }

            HHERR_CODE error = (HHERR_CODE)100;
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    // Ставим замок против начала операций после уничтожения.
                    lock (isDisposed)
                    {
                        if ((bool)isDisposed)
                        {
                            return false;
                        }
                    }

                    error = ExecNetClient.HHNET_ReadFile(fileHandle, length, 1, out readData);

                    if (error == HHERR_CODE.HHERR_NONE)
                    {
                        break;
                    }
                }

                // A short read counts as a failure even if the SDK returned success, so SavePic
                // never writes a partial chunk.
                if (error != HHERR_CODE.HHERR_NONE || readData.Length != length)
                {
                    ExceptionManager.Publish(new RemoteFileReadException(ip, FileFullName, error));
                    return false;
                }
                else
                {
                    // filePosition grows only on a complete read.
                    filePosition += length;
                }
            }
            catch (ThreadAbortException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new RemoteFileReadException(ip, FileFullName, error, e);
            }

            return !(readData == null);
        }        
    }
}
