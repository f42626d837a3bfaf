/*
 * Plays an M3U playlist, read from HTTP or from a local file, as one continuous frame stream built
 * from its segment files. Open copies the playlist to a temp file once and hands it to
 * LoadFileFromPlayList on the thread pool. AutoRefresh then downloads the playlist again about
 * every three seconds and parses each new copy. Each segment line not seen before is copied to a
 * temp file, wrapped in a FrameStreamFFmpeg and appended to frameStreamsTs, which GetFrame,
 * GetNearIntraPosition and GetNextFrame read under its lock and which RemoveObsoleteFiles trims.
 * tmpFiles maps every source name to its temp copy, and Dispose stops the loops before deleting
 * those copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.ApplicationEnviroment;
using Peldatro.CameraStream;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Byte positions run through the loaded segments in the order they were appended, so a
    /// position only stays valid until RemoveObsoleteFiles drops an earlier segment.
    /// </summary>
    public class FrameStreamM3U : FrameStream
    {
        public class FrameStreamM3UEventArgs : EventArgs
        {
            public DateTime EventTime { get; private set; }
            public string FileName { get; private set; }

            public FrameStreamM3UEventArgs(string fileName)
            {
                // EventTime is the local clock when the event is raised, not a time taken from the
                // file.
                EventTime = DateTime.Now;
                FileName = fileName;
            }
        }

        public delegate void FileLoadedDelegate(object sender, FrameStreamM3UEventArgs args);
        public delegate void FilePlayBeginDelegate(object sender, FrameStreamM3UEventArgs args);
        public delegate void FileDeleteDelegate(object sender, FrameStreamM3UEventArgs args);
        /// <summary>
        /// Raised after a segment is copied, before it joins frameStreamsTs; handler exceptions are
        /// published and swallowed.
        /// </summary>
        public event FileLoadedDelegate FileLoaded;
        /// <summary>
        /// Raised whenever a read starts on a segment, including each successful GetFrame call,
        /// even on the same segment.
        /// </summary>
        public event FilePlayBeginDelegate FilePlayBegin;
        /// <summary>
        /// Raised by RemoveObsoleteFiles for each segment it drops.
        /// </summary>
        public event FileDeleteDelegate FileDelete;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FrameStreamM3U));

        /// <summary>
        /// Pairs a segment reader with its #EXTINF value and the moment it was loaded, which
        /// decides when it expires.
        /// </summary>
        private class PartFrameStream
        {
            public FrameStreamFFmpeg FrameStream { get; private set; }
            /// <summary>
            /// Whole number captured by fileDurationTemplate from the #EXTINF line that came before
            /// the segment's line.
            /// </summary>
            public int SpecifiedDuration { get; private set; }
            /// <summary>
            /// RemoveObsoleteFiles drops the segment two minutes after this time, whether or not it
            /// has been played.
            /// </summary>
            public DateTime Timetag { get; private set; }
            public long TotalBytes { get { return FrameStream == null ? 0 : FrameStream.TotalBytes; } }
            public DateTime LastFrameTime { get { return FrameStream == null ? DateTime.MinValue : FrameStream.LastFrameTime; } }
            public string FileFullName { get { return FrameStream == null ? "" : FrameStream.FileFullName; } }
            /// <summary>
            /// Divides the reader's Duration by 1000, so 9970 gives 9.97.
            /// </summary>
            public double ActualDuration { get { return FrameStream == null ? 0 : (double)FrameStream.Duration / 1000; } }

            public PartFrameStream(FrameStreamFFmpeg frameStream, int specifiedDuration)
            {
                FrameStream = frameStream;
                SpecifiedDuration = specifiedDuration;
                Timetag = DateTime.Now;
            }
        }

        public static long createdM3UFileCounter = 0;
        public static long disposedM3UFileCounter = 0;

        private string playListUri = "";
        private string fullPlayListUri { get { return playListUri + (!string.IsNullOrEmpty(UserSessionId) ? "&session=" + UserSessionId : ""); } }
        /// <summary>
        /// Both names return the playlist URI without the session parameter.
        /// </summary>
        public override string FileName { get { return playListUri; } }
        public override string FileFullName { get { return playListUri; } }
        public string UserSessionId { get; set; }
        /// <summary>
        /// Segment keys stay here until Dispose, even after RemoveObsoleteFiles deletes their
        /// files, so an expired segment still listed in the playlist is not downloaded again. An
        /// empty value marks a playlist copy that AutoRefresh has already deleted.
        /// </summary>
        private Dictionary<string, string> tmpFiles = new Dictionary<string, string>();    // <playlistFullName, tmpFullName>
        /// <summary>
        /// Set while no copy or parse is running; Dispose waits on it before deleting temp files.
        /// </summary>
        private ManualResetEventSlim tmpFilesEvent = new ManualResetEventSlim(true);
        /// <summary>
        /// Set only by Dispose; it ends the refresh loop, stops a parse between lines and abandons
        /// a pending HTTP read.
        /// </summary>
        private ManualResetEvent stopLoadEvent = new ManualResetEvent(false);
        private List<PartFrameStream> frameStreamsTs = new List<PartFrameStream>();
        /// <summary>
        /// -1 means GetNextFrame has not started yet; otherwise it indexes frameStreamsTs.
        /// </summary>
        private int currentFrameStreamIndex = -1;
        /// <summary>
        /// Set when the first segment is added; every read method waits up to 10 s for it.
        /// </summary>
        private ManualResetEventSlim frameStreamOpened = new ManualResetEventSlim(false);
        /// <summary>
        /// Captures only the leading digits, so "#EXTINF:6.006," yields 6.
        /// </summary>
        private Regex fileDurationTemplate = new Regex(@"^#EXTINF:(?<duration>\d+){1}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Starts unset, so AutoRefresh's first pass waits until the parse queued by Refresh has
        /// finished.
        /// </summary>
        private ManualResetEventSlim loadFileFromPlayListComplete = new ManualResetEventSlim(false);
        private CancellationTokenSource closeFileTokenSource;
        private CancellationToken closeFileToken;
        /// <summary>
        /// Sent as X-Playback-Session-Id on every HTTP request this instance makes.
        /// </summary>
        private string playerSessionId = Guid.NewGuid().ToString();

        /// <summary>
        /// Nothing is loaded here; loading starts in Open.
        /// </summary>
        public FrameStreamM3U(string playListUri)
        {
            this.playListUri = playListUri;
            firstFrameTime = DateTime.Now;
            closeFileTokenSource = new CancellationTokenSource();
            closeFileToken = closeFileTokenSource.Token;
        }

        /// <summary>
        /// Refresh runs on the caller's thread, so a playlist that cannot be loaded throws
        /// FileOpeningException from Open before the two background loops are queued.
        /// </summary>
        public override void Open()
        {
            if (!isOpen)
            {
                isOpen = true;
                Refresh();
                ThreadPool.QueueUserWorkItem(AutoRefresh);
                ThreadPool.QueueUserWorkItem(RemoveObsoleteFiles);
            }
        }

        /// <summary>
        /// Copies the playlist once and queues its parse; it returns before any segment is loaded,
        /// and readers block on frameStreamOpened instead.
        /// </summary>
        public void Refresh()
        {
            try
            {
                // The empty-name exception is wrapped into FileOpeningException by the catch
                // below.
                if (string.IsNullOrEmpty(playListUri)) throw new SourceNameParseException("");

                // GetTempFileName creates an empty .tmp file; only its unique name is kept, given
                // the playlist's extension, and the file is deleted. For example "tmpA1B2.tmp"
                // with ".../index.m3u8" becomes "tmpA1B2.m3u8".
                string tmpName = System.IO.Path.GetTempFileName();
                string tmpNameEx = tmpName.Replace(".tmp", System.IO.Path.GetExtension(playListUri.Replace("/", "\\")));
                File.Delete(tmpName);

                // LoadFile publishes its errors instead of throwing, so a missing entry is the
                // only sign of failure here.
                LoadFile(fullPlayListUri, tmpNameEx);
                if (tmpFiles.Count == 0 || !tmpFiles.ContainsKey(fullPlayListUri)) throw new PlaylistLoadException(fullPlayListUri);

                // The parse runs on the pool with the temp path as its state object.
                ThreadPool.QueueUserWorkItem(LoadFileFromPlayList, tmpFiles[fullPlayListUri]);
            }
            catch (ThreadAbortException) { }
            catch (Exception e) { throw new FileOpeningException(FileFullName, e); }
        }

        /// <summary>
        /// Repeats download and parse until Dispose. It waits for the previous parse first, because
        /// deleting the playlist copy while it is still being read would break that parse.
        /// </summary>
        private void AutoRefresh(object oparam)
        {
            try
            {
                while (!stopLoadEvent.WaitOne(0) && !closeFileToken.IsCancellationRequested)
                {
                    // Throws OperationCanceledException on Dispose, which ends the loop quietly.
                    loadFileFromPlayListComplete.Wait(closeFileToken);
                    // Blanking the entry makes the check below skip parsing if the next download
                    // fails, instead of reading a file that is gone.
                    lock (tmpFiles)
                        if (tmpFiles.ContainsKey(fullPlayListUri))
                            try { File.Delete(tmpFiles[fullPlayListUri]); tmpFiles[fullPlayListUri] = ""; }
                            catch { }

                    DateTime mainCycleBegining = DateTime.Now;
                    string tmpName = Path.GetTempFileName();
                    string tmpNameEx = tmpName.Replace(".tmp", Path.GetExtension(playListUri.Replace("/", "\\")));
                    File.Delete(tmpName);

                    // Same temp naming as Refresh; a fresh file per cycle.
                    LoadFile(fullPlayListUri, tmpNameEx);

                    if (tmpFiles.ContainsKey(fullPlayListUri) && !string.IsNullOrEmpty(tmpFiles[fullPlayListUri]))
                        LoadFileFromPlayList(tmpFiles[fullPlayListUri]);        // Эта функция работает до тех пор, пока файл в плейлисте не появиться, менее 3 сек. Возможно что он уже появился
                                                                                // но если он не появится, то мы не дождемся окончания цикла, что нужно для обновления части плейлиста с теми файлами, которые уже
                                                                                // созданы. Если не дождаться, то файл плейлиста будет удаляться потом каждые 3 секунды, и мы никогда его не прочитаем и не узнаем
                                                                                // что эти файлы созданы

                    double shift = (DateTime.Now - mainCycleBegining).TotalMilliseconds;
                    // A cycle that took 1200 ms sleeps 1800 ms; one that took 3500 ms starts the
                    // next cycle at once.
                    if (shift < 3000) Thread.Sleep((int)(3000 - shift));            // Файл плейлиста создается раз в 2 секунды. Если процесс загрузки и обработки длился меньше 3 сек, то мы ждем полных три секунды
                    // если больше, то сразу начинаем новый цикл
                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception e) { ExceptionManager.Publish(new PlaylistAutoRefreshException(fullPlayListUri, e)); }
        }

        /// <summary>
        /// Copies a playlist or segment to a temp file and records it in tmpFiles only on success.
        /// A failed copy is deleted and published, never thrown.
        /// </summary>
        private void LoadFile(string sourceFileName, string destinationFileName = "")
        {
            // The pool thread takes the application culture before the localized log text is
            // formatted.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            if (log.IsDebugEnabled) log.Debug(string.Format(Messages.Log_FileLoadStart, sourceFileName, destinationFileName, "", ""));
            // A parse resets tmpFilesEvent before calling this method for each segment, so here it
            // is only set again when it was set on entry. That keeps the event reset for the whole
            // parse.
            bool wasEnable = tmpFilesEvent.IsSet;        // сохраняем состояние события, чтобы имели смысл и имеет ли оно право менять состояние этого события, от чего зависит состоянии объекта
            try
            {
                if (string.IsNullOrEmpty(destinationFileName))
                {
                    string tmpName = System.IO.Path.GetTempFileName();
                    destinationFileName = tmpName.Replace(".tmp", System.IO.Path.GetExtension(sourceFileName.Replace("/", "\\")));
                    File.Delete(tmpName);
                }

                tmpFilesEvent.Reset();
                // The scheme selects the request type. A relative segment line is not an absolute
                // URI, so Create throws and the segment is published as a failed copy.
                WebRequest request = WebRequest.Create(sourceFileName);
                if (request is HttpWebRequest)
                    LoadFileFromHttp((HttpWebRequest)request, destinationFileName);
                else if (request is FileWebRequest)
                {
                    // Disk copies are only allowed for the playlist itself or when the playlist is
                    // local, so an HTTP playlist cannot pull file segments.
                    if (sourceFileName != fullPlayListUri && !IsLocalPlayList())
                        throw new UnknownRequestTypeException(request.GetType(), sourceFileName);
                    LoadFileFromDiskFile(sourceFileName, destinationFileName);
                }
                else throw new UnknownRequestTypeException(request.GetType(), sourceFileName);

                // A newer playlist copy replaces the old path under the same key.
                lock (tmpFiles)
                    if (tmpFiles.ContainsKey(sourceFileName))
                        tmpFiles[sourceFileName] = destinationFileName;
                    else
                        tmpFiles.Add(sourceFileName, destinationFileName);
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // A failed copy gets no entry, so its partial file is deleted here.
                try { File.Delete(destinationFileName); } catch { }
                ExceptionManager.Publish(new LocalCopyFileException(FileFullName, "FrameStreamM3U", e));
            }
            finally { if (wasEnable) tmpFilesEvent.Set(); }
        }

        /// <summary>
        /// Streams the response into the file in 20 KB chunks, flushing each chunk so the partly
        /// written file can be read.
        /// </summary>
        private void LoadFileFromHttp(HttpWebRequest request, string destinationFileName)
        {
            FileStream fs = null;
            Stream stream = null;
            int readed = 0;
            byte[] buffer = new byte[20480];
            long allReaded = 0;
            long contentLenght = 0;
            WebResponse response = null;
            try
            {
                request.ProtocolVersion = HttpVersion.Version11;  // прокси не умеют работать с 1.0 версией
                request.Method = "GET";
                request.UserAgent = @"FrameStreamM3U version 0.3";
                // Each request gets its own proxy object instead of the default proxy settings.
                request.Proxy = new WebProxy();
                request.Headers.Add("X-Playback-Session-Id", playerSessionId);
                if (log.IsDebugEnabled) log.Debug(string.Format(Messages.Log_StreamRequestSended, request.RequestUri));

                response = request.GetResponse();
                stream = response.GetResponseStream();
                // ContentLength is -1 when the server sends no length; the loop then reads until a
                // zero-byte read.
                contentLenght = response.ContentLength;

                // FileShare.Read lets other readers open the file while it is being written.
                fs = new FileStream(destinationFileName, FileMode.Create, FileAccess.Write, FileShare.Read);

                // With a length of 50000 the reads are 20480, 20480 and 9040 bytes, and then the
                // condition ends the loop.
                while (!isDisposed && (contentLenght < 0 || allReaded < contentLenght))
                {
                    IAsyncResult t = stream.BeginRead(buffer, 0, buffer.Length, null, null);
                    // Index 1 means stopLoadEvent fired; the method returns without throwing,
                    // while finally still closes everything and logs the shortfall.
                    if (WaitHandle.WaitAny(new WaitHandle[] { t.AsyncWaitHandle, stopLoadEvent }) == 0)
                    {
                        readed = stream.EndRead(t);
                        if (readed > 0)
                        {
                            allReaded += readed;
                            fs.Write(buffer, 0, readed);
                            fs.Flush();
                        }
                        else break;
                    }
                    else return;
                }
                // A body cut short with a known length becomes a TmpFileStreamReadException, so
                // LoadFile deletes the partial file. An unknown length (-1) never takes this path.
                if (allReaded < contentLenght)
                    throw new EndOfStreamException();
            }
            catch (ThreadAbortException) { }
            catch (Exception e) { throw new TmpFileStreamReadException(FileFullName, "FrameStreamM3U", allReaded, contentLenght, e); }
            finally
            {
                if (fs != null)
                {
                    try { try { fs.Dispose(); } catch { } } finally { fs = null; }
                }
                if (stream != null)
                {
                    try { try { stream.Close(); stream.Dispose(); } catch { } } finally { stream = null; }
                }
                if (response != null)
                {
                    response.Close();
                    response = null;
                }

                buffer = null;
                // Logs any shortfall, including one caused by the stop signal above.
                if (allReaded < contentLenght) log.Error(string.Format(Messages.Log_FileLoadTermination, request.RequestUri, allReaded, contentLenght, ""));
            }
        }

        private bool IsLocalPlayList()
        {
            Uri uri;
            return Uri.TryCreate(playListUri, UriKind.Absolute, out uri) && uri.IsFile;
        }

        private void LoadFileFromDiskFile(string sourceFileName, string destinationFileName)
        {
            // Without overwrite, Copy fails if the destination exists; each destination is a fresh
            // temp name.
            File.Copy(sourceFileName, destinationFileName);
        }

        /// <summary>
        /// Takes object so it can be queued as a thread-pool callback. Each non-comment line not
        /// yet in tmpFiles is treated as a segment URI.
        /// </summary>
        private void LoadFileFromPlayList(object playListFile)
        {
            string line;
            int duration;
            Match match;
            PartFrameStream fs;
            try
            {
                if (playListFile == null || string.IsNullOrEmpty((string)playListFile)) throw new UnknownPlaylistNameException();

                if (loadFileFromPlayListComplete != null) loadFileFromPlayListComplete.Reset();

                // Held reset for the whole parse, so Dispose waits up to 5 s for it to finish.
                tmpFilesEvent.Reset();
                using (TextReader tr = new StreamReader((string)playListFile))
                {
                    // duration is not cleared after use, so a segment line without its own #EXTINF
                    // takes the previous value.
                    duration = 0;
                    fs = null;
                    // Dispose stops the parse between lines; the remaining segments are not
                    // loaded.
                    while (!stopLoadEvent.WaitOne(0) && (line = tr.ReadLine()) != null)
                    {
                        match = fileDurationTemplate.Match(line);
                        if (match != Match.Empty)
                            duration = Convert.ToInt32(match.Groups["duration"].Value);
                        else if (line.Length > 0 && line.Substring(0, 1) != "#" && !tmpFiles.ContainsKey(line))
                        {
                            // A failed download leaves no key, so the next refresh of the playlist
                            // tries that segment again.
                            LoadFile(line);
                            if (tmpFiles.ContainsKey(line))
                            {
                                OnFileLoaded(Path.GetFileName(line));
                                lock (frameStreamsTs)
                                {
                                    //              Новый файл на начальную позицию в общем плейлисте
                                    DateTime newFileFirstFrameTime = DateTime.Now;      //firstFrameTime;     это локальное время камеры в движиме/онвифе (time.local_datetime), которое не всегда совпадаем с системным временем камеры (time.system_datetime)
                                    // Timestamps continue across segments: the first segment
                                    // starts at the current time, and each later one starts at the
                                    // previous segment's LastFrameTime. If the previous segment
                                    // ends at T, the new one starts at T.
                                    if (frameStreamsTs.Count > 0) newFileFirstFrameTime = frameStreamsTs.Last().FrameStream.LastFrameTime;

                                    fs = new PartFrameStream(new FrameStreamFFmpeg(tmpFiles[line], newFileFirstFrameTime), duration);
                                    frameStreamsTs.Add(fs);
                                }
                                // Unblocks readers waiting for the first segment.
                                frameStreamOpened.Set();
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e) { ExceptionManager.Publish(new FilesByPlaylistLoadingException((string)playListFile, e)); }
            finally
            {
                if (loadFileFromPlayListComplete != null) loadFileFromPlayListComplete.Set();
                tmpFilesEvent.Set();
            }
        }

        /// <summary>
        /// Finds the segment holding a global byte position and reads from it at the local offset.
        /// </summary>
        public override bool GetFrame(long position, RawFrame frame)
        {
            // Waits up to 10 s for the first segment; after that the stream counts as not opened.
            if (!frameStreamOpened.IsSet && !frameStreamOpened.Wait(10000))
            {
                throw new FileOpeningException(FileName);
            }

            bool result = false;
            long seek;
            bool frameStreamsTsLocked = false;
            try
            {
                // The ref flag makes sure Monitor.Exit only runs when the lock was really taken.
                Monitor.Enter(frameStreamsTs, ref frameStreamsTsLocked);
                seek = 0;
                // The search starts from the first segment on every call. The index is left on the
                // segment that served the frame, so a following GetNextFrame continues from there.
                currentFrameStreamIndex = 0;
                while (currentFrameStreamIndex < frameStreamsTs.Count)
                {
                    // Positions are byte offsets over all segments in order. With segments of 1000
                    // and 500 bytes, position 1200 reads offset 200 of the second. Position 1000
                    // reads offset 0 of the second.
                    if (position - seek >= frameStreamsTs[currentFrameStreamIndex].TotalBytes)
                        seek += frameStreamsTs[currentFrameStreamIndex].TotalBytes;
                    else
                    {
                        // If the segment cannot read at that offset, its size is still added to
                        // seek before the next segment is tried.
                        result = frameStreamsTs[currentFrameStreamIndex].FrameStream.GetFrame(position - seek, frame);
                        if (result)
                        {
                            OnFilePlayBegin(currentFrameStreamIndex);
                            break;
                        }
                        seek += frameStreamsTs[currentFrameStreamIndex].TotalBytes;
                    }
                    currentFrameStreamIndex++;
                }
            }
            finally
            {
                if (frameStreamsTsLocked) Monitor.Exit(frameStreamsTs);
            }

            return result;
        }

        /// <summary>
        /// Skips segments that end before wantedTime and asks the first remaining one, then adds
        /// the bytes of all earlier segments. With segments of 1000 and 500 bytes and a match at
        /// local 120 in the second, the result is 1120. It returns -1 when no segment has a match.
        /// </summary>
        public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
        {
            if (!frameStreamOpened.IsSet && !frameStreamOpened.Wait(10000))
            {
                throw new FileOpeningException(FileName);
            }

            long result = -1;
            long seek = 0;

            bool frameStreamsTsLocked = false;
            try
            {
                Monitor.Enter(frameStreamsTs, ref frameStreamsTsLocked);
                foreach (PartFrameStream fs in frameStreamsTs)
                {
                    if (fs.LastFrameTime < wantedTime)
                        seek += fs.TotalBytes;
                    else
                    {
                        result = fs.FrameStream.GetNearIntraPosition(wantedTime, type);
                        if (result > -1)
                        {
                            result += seek;
                            break;
                        }
                        seek += fs.TotalBytes;
                    }
                }
            }
            finally
            {
                if (frameStreamsTsLocked) Monitor.Exit(frameStreamsTs);
            }

            return result;
        }

        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            if (!frameStreamOpened.IsSet && !frameStreamOpened.Wait(10000))
            {
                throw new FileOpeningException(FileName);
            }

            lock (frameStreamsTs)
            {
                // The first call starts at segment 0. It returns false while the list is empty,
                // which can also happen after every segment has expired.
                if (currentFrameStreamIndex == -1)
                {
                    if (frameStreamsTs.Count == 0) return false;
                    currentFrameStreamIndex = 0;
                    OnFilePlayBegin(currentFrameStreamIndex);
                }

                bool result = frameStreamsTs[currentFrameStreamIndex].FrameStream.GetNextFrame(frame, type);
                // At the last segment a false result leaves the index where it is. A later call
                // retries there and moves on once the parse appends another segment. The next
                // segment gets only one try here.
                if (!result && currentFrameStreamIndex < frameStreamsTs.Count - 1)
                {
                    Interlocked.Increment(ref currentFrameStreamIndex);
                    result = frameStreamsTs[currentFrameStreamIndex].FrameStream.GetNextFrame(frame, type);
                    OnFilePlayBegin(currentFrameStreamIndex);
                }

                return result;
            }
        }

        private void OnFileLoaded(string fileName)
        {
            if (FileLoaded != null)
            {
                try { FileLoaded(this, new FrameStreamM3UEventArgs(fileName)); }
                catch (Exception e) { ExceptionManager.Publish(new FileSavingException(fileName, e)); }
            }
        }
        private void OnFilePlayBegin(int frameStreamIndex)
        {
            string fileName = "";
            if (FilePlayBegin != null)
            {
                try
                {
                    lock (tmpFiles)
                    {
                        foreach (string name in tmpFiles.Keys)
                        {
                            if (tmpFiles[name] == frameStreamsTs[frameStreamIndex].FileFullName) { fileName = name; break; }
                        }
                    }
                    if (!string.IsNullOrEmpty(fileName)) FilePlayBegin(this, new FrameStreamM3UEventArgs(Path.GetFileName(fileName)));
                }
                catch (Exception e) { ExceptionManager.Publish(new FileStartPlaySubscribersProcessingException(fileName, e)); }
            }
        }

        /// <summary>
        /// The lookup works after deletion because segment keys stay in tmpFiles. Like
        /// OnFilePlayBegin, it runs inside the frameStreamsTs lock.
        /// </summary>
        private void OnFileDelete(string fileFullName)
        {
            string fileName = "";
            if (FileDelete != null)
            {
                try
                {
                    lock (tmpFiles)
                    {
                        foreach (string name in tmpFiles.Keys)
                        {
                            if (tmpFiles[name] == fileFullName) { fileName = name; break; }
                        }
                    }
                    if (!string.IsNullOrEmpty(fileName)) FileDelete(this, new FrameStreamM3UEventArgs(Path.GetFileName(fileName)));
                }
                catch (Exception e) { ExceptionManager.Publish(new FileDeleteSubscribersProcessingException(fileName, e)); }
            }
        }

        /// <summary>
        /// Every 30 s it disposes and deletes segments loaded more than two minutes earlier; a
        /// segment loaded 2.5 minutes ago goes on the next pass. Removal is done in two steps so
        /// the indexed loop does not skip entries. After Dispose the loop can run up to one more
        /// sleep before it ends.
        /// </summary>
        private void RemoveObsoleteFiles(object oparameter)
        {
            List<PartFrameStream> forDelete;
            int i;
            string fileFullName;
            try
            {
                forDelete = new List<PartFrameStream>();
                while (!closeFileTokenSource.IsCancellationRequested)
                {
                    lock (frameStreamsTs)
                    {
                        for (i = 0; i < frameStreamsTs.Count; i++)
                        {
                            if ((DateTime.Now - frameStreamsTs[i].Timetag).TotalMinutes > 2)
                            {
                                try
                                {
                                    // If disposing or deleting throws, the segment stays in the
                                    // list and is tried again on the next pass.
                                    frameStreamsTs[i].FrameStream.Dispose();
                                    File.Delete(frameStreamsTs[i].FileFullName);
                                    forDelete.Add(frameStreamsTs[i]);
                                }
                                catch { }
                            }
                        }

                        foreach (PartFrameStream fs in forDelete)
                        {
                            fileFullName = fs.FileFullName;
                            frameStreamsTs.Remove(fs);
                            // Keeps the play index on the same segment when earlier ones are
                            // removed: index 3 with two removed becomes 1. An index of 0 becomes
                            // -1, so GetNextFrame restarts at the new first segment.
                            if (currentFrameStreamIndex > -1) Interlocked.Decrement(ref currentFrameStreamIndex);
                            OnFileDelete(fileFullName);
                        }
                        forDelete.Clear();
                    }

                    Thread.Sleep(30000);
                }
            }
            catch { }
        }

        /// <summary>
        /// Stops the loops and downloads first, then deletes the temp copies and finally disposes
        /// the segment readers. The order matters because a copy or parse that is still running
        /// could otherwise add files after the cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (isDisposed) return;

            stopLoadEvent.Set();
            closeFileTokenSource.Cancel();

            base.Dispose();

            try
            {
                // If a copy or parse is still running after 5 s, the deletion pass is skipped and
                // the map is only cleared in finally.
                if (!tmpFilesEvent.Wait(5000))
                    throw new TmpFileCopyDeleteTimeoutException(FileFullName, "FrameStreamM3U");

                lock (tmpFiles)
                    foreach (string key in tmpFiles.Keys)
                        try
                        {
                            // An empty value is a playlist copy that AutoRefresh has already
                            // deleted.
                            if (!string.IsNullOrEmpty(tmpFiles[key])) File.Delete(tmpFiles[key]);
                            if (log.IsDebugEnabled) log.Debug(string.Format(Messages.Log_DeleteTmpFileCopy, key, tmpFiles[key]));
                        }
                        catch { }
            }
            catch (ThreadAbortException) { }
            catch (Exception e) { ExceptionManager.Publish(new TmpFileCopyDeleteException(FileFullName, "FrameStreamM3U", e)); }
            finally { tmpFiles.Clear(); }

            lock (frameStreamsTs)
            {
                for (int i = 0; i < frameStreamsTs.Count; i++)
                    try
                    {
                        // Segment copies are deleted again here, after their readers are disposed.
                        frameStreamsTs[i].FrameStream.Dispose();
                        File.Delete(frameStreamsTs[i].FileFullName);
                    }
                    catch { } // на случай, если в процессе удаления файла плейлист загрузит+обработает новый сегмент, а мы сейчас на файле, который не успеем удалить
                frameStreamsTs.Clear();
            }
        }
    }
}
