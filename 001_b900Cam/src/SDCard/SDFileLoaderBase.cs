/*
 * Downloads a remote SD-card file into a local temporary file and tracks whether that download is
 * running or finished. BeginLoad opens the temp file, or reopens it for appending, and then calls
 * the overridable BeginOpenSDFile. In the base class BeginOpenSDFile only replaces the
 * ManualResetEvent; subclasses start the transfer, feed chunks to WriteLocalTmpFile and report the
 * end through OnLoadComplete. That event is the shared loading state: unsignaled means loading,
 * and CloseSDFile signals it. EndLoad closes the temp file and then, under a lock, closes the
 * remote side, so a later BeginLoad resumes into the same temp file.
 */
namespace b900Cam.SDCard
{
    using log4net;
    using System;
    using System.IO;
    using System.Threading;
    using VideoSource;

    public abstract class SDFileLoaderBase : ISDFileLoader, IDisposable
    {
        protected ILog log;
        protected ConString conString;
        protected int socketRSTimeout;
        /// <summary>
        /// Unsignaled while a transfer runs; IsLoading reads it, and BeginLoad returns it so
        /// callers can wait for the end.
        /// </summary>
        protected ManualResetEvent remoteFileLoadingEvent;
        protected string sdFileName;
        protected FileStream tmpFileWriteStream;
        protected BinaryWriter tmpFileWriter;
        /// <summary>
        /// Running total of bytes received in this session, reset to zero on every temp file open;
        /// WriteLocalTmpFile compares it with the file position to skip bytes already on disk.
        /// </summary>
        protected long currentlyDownloadedBytes;
        /// <summary>
        /// Set while EndLoad runs CloseSDFile, so an EndLoad that arrives during that close skips
        /// the remote close.
        /// </summary>
        private bool _isClosingSDFile;
        protected bool isLoaded;
        private object _tmpFileLock = new object();
        private object _sdFileLock = new object();

        protected SDFileLoaderBase(ConString conStr, int socketReceiveSendTimeout)
        {
            this.log = LogManager.GetLogger(base.GetType());
            this.conString = conStr;
            this.socketRSTimeout = socketReceiveSendTimeout;
        }

        public WaitHandle BeginLoad()
        {
            // When already loaded or loading, nothing is started and the existing event is
            // returned, which may be null if no load has begun.
            if (!this.IsLoaded && !this.IsLoading)
            {
                // The temp file is opened before the transfer starts, so the first chunk has
                // somewhere to go.
                this.OpenLocalTmpFile();
                lock (this._sdFileLock)
                {
                    this.BeginOpenSDFile();
                }
                if (this.log.IsInfoEnabled)
                {
                    this.log.InfoFormat(LogMessages.Log_SDFL_BeginOpenSDFile, this.sdFileName, this.conString.ip, base.GetType().Name);
                }
            }
            return this.remoteFileLoadingEvent;
        }

        protected virtual void BeginOpenSDFile()
        {
            if (this.remoteFileLoadingEvent != null)
            {
                // The old event is swapped out before it is disposed, so the field never points at
                // a disposed handle.
                ManualResetEvent remoteFileLoadingEvent = this.remoteFileLoadingEvent;
                this.remoteFileLoadingEvent = new ManualResetEvent(false);
                remoteFileLoadingEvent.Dispose();
            }
            else
            {
                this.remoteFileLoadingEvent = new ManualResetEvent(false);
            }
        }

        protected virtual bool CloseSDFile(int timeout)
        {
            if (this.remoteFileLoadingEvent != null)
            {
                // Signaling the event ends IsLoading and releases anyone waiting on the handle
                // returned by BeginLoad.
                this.remoteFileLoadingEvent.Set();
            }
            return true;
        }

        public virtual void Dispose()
        {
            if (this.log.IsInfoEnabled)
            {
                this.log.InfoFormat(LogMessages.Log_SDFL_Dispose, base.GetType().Name, this.sdFileName, this.conString.ip);
            }
            // Only an active transfer needs closing, and a zero timeout is passed on to
            // CloseSDFile.
            if (this.IsLoading)
            {
                this.EndLoad(0);
            }
        }

        public bool EndLoad(int timeout)
        {
            // Stays true when nothing is loading or when a close is already in progress.
            bool closed = true;
            // The temp file is closed first, even when nothing is loading, so its handle is
            // released and the next BeginLoad reopens it in append mode.
            this.CloseLocalTmpFile();
            if (this.IsLoading)
            {
                if (!this._isClosingSDFile)
                {
                    lock (this._sdFileLock)
                    {
                        try
                        {
                            this._isClosingSDFile = true;
                            closed = this.CloseSDFile(timeout);
                        }
                        finally
                        {
                            this._isClosingSDFile = false;
                        }
                    }
                }
                if (this.log.IsInfoEnabled)
                {
                    this.log.InfoFormat(LogMessages.Log_SDFL_CloseSDFile, this.sdFileName, this.conString.ip, base.GetType().Name);
                }
            }
            return closed;
        }

        protected void OnLoadComplete(long downloadedBytes, Exception ex = null)
        {
            // Closing first means the temp file is flushed and closed before listeners are told.
            this.EndLoad(0);
            // Only an exact match with TotalBytes marks the file loaded; a short count leaves
            // IsLoaded false, so the next BeginLoad resumes.
            if (downloadedBytes == this.TotalBytes)
            {
                this.IsLoaded = true;
            }
            if (this.LoadComplete != null)
            {
                this.LoadComplete(this, new SDFileLoadArgs(downloadedBytes, ex));
            }
        }

        protected void OnLoadProgressChanged(Exception ex = null)
        {
            if (this.ProgressChanged != null)
            {
                // Progress is the temp file's write position, which includes bytes from an earlier
                // partial download, cast to int.
                this.ProgressChanged(this, new SDFileLoadArgs((this.tmpFileWriteStream == null) ? 0 : ((int) this.tmpFileWriteStream.Position), ex));
            }
        }

        /// <summary>
        /// Bytes the file already holds from an earlier partial download are skipped. The counter
        /// runs ahead, and only the part of a chunk past the file's position is written. For
        /// example, with 1000 bytes on disk and 600-byte chunks, the first chunk (counter 600) is
        /// dropped and only the last 200 bytes of the second (counter 1200) are written.
        /// </summary>
        protected void WriteLocalTmpFile(byte[] bytesToWrite, int length)
        {
            lock (this._tmpFileLock)
            {
                if ((this.tmpFileWriteStream != null) && (this.tmpFileWriter != null) && this.tmpFileWriteStream.CanWrite)
                {
                    // The counter advances even when the chunk is dropped, so it keeps tracking
                    // the offset within the remote file.
                    this.currentlyDownloadedBytes += length;
                    if (this.tmpFileWriteStream.Position >= this.currentlyDownloadedBytes)
                    {
                        return;
                    }
                    // skip is how far the file position reaches into this chunk: the position
                    // minus the chunk's start offset, floored at zero.
                    int skip = (int) Math.Max(0L, this.tmpFileWriteStream.Position - (this.currentlyDownloadedBytes - length));
                    this.tmpFileWriter.Write(bytesToWrite, skip, length - skip);
                    // DownloadedBytes changes only when something is actually written.
                    this.DownloadedBytes = this.currentlyDownloadedBytes;
                    if (this.log.IsDebugEnabled)
                    {
                        this.log.DebugFormat(LogMessages.Log_SDFL_WriteLocalTmpFile, length, this.TmpFileName, this.conString.ip);
                    }
                }
            }
        }

        private void OpenLocalTmpFile()
        {
            lock (this._tmpFileLock)
            {
                if (this.tmpFileWriteStream == null)
                {
                    // The counter restarts at zero because the skip logic in WriteLocalTmpFile
                    // assumes chunks arrive from offset zero.
                    this.currentlyDownloadedBytes = 0L;
                    if (string.IsNullOrEmpty(this.TmpFileName) || !File.Exists(this.TmpFileName))
                    {
                        // GetTempFileName creates an empty file to get a unique name; that file is
                        // deleted because a differently named file is created instead.
                        string path = Path.GetTempFileName();
                        File.Delete(path);
                        if (this.IsImage)
                        {
                            // Images keep the temp name's stem plus the SD file's name and a .jpg
                            // extension; video swaps .tmp for .264.
                            string pathWithoutExtension = path.Substring(0, path.LastIndexOf('.'));
                            this.TmpFileName = pathWithoutExtension + "_" + Path.GetFileName(this.sdFileName) + ".jpg";
                        }
                        else
                        {
                            this.TmpFileName = path.Replace(".tmp", ".264");
                        }
                        // FileShare.Read lets others open the file for reading while it is
                        // written.
                        this.tmpFileWriteStream = new FileStream(this.TmpFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                    }
                    else
                    {
                        // An existing temp file is appended to, so the stream starts at its
                        // current length and earlier bytes are skipped on write.
                        this.tmpFileWriteStream = new FileStream(this.TmpFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
                    }
                    this.tmpFileWriter = new BinaryWriter(this.tmpFileWriteStream);
                    if (this.log.IsInfoEnabled)
                    {
                        this.log.InfoFormat(LogMessages.Log_SDFL_OpenLocalTmpFile, new object[] { base.GetType().Name, this.TmpFileName, this.conString.ip, this.tmpFileWriteStream.Length });
                    }
                }
            }
        }

        private void CloseLocalTmpFile()
        {
            lock (this._tmpFileLock)
            {
                if (this.tmpFileWriter != null)
                {
                    if (this.log.IsInfoEnabled)
                    {
                        this.log.InfoFormat(LogMessages.Log_SDFL_CloseLocalTmpFile, new object[] { base.GetType().Name, this.TmpFileName, this.conString.ip, this.currentlyDownloadedBytes, (this.tmpFileWriteStream == null) ? 0L : this.tmpFileWriteStream.Length });
                    }
                    this.tmpFileWriter.Close();
                    this.tmpFileWriter.Dispose();
                    this.tmpFileWriter = null;
                }
                if (this.tmpFileWriteStream != null)
                {
                    this.tmpFileWriteStream.Close();
                    this.tmpFileWriteStream.Dispose();
                    // Nulling both fields lets OpenLocalTmpFile reopen next time, and makes
                    // WriteLocalTmpFile ignore chunks that arrive late.
                    this.tmpFileWriteStream = null;
                }
            }
        }

        public event EventHandler<SDFileLoadArgs> ProgressChanged;

        public event EventHandler<SDFileLoadArgs> LoadComplete;

        public bool IsImage { get; protected set; }

        public bool IsLoaded
        {
            get
            {
                // The loaded flag counts only while the temp file still exists on disk.
                return (this.isLoaded && (!string.IsNullOrEmpty(this.TmpFileName) && File.Exists(this.TmpFileName)));
            }
            protected set
            {
                this.isLoaded = value;
            }
        }

        public bool IsLoading
        {
            get
            {
                if (this.remoteFileLoadingEvent == null)
                {
                    return false;
                }
                // WaitOne(0) tests the event without blocking.
                return !this.remoteFileLoadingEvent.WaitOne(0);
            }
        }

        public long DownloadedBytes { get; protected set; }

        public abstract long TotalBytes { get; }

        public string TmpFileName { get; protected set; }
    }
}
