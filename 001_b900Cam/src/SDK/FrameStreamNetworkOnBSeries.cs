/*
 * Plays a recording from a device's SD card by having a loader fetch it into a temporary file,
 * then opening a frame stream over that file. The constructor takes the time range from the file
 * name and picks one of two loaders, whose progress and completion events are passed on to the
 * base class. BeginLoad starts the loader and stores its temporary file name. WaitForPreload then
 * blocks until enough data has arrived or a timeout passes. After that, CreateInternalFrameStream
 * opens a snapshot stream for images or the base stream otherwise, and Dispose releases the loader
 * before the base.
 */
using System;
using System.Collections.Generic;
using Peldatro.RecordFileStream;
using VideoSource;
using Peldatro.NetworkDeviceInfo;
using b900Cam.SDK;
using Peldatro.BSeries.CamSettings;
using System.Threading;
using b900Cam.SDCard;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace b900Cam.SDK
{
    public class FrameStreamNetworkOnBSeries : FrameStreamNetwork, IPreloaded
    {
        private ISDFileLoader _loader;
        private uint _sessionId;
        private ConString _conString;
        private string _deviceName;

        /// <summary>
        /// Reports zero when no loader exists.
        /// </summary>
        public override long TotalBytes
        {
            get { return _loader == null ? 0 : _loader.TotalBytes; }
        }
        public override bool IsFrameTypeStatic { get { return false; } }

        /// <summary>
        /// Only BeginLoad takes this lock, and only to check the disposed flag.
        /// </summary>
        private object _openCloseLocker = new object();        
        
        public FrameStreamNetworkOnBSeries(ConString conString, string devName, string fileName, HH_FILE_INFO_EX hhFileInfo, bool useManagedSDK = false)
            : base(fileName)
        {           
            IsHalfLoadingDisabled = false;
            _conString = conString;
            _deviceName = devName;

            try
            {
                // The name must start with two yyyyMMddHHmmss stamps split by '-', start first and
                // end second; an end fifteen minutes after the start gives a duration of 900000
                // ms.
                string[] stringArr = fileName.Split('-');
                firstFrameTime = DateTime.ParseExact(stringArr[0], "yyyyMMddHHmmss", Thread.CurrentThread.CurrentCulture);
                lastFrameTime = DateTime.ParseExact(stringArr[1], "yyyyMMddHHmmss", Thread.CurrentThread.CurrentCulture);
                duration = (long)lastFrameTime.Subtract(firstFrameTime).TotalMilliseconds;
            }
            catch (Exception ex)
            {
                // Any parse failure, including a name with no '-', surfaces as
                // SourceNameParseException.
                throw new SourceNameParseException(fileName, ex);
            }

            this.ip = _conString.ip;
            this.channel = (int)_conString.channel;

            // The managed loader gets no device name or open timeout; the other receives
            // initialOpenTimeout converted from seconds to milliseconds.
            if (useManagedSDK)
                _loader = new SDFileLoaderManaged(conString, hhFileInfo, 2000);
            else
            { 
                _loader = new SDFileLoader(conString, devName, hhFileInfo, 2000, initialOpenTimeout * 1000);
            }
            _loader.ProgressChanged += new EventHandler<b900Cam.SDCard.SDFileLoadArgs>(loader_ProgressChanged);
            _loader.LoadComplete += new EventHandler<b900Cam.SDCard.SDFileLoadArgs>(loader_LoadComplete);
        }
        /// <summary>
        /// Always uses the managed loader, with an empty device name and the file name read from
        /// the info record's bytes.
        /// </summary>
        public FrameStreamNetworkOnBSeries(ConString conString, HH_FILE_INFO_EX hhFileInfo)
            : this(conString, "", ToolsClass.ByteToStr(hhFileInfo.szFileName, null, -1), hhFileInfo, true){}

        private void loader_ProgressChanged(object sender, SDFileLoadArgs e)
        {
            // The byte count is stored before the event is raised, so handlers read the new value.
            this.downloadedBytes = e.DownloadedBytes;
            base.OnLoadProgressChanged(new LoadProgressChangedArgs(e.DownloadedBytes));
        }
        private void loader_LoadComplete(object sender, SDFileLoadArgs e)
        {
            // An error is reported first, and completion is still raised afterwards.
            if (e.Error != null)
            {
                base.OnError(new ErrorArgs(e.Error));
            }
            OnLoadComplete(e.DownloadedBytes);
        }

        public bool IsParallelLoadSupported
        {
            get { return false; }
        }

        public override bool IsLoaded
        {
            get
            {
                // Loading counts as finished only when the base flag and the loader agree.
                return base.IsLoaded && _loader.IsLoaded;
            }
            protected set
            {
                base.IsLoaded = value;
            }
        }

        public override void BeginLoad()
        {
            // Only the disposed check is locked; the load itself starts outside the lock.
            lock (_openCloseLocker)
            {
                if (isDisposed)
                    return;
            }

            try
            {
                tmpFileLoadingEvent = _loader.BeginLoad();
                tmpFileName = _loader.TmpFileName;
            }
            catch (Exception ex)
            {
                // The failure is reported through OnError and also rethrown, so both listeners and
                // the caller see it.
                var exception = new FileOpeningException(this.fileFullName, ex);
                OnError(new ErrorArgs(exception));
                throw exception;
            }
        }

        public bool EndLoad(int timeout)
        {
            return _loader.EndLoad(timeout);
        }

        protected override void WaitForPreload()
        {
            DateTime startTime = DateTime.Now;
            const int pollInterval = 100;
            int timeFromStart = 0;
            const int minDownloading = 1024;

            // Images wait until fully loaded. Other files larger than 1024 * 1024 = 1048576 bytes
            // wait until that much has arrived. Smaller files do not wait. Both loops poll every
            // 100 ms for at most initialOpenTimeout seconds.
            if (_loader.IsImage)
            {
                while (IsLoading && !IsLoaded && timeFromStart < initialOpenTimeout * 1000)    
                {
                    Thread.Sleep(pollInterval);
                    DateTime currentTime = DateTime.Now;
                    TimeSpan timeDiff = currentTime.Subtract(startTime);
                    timeFromStart = (int)timeDiff.TotalMilliseconds;
                }
                // On timeout the load is ended with a zero wait.
                if (timeFromStart >= initialOpenTimeout * 1000)
                {
                    _loader.EndLoad(0);
                    return;
                }
            }
            else if (_loader.TotalBytes > minDownloading * 1024)
            {
                while (IsLoading && _loader.DownloadedBytes < minDownloading * 1024 && timeFromStart < initialOpenTimeout * 1000)
                {
                    Thread.Sleep(pollInterval);
                    timeFromStart = (int)(DateTime.Now.Subtract(startTime)).TotalMilliseconds;
                }
                // Tested after the loop, so it also covers loading that stopped early without
                // enough data.
                if (_loader.DownloadedBytes < minDownloading * 1024)
                    _loader.EndLoad(0);
            }
        }
        protected override void CreateInternalFrameStream()
        {
            if (_loader.IsImage)
            {
                // An image is opened as a snapshot over the single temporary file and marked as
                // not complete.
                internalFrameStream = new FrameStreamSnapshotOnBSeries(_conString, _deviceName,
                    new List<string>() { this.tmpFileName }, true);
                ((FrameStreamSnapshotOnBSeries)internalFrameStream).GotFirstIntraFrame += new EventHandler(internalFrameStream_GotFirstIntraFrame);

                ((FrameStreamSnapshotOnBSeries)internalFrameStream).IsFileComplete = false;
            }
            else
                base.CreateInternalFrameStream();
        }
        private void internalFrameStream_GotFirstIntraFrame(object sender, EventArgs e)
        {
            OnGotFirstIntraFrame();
        }

        /// <summary>
        /// A close failure from the loader is published rather than thrown, so base.Dispose still
        /// runs.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _loader.Dispose();                
            }
            catch (TmpFileStreamCloseException ex)
            {
                var deviceException = new FrameStreamDisposeException(GetType().Name, this.FileFullName, ex);
                ExceptionManager.Publish(deviceException);
            }

            base.Dispose();
        }


    }
}
