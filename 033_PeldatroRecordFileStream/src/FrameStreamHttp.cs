/*
 * Downloads a remote recorded video file over HTTP into a local temporary copy on a thread-pool
 * thread, so the base class can open and read frames from that copy while it is still growing.
 * BeginLoad queues Load only when no download is running and the file is not yet loaded. Load
 * opens the response and appends it chunk by chunk to the temp file, optionally re-requesting the
 * remainder in byte ranges, and always ends by reporting the byte count to OnLoadComplete.
 * ReadMetaData separately fetches the head of the file to compute the duration from an AVI header.
 * Both paths use the single request/response pair that OpenHttpFileStream replaces and
 * CloseHttpFileStream releases.
 */
namespace Peldatro.RecordFileStream
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Peldatro.ApplicationEnviroment;
    using log4net;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using VideoSource;
    
    
    public class FrameStreamHttp : FrameStreamNetwork
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamHttp));

        /// <summary>
        /// Body of the currently open response. Each OpenHttpFileStream call replaces it, and
        /// CloseHttpFileStream sets it back to null.
        /// </summary>
        private Stream httpFileStream;
        
        /// <summary>
        /// Kept only so CloseHttpFileStream can abort the request that produced httpFileStream.
        /// </summary>
        private HttpWebRequest httpRequest;

        public override string FileFullName
        {
            get
            {
                if (String.IsNullOrEmpty(this.fileFullName))
                    return base.FileFullName;

                return this.fileFullName;
            }

        }

        /// <summary>
        /// When non-empty, it is appended to every request URL as the "session" query parameter.
        /// </summary>
        public string UserSessionId { get; set; }

        /// <summary>
        /// Basic authorization is sent only when both HostLogin and HostPassword are non-empty.
        /// </summary>
        public string HostLogin { get; set; }

        public string HostPassword { get; set; }


        /// <summary>
        /// A MinValue registration time means no first-frame time, so the base Open accepts the
        /// first inner stream that opens without checking for a key frame.
        /// </summary>
        public FrameStreamHttp(string fileName) :
                this(fileName, System.DateTime.MinValue)
        {
        }
        
        public FrameStreamHttp(string fileName, System.DateTime fileRegistrationTime) : 
                base(fileName, fileRegistrationTime)
        {
        }

        /// <summary>
        /// The lock together with the IsSet test lets only the first concurrent caller reset the
        /// event and queue Load. Later callers return until OnLoadComplete sets the event again,
        /// and nothing is queued once IsLoaded is true.
        /// </summary>
        public override void BeginLoad()
        {
            //отбрасываем обращения из параллельных потоков
            lock (this.tmpFileLoadingEvent)
            {
                if (!this.IsLoaded && this.tmpFileLoadingEvent.IsSet)
                {
                    this.tmpFileLoadingEvent.Reset();
                    // Runs on the thread pool, so the base Open can return before the download
                    // finishes unless IsHalfLoadingDisabled is set.
                    ThreadPool.QueueUserWorkItem(Load);
                }
            }

        }

        protected void Load(object oparam)
        {
            // A non-null token source means a download is already running on this instance. The
            // finally block below clears it.
            if (loadFileTokenSource != null)
                return;

            // Dispose cancels this source, which ends both read loops and the wait on each pending
            // read.
            loadFileTokenSource = new System.Threading.CancellationTokenSource();
            var token = loadFileTokenSource.Token;

            // Pool threads do not carry the application culture. A thread name can be assigned
            // only once, so a reused pool thread that already has a name keeps it.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = String.Format("загрузка копии файла {0}", fileFullName);

            if (log.IsDebugEnabled)
                log.Debug(String.Format(Messages.Log_FileLoadStart, fileFullName, "", "", ""));
         
            FileStream file = null;
            int cbSize = 0;
            // Each read request asks for at most 20480 bytes.
            byte[] buff = new byte[20480];
            long totalReadLen = 0;
            long reqLen = 0, reqLenInt = 0;

            try
            {
                string s_TempPath = System.IO.Path.GetTempPath();
                long freeSpace = 0;
                // The return still runs the outer finally, so OnLoadComplete reports 0 bytes.
                try { freeSpace = ToolsClass.GetDirFreeSpace(s_TempPath); }
                catch(ThreadAbortException) { return; }
                catch (Exception e1) { throw new GetFreeFolderSpaceException(s_TempPath, e1); }

                // The exception reaches the outer catch, where it is published. The finally block
                // then still reports completion with 0 bytes.
                if (fileLength > freeSpace)
                    throw new NotEnoughFreeFolderSpaceException(s_TempPath, freeSpace, fileLength);

                //1. HTTP Open с запросом на фрагмент или его части
                fileLength = OpenHttpFileStream(this.testParameters != null ? this.testParameters.StreamBegin : -1);                
                // The response ContentLength now becomes fileLength and therefore TotalBytes. A
                // test StreamBegin value starts the first request at that offset.
                if (this.httpFileStream != null)
                {
                    this.httpFileStream.ReadTimeout = this.downloadFileTimeout;
                }
                else 
                {
                    throw new TmpFileStreamOpenException(FileFullName, "FrameStreamHttp");
                }

                //2. Читаем файл за X-частей
                reqLenInt = reqLen = this.fileLength;
              
                // With test parameters the file is fetched in PartNumber pieces. For example,
                // 1,000,000 bytes with PartNumber 4 gives 250,000-byte parts. Otherwise one part
                // is the whole length, and the outer loop normally runs once.
                if (this.testParameters != null && 
                    this.testParameters.PartNumber > 1)
                {
                    reqLenInt /= this.testParameters.PartNumber;
                }

                // The previous temp copy of this instance is removed before a new one is created.
                if (!String.IsNullOrEmpty(tmpFileName))
                    System.IO.File.Delete(tmpFileName);

                // GetTempFileName creates an empty .tmp file. Its name, with ".tmp" replaced by
                // the remote file's extension, becomes the copy's path so the reader chosen later
                // matches the format. The placeholder file is then deleted.
                string s = System.IO.Path.GetTempFileName();
                tmpFileName = s.Replace(".tmp", System.IO.Path.GetExtension(this.fileFullName.Replace("/", "\\")) );
                System.IO.File.Delete(s);
           
                // FileShare.Read lets CreateInternalFrameStream open the copy while this thread is
                // still writing it.
                file = new FileStream(this.tmpFileName, FileMode.Create, FileAccess.Write, FileShare.Read);

                while (!token.IsCancellationRequested && totalReadLen < this.TotalBytes)
                {
                    reqLen = 0;
                    while (!token.IsCancellationRequested && reqLen < reqLenInt)
                    {
                        IAsyncResult iar = this.httpFileStream.BeginRead(buff, 0, buff.Length, null, null);

                        // Index 1 means cancellation. Load then returns while the read is still
                        // pending, and the finally block closes the stream under it.
                        if (WaitHandle.WaitAny(
                            new WaitHandle[] { iar.AsyncWaitHandle, token.WaitHandle }) != 0)
                            return;

                        cbSize = this.httpFileStream.EndRead(iar);
                        if (cbSize > 0)
                        {
                            reqLen += cbSize;
                            totalReadLen += cbSize;

                            file.Write(buff, 0, cbSize);
                            // The file is flushed after every chunk so the inner frame stream,
                            // reading the same file, sees new data without waiting for the
                            // download to finish.
                            file.Flush();
                        }
                        else
                        {
                            // The body ended early; the finally block reports the partial result.
                            return;
                        }
                    }

                    // This uses the same lock that Dispose takes to cancel, so a new range is not
                    // requested in the middle of a cancellation.
                    lock (this.isDisposed)
                    {
                        if (!token.IsCancellationRequested && totalReadLen < this.TotalBytes)
                        {
                            // This clamps the last part to the remaining bytes. For example, with
                            // TotalBytes 1,000,001, 1,000,000 bytes read and reqLenInt 250,000,
                            // the sum exceeds 1,000,000, so reqLenInt becomes 1 and the range
                            // requested is 1,000,000 to 1,000,000.
                            if (totalReadLen + reqLenInt > this.TotalBytes - 1)
                            {
                                reqLenInt = this.TotalBytes - totalReadLen;
                            }

                            // The return value is ignored, so fileLength keeps the full length.
                            // Only .mp4 turns these offsets into a Range header, and .flv passes
                            // just the start as "begin".
                            this.OpenHttpFileStream(totalReadLen, totalReadLen + reqLenInt - 1);
                        }
                    }
                }
            }
            catch(ThreadAbortException){}
            catch (Exception ex)
            {
                // Errors are published, not rethrown. The partial byte count still reaches
                // OnLoadComplete through the finally block.
                ExceptionManager.Publish(new TmpFileStreamReadException(this.FileFullName, "FrameStreamHttp", totalReadLen, this.TotalBytes, ex));
            }
            finally
            {
                // The HTTP stream and the file are closed before OnLoadComplete sets the loading
                // event. Dispose waits on that event and then deletes a file that is no longer
                // held open.
                CloseHttpFileStream();

                if (file != null)
                {
                    try
                    {
                        file.Close();
                        file.Dispose();
                    }
                    catch { }
                    finally {file = null;}
                }
                
                this.OnLoadComplete(totalReadLen);
                buff = null;

                lock (this.isDisposed)
                {
                    // The source is disposed and cleared under the lock Dispose uses, so Dispose
                    // never cancels a disposed source. Clearing it lets a later BeginLoad start
                    // again.
                    if (this.loadFileTokenSource != null)
                    {
                        this.loadFileTokenSource.Dispose();
                        this.loadFileTokenSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Определяет длительность по метаданным AVI файла
        /// </summary>
        public bool ReadMetaData(int metaDataSize)
        {
            // Returns true only when an .avi header was read and parsed. Any other extension
            // yields false after the download. Errors are wrapped in ReadMetaDataException, and
            // the HTTP stream is closed in every case.
            bool retVal = false;
            try
            {
                if (String.IsNullOrEmpty(this.fileFullName))
                    throw new SourceNameParseException("");

                //1. HTTP Open с запросом на фрагмент метаданных
                this.fileLength = this.OpenHttpFileStream(this.testParameters != null ? this.testParameters.StreamBegin : -1);
                
                // The length returned by this open also overwrites fileLength, so TotalBytes is
                // known before any download.
                if (this.httpFileStream != null)
                {
                    this.httpFileStream.ReadTimeout = this.downloadFileTimeout;
                    int cbSize = 0;
                    int totalReadLen = 0;

                    // The buffer holds the smaller of the file length and the requested size. For
                    // example, a 500-byte file with metaDataSize 4096 gives 500.
                    byte[] metaData = new byte[Math.Min(this.fileLength , metaDataSize)];
                    DateTime beginTime = DateTime.Now;
                    // Reading stops on disposal, on a full buffer, or after one minute of total
                    // reading.
                    while (!this.isDisposed  && 
                        totalReadLen < metaData.Length && 
                        (DateTime.Now - beginTime).TotalMinutes < 1)
                    {
                        // Each read continues at the current fill offset and asks for at most
                        // 20480 bytes or the space left.
                        IAsyncResult iar = this.httpFileStream.BeginRead(metaData, totalReadLen, Math.Min(20480, metaData.Length - totalReadLen) , null, null);
                        if (WaitHandle.WaitAny(
                            new WaitHandle[] { iar.AsyncWaitHandle}) == 0)
                        {
                            // The continue jumps back to the loop test, which then exits because
                            // isDisposed is set.
                            if (this.isDisposed) continue;

                            cbSize = this.httpFileStream.EndRead(iar);
                            if (cbSize > 0)
                            {
                                totalReadLen += cbSize;
                            }
                            else
                            {
                                // The body ended early; what was read is used.
                                break;
                            }
                        }                     
                    }
                    
                    if (totalReadLen > 0)
                    {
                        const string AVI_TYPE = ".avi";
                        // Slashes become backslashes so GetExtension sees the URL path. The switch
                        // compares case-sensitively, so only a lowercase ".avi" is parsed.
                        string fext = System.IO.Path.GetExtension(this.fileFullName.Replace("/", "\\"));
                        switch (fext)
                        {
                            case AVI_TYPE:
                                {
                                    // The first 8 bytes hold the RIFF chunk id and size, so
                                    // parsing starts after them.
                                    using (MemoryStream fs = new MemoryStream(metaData, 8, metaData.Length - 8))
                                    {
                                        RiffCHUNK CHUNK = new RiffCHUNK("");
                                        CHUNK.Parse(fs, (int)fs.Length);
                                        // Microseconds per frame times frame count, divided by
                                        // 1,000,000, gives seconds. For example, 40,000 times
                                        // 1,500 frames gives 60,000,000, which is 60.
                                        this.duration = (CHUNK.MicroSecPerSecVideoFrame * CHUNK.VideoFramesTotal) / 1000000;
                                        retVal = true;
                                    }
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    throw new TmpFileStreamOpenException(this.FileFullName, "FrameStreamHttp");
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new ReadMetaDataException(this.FileFullName, ex);
            }
            finally
            {
                this.CloseHttpFileStream();
            }

            return retVal;
        }

        /// <summary>
        /// Replaces any open stream with a new GET request and returns the response ContentLength.
        /// For a range request this is the length of the range, and it is -1 when the server sends
        /// no length. Start and end positions take effect only for .mp4 (Range header) and .flv
        /// (start only, as a query parameter).
        /// </summary>
        private long OpenHttpFileStream(long begPosition = -1, long endPosition = -1)
        {
            if (this.httpFileStream != null)
                CloseHttpFileStream();

            if (String.IsNullOrEmpty(this.fileFullName))
                throw new SourceNameParseException("");
            
            string SendCommand = this.fileFullName;
            if(!String.IsNullOrEmpty(this.UserSessionId))
                SendCommand += "?session=" + this.UserSessionId;

            if (Path.GetExtension(fileFullName) == ".flv" && begPosition > -1)
            {
                SendCommand += "&begin=" + begPosition.ToString();
            }

            // HttpWebRequest.Create parses the URL, so a malformed name fails here and the
            // exception goes to the caller.
            this.httpRequest = (HttpWebRequest)HttpWebRequest.Create(SendCommand);
            this.httpRequest.ProtocolVersion = HttpVersion.Version11;
            this.httpRequest.Method = "GET";
            this.httpRequest.UserAgent = "FrameStreamHttp version 0.1";

            if (System.IO.Path.GetExtension(fileFullName) == ".mp4")
            {
                if (begPosition > -1)
                {
                    if (endPosition > -1)
                        httpRequest.AddRange(begPosition, endPosition);
                    else
                        httpRequest.AddRange(begPosition);
                }
            }

            // c помощью htpp заголовков передаем данные для авторизации
            if (!String.IsNullOrEmpty(HostLogin) && !String.IsNullOrEmpty(HostPassword))
                httpRequest.Headers.Add("Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(HostLogin + ":" + HostPassword)));

            if (log.IsDebugEnabled)
                log.Debug(String.Format(Messages.Log_StreamRequestSended, fileFullName));
            
            // GetResponse blocks until headers arrive and throws WebException on an error status.
            // Callers handle that exception.
            var request = this.httpRequest.GetResponse();

            httpFileStream = request.GetResponseStream();

            return request.ContentLength;
        }

        /// <summary>
        /// Every step swallows its errors and nulls its field, so a repeated call does nothing.
        /// Both Load and ReadMetaData call it from their finally blocks.
        /// </summary>
        private void CloseHttpFileStream()
        {
            if (this.httpFileStream != null)
            {
                try
                {
                    this.httpFileStream.Close();
                    this.httpFileStream.Dispose();
                }
                catch{}
                finally {this.httpFileStream = null;}
            }

            if (this.httpRequest != null)
            {
                try
                {
                    // Aborting releases the connection even when the body was not read to the end.
                    this.httpRequest.Abort();
                }
                catch { }
                finally { this.httpRequest = null; }
            }
        }
    }
}
