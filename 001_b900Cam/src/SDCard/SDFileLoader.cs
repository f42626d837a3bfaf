/*
 * Downloads one recorded file from a camera's SD card through the native network client.
 * BeginOpenSDFile opens the remote file and registers NetPlayCallback, and the native library then
 * pushes data chunks into that callback, which writes them to the local temporary file. A timer
 * started at open waits for the initial load timeout until the first chunk arrives, then ticks
 * every tenth of the socket timeout. Once no chunk has arrived for the whole socket timeout, it
 * tears itself down, signals the download request event and reports completion. CloseSDFile waits
 * on that event, stops the timer and closes the native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using Peldatro.ApplicationEnviroment.Exceptions;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using log4net;
using System.Timers;
using Peldatro.RecordFileStream;
using Timer = System.Timers.Timer;

namespace b900Cam.SDCard
{
    /// <summary>
    /// Реализует логику работы загрузчика файла с SD-карты
    /// </summary>
    public class SDFileLoader : SDFileLoaderBase
    {
        /// <summary>
        /// Native handle returned by HHNET_OpenFileEx; it is reset to IntPtr.Zero only after
        /// HHNET_CloseFile succeeds.
        /// </summary>
        private IntPtr _remoteFileHandle;
        /// <summary>
        /// Keeps the callback delegate handed to native code reachable, so the garbage collector
        /// cannot collect it while the library may still call it; allocated once in
        /// GetOpenFileStruct and freed in Dispose.
        /// </summary>
        private GCHandle _gcNetRePlayHandle;
        private string _deviceName;
        private HH_FILE_INFO_EX _remoteFileInfo;
        /// <summary>
        /// Reused buffer for chunks copied out of native memory; it is replaced only when a chunk
        /// is larger than it.
        /// </summary>
        private byte[] _tmpFileWriteBuf;
        private Timer _downloadCheckTimer;
        /// <summary>
        /// Guards creation, retiming and teardown of _downloadCheckTimer, which the native callback
        /// thread, the timer thread and the closing thread all touch.
        /// </summary>
        private object _downloadTimerLock = new object();
        /// <summary>
        /// DateTime.MinValue means no chunk has arrived since the last open; both the callback and
        /// the timer handler test for it.
        /// </summary>
        private DateTime _latestDataArrival;
        private int _initialLoadTimeoutMs;
        /// <summary>
        /// Stays unsignalled while downloading; the timer handler sets it when data stops, and
        /// CloseSDFile waits on it.
        /// </summary>
        private ManualResetEvent _downloadRequestEvent;


        public override long TotalBytes
        {
            get
            {
                // When the top bit of nRecType is set, as for images, nRecSize counts bytes;
                // otherwise it counts kilobytes, so nRecSize 500 for a video gives 512000 bytes.
                return _remoteFileInfo.nRecSize * ((_remoteFileInfo.nRecType & 0x80000000) == 0x80000000 ? 1 : 1024);
            }
        }


        /// <summary>
        /// Создает новый объект для загрузки SD-файла с камеры
        /// </summary>
        /// <param name="conStr">данные для открытия соединения с устройством</param>
        /// <param name="remoteFileInfo">Параметры файла для загрузки</param>
        /// <param name="socketReceiveSendTimeout">Таймаут для Send-Recv на сокетной операции</param>
        public SDFileLoader(ConString conStr, string devName, HH_FILE_INFO_EX remoteFileInfo, int socketReceiveSendTimeout, int initialLoadTimeoutMs)
            : base(conStr, socketReceiveSendTimeout)
        {
            _remoteFileInfo = remoteFileInfo;
            sdFileName = ToolsClass.ByteToStr(_remoteFileInfo.szFileName);
            IsImage = (_remoteFileInfo.nRecType & 0x80000000) == 0x80000000;
            _deviceName = devName;
            _initialLoadTimeoutMs = initialLoadTimeoutMs;
        }

        protected override void BeginOpenSDFile()
        {
            try
            {
                base.BeginOpenSDFile();
                // The fresh unsignalled event is stored before the old one is disposed, so after a
                // reopen the field never points at a disposed or already-set event.
                if (_downloadRequestEvent != null)
                {
                    var temp = _downloadRequestEvent;
                    _downloadRequestEvent = new ManualResetEvent(false);
                    temp.Dispose();
                }
                else
                {
                    _downloadRequestEvent = new ManualResetEvent(false);
                }

                var newFileInfo = GetOpenFileStruct();
                // Registers NetPlayCallback with the native library, which may start calling it on
                // another thread as soon as this returns.
                HHERR_CODE error = ExecNetClient.HHNET_OpenFileEx(conString.ip, conString.port, _deviceName, conString.login, conString.password, ref newFileInfo, ref _remoteFileHandle);
                if (error != 0)
                    throw new SDKResponseCodeException(conString.ip, (int)conString.port, error);
                var lockTaken = false;
                try
                {
                    Monitor.Enter(_downloadTimerLock, ref lockTaken);
                    _downloadCheckTimer = new Timer(_initialLoadTimeoutMs) { };
                    _downloadCheckTimer.Elapsed += downLoadFinishedTimer_Elapsed;
                    // If no chunk arrives within the initial timeout, the first tick measures the
                    // gap from MinValue, which always exceeds the socket timeout, and so ends the
                    // download.
                    _latestDataArrival = DateTime.MinValue;
                    _downloadCheckTimer.Start();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_downloadTimerLock);
                }
            }
            catch (Exception ex)
            {
                // Undoes a partial open, stopping the timer and closing the native handle, before
                // the error is wrapped.
                CloseSDFile(0);
                throw new TmpFileStreamOpenException(sdFileName, GetType().Name, ex);
            }
        }

        protected override bool CloseSDFile(int timeout)
        {
            try
            {
                if (!IsLoading)
                    return true;
                bool downloadRequestSatisfactory;
                // True only if the timer handler signalled the end of data within timeout; with
                // the 0 used after a failed open, it is false unless data had already stopped.
                if (!_downloadRequestEvent.WaitOne(timeout))
                    downloadRequestSatisfactory = false;
                else
                    downloadRequestSatisfactory = true;
                // Setting the event releases any other thread waiting on it.
                if (_downloadRequestEvent != null)
                    _downloadRequestEvent.Set();

                var lockTaken = false;
                try
                {
                    Monitor.Enter(_downloadTimerLock, ref lockTaken);
                    // The timer handler may already have torn the timer down, so it can be null
                    // here.
                    if (_downloadCheckTimer != null)
                    {
                        _downloadCheckTimer.Stop();
                        _downloadCheckTimer.Elapsed -= downLoadFinishedTimer_Elapsed;
                        _downloadCheckTimer.Dispose();
                        _downloadCheckTimer = null;
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_downloadTimerLock);
                }

                // A failed close leaves the handle set and throws, so base.CloseSDFile is skipped
                // in that case.
                HHERR_CODE error = ExecNetClient.HHNET_CloseFile(_remoteFileHandle);
                if (error == 0)
                    _remoteFileHandle = IntPtr.Zero;
                if (error != 0)
                    throw new SDKResponseCodeException(conString.ip, (int)conString.port, error);
                base.CloseSDFile(timeout);
                return downloadRequestSatisfactory;
            }
            catch (Exception ex)
            {
                throw new TmpFileStreamCloseException(sdFileName, GetType().Name, ex);
            }
        }

        private INNER_OPEN_FILE_INFO_EX wInfoStruct()
        {
            var ofi = new INNER_OPEN_FILE_INFO_EX()
            {
                nOpenChannel = _remoteFileInfo.nOpenChannel,
                nSubChannel = _remoteFileInfo.nSubChannel,
                nPlayMode = 1,
                nPlaySpeed = 0,
                nRecType = (IsImage ? 1 : 0),
                tmStart = _remoteFileInfo.tmStart,
                tmEnd = _remoteFileInfo.tmEnd,
            };
            
            return ofi;
        }
        private HHOPEN_FILE_INFO_EX GetOpenFileStruct()
        {
            var ofi = new HHOPEN_FILE_INFO_EX()
            {
                funcNetRePlayCallback = _gcNetRePlayHandle.IsAllocated ?
                    _gcNetRePlayHandle.Target as NetPlayCallback :
                    new NetPlayCallback(NetPlayCallback),
                pCallbackContext = new byte[] { 1, 1, 1, 1 }
            };
            
            if (!_gcNetRePlayHandle.IsAllocated)
                _gcNetRePlayHandle = GCHandle.Alloc(ofi.funcNetRePlayCallback);

            ofi.inner_ofi = wInfoStruct();
            
            return ofi;
        }

        private int NetPlayCallback(IntPtr hOpenChannel, IntPtr pStreamData, bool bStream, int nDataLen, uint dwClientID, IntPtr pContext)
        {
            bool lockTaken;
            try
            {
                // The first chunk after an open switches the timer from the initial load timeout
                // to a tick of a tenth of the socket timeout, e.g. 10000 ms gives 1000 ms; Stop
                // then Start restarts the countdown.
                if (_latestDataArrival == DateTime.MinValue)
                {
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(_downloadTimerLock, ref lockTaken);
                        if (_downloadCheckTimer != null)
                        {
                            _downloadCheckTimer.Interval = socketRSTimeout / 10;
                            _downloadCheckTimer.Stop();
                            _downloadCheckTimer.Start();
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_downloadTimerLock);
                    }
                }
                _latestDataArrival = DateTime.Now;
                // Copies the chunk out of native memory only while the temporary file stream's
                // position is behind the end of this chunk.
                if (tmpFileWriteStream != null && (tmpFileWriteStream.Position < currentlyDownloadedBytes + nDataLen))
                {
                    if (_tmpFileWriteBuf == null || _tmpFileWriteBuf.Length < nDataLen)
                        _tmpFileWriteBuf = new byte[nDataLen];
                    Marshal.Copy(pStreamData, _tmpFileWriteBuf, 0, nDataLen);
                }
                WriteLocalTmpFile(_tmpFileWriteBuf, nDataLen);
            }
            catch (Exception ex)
            {
                // Exceptions are published rather than thrown, so none propagates back into the
                // native caller; the callback returns 0 either way.
                ExceptionManager.Publish(new TmpFileStreamReadException(sdFileName, GetType().Name, currentlyDownloadedBytes, TotalBytes, ex));
            }
            return 0;
        }

        private void downLoadFinishedTimer_Elapsed(object sender, ElapsedEventArgs e)

        {
            // Ignores ticks that were already queued when the timer was stopped or disposed.
            if (_downloadCheckTimer == null || !_downloadCheckTimer.Enabled)
                return;
            // Silence for at least the socket timeout ends the download; otherwise the tick only
            // reports progress.
            if (DateTime.Now.Subtract(_latestDataArrival).TotalMilliseconds >= socketRSTimeout)
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(_downloadTimerLock, ref lockTaken);
                    if (_downloadCheckTimer != null)
                    {
                        _downloadCheckTimer.Stop();
                        _downloadCheckTimer.Elapsed -= downLoadFinishedTimer_Elapsed;
                        _downloadCheckTimer.Dispose();
                        _downloadCheckTimer = null;
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_downloadTimerLock);
                }
                var requestEvent = _downloadRequestEvent;
                if (requestEvent != null)
                    requestEvent.Set();
                // Over 80% counts as complete: with TotalBytes 1000000, 850000 downloaded reports
                // 1000000, while 700000 reports 700000.
                OnLoadComplete(DownloadedBytes > TotalBytes * 0.8 ? TotalBytes : DownloadedBytes);
            }
            else
            {
                OnLoadProgressChanged();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Once freed, the callback delegate can be collected, so no open file may still be
            // using it.
            if (_gcNetRePlayHandle.IsAllocated)
                _gcNetRePlayHandle.Free();
            if (this._downloadRequestEvent != null)
            {
                _downloadRequestEvent.Dispose();
                _downloadRequestEvent = null;
            }
        }

    }
}
