/*
 * Downloads one SD-card recording or image from a camera over a TCP socket into the base class's
 * temp file. BeginOpenSDFile connects and performs an accept-head exchange, whose logon id and
 * misc value are copied into an open-file request. It then starts that request asynchronously.
 * Each received chunk arrives in IntermediateResponseCallback and is written and reported, while
 * ResponseCallback checks the final status and calls OnLoadComplete. CloseSDFile waits for or
 * aborts the pending request, then closes the socket before the base signals the end of loading.
 */
namespace b900Cam.SDCard
{
    using Peldatro.BSeries.CamSettings;
    using Peldatro.BSeries.Interface;
    using Peldatro.RecordFileStream;
    using log4net;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using VideoSource;

    public class SDFileLoaderManaged : SDFileLoaderBase
    {
        private Socket _socket;
        private IAsyncResult _openSDFileAsyncResult;
        protected HH_FILE_INFO_EX _remoteFileInfo;
        /// <summary>
        /// Guards creating, connecting and closing the socket, which BeginOpenSDFile and
        /// CloseSDFile both touch.
        /// </summary>
        private object _socketLock = new object();

        public SDFileLoaderManaged(ConString conStr, HH_FILE_INFO_EX remoteFileInfo, int socketReceiveSendTimeout) : base(conStr, socketReceiveSendTimeout)
        {
            this._remoteFileInfo = remoteFileInfo;
            this.sdFileName = ToolsClass.ByteToStr(this._remoteFileInfo.szFileName, null, -1);
            // The top bit of nRecType marks an image; anything else is treated as video.
            this.IsImage = (this._remoteFileInfo.nRecType & 0x80000000L) == 0x80000000L;
        }

        private INNER_OPEN_FILE_INFO_EX GetOpenFileStruct()
        {
            // Channel and time range come from the remote file info, and nRecType is reduced to 1
            // for an image and 0 for video.
            INNER_OPEN_FILE_INFO_EX inner_open_file_info_ex = new INNER_OPEN_FILE_INFO_EX {
                nOpenChannel = this._remoteFileInfo.nOpenChannel,
                nSubChannel = this._remoteFileInfo.nSubChannel,
                nPlayMode = 1,
                nPlaySpeed = 0,
                nRecType = this.IsImage ? 1 : 0,
                tmStart = this._remoteFileInfo.tmStart,
                tmEnd = this._remoteFileInfo.tmEnd
            };
            return inner_open_file_info_ex;
        }

        private void IntermediateResponseCallback(byte[] portionBytes)
        {
            try
            {
                base.WriteLocalTmpFile(portionBytes, portionBytes.Length);
                base.OnLoadProgressChanged(null);
            }
            catch (Exception exception)
            {
                // Failures are published through ExceptionManager rather than thrown back into the
                // running request.
                ExceptionManager.Publish(new TmpFileStreamReadException(this.sdFileName, base.GetType().Name, base.currentlyDownloadedBytes, this.TotalBytes, exception));
            }
        }

        protected override void BeginOpenSDFile()
        {
            try
            {
                // The base resets the loading event first, so IsLoading is already true and the
                // CloseSDFile call in the catch block actually closes.
                base.BeginOpenSDFile();
                lock (this._socketLock)
                {
                    if (this._socket == null)
                    {
                        this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // A non-positive timeout leaves the socket's default timeouts in place.
                        if (this.socketRSTimeout > 0)
                        {
                            this._socket.SendTimeout = this._socket.ReceiveTimeout = this.socketRSTimeout;
                        }
                        this._socket.ReceiveBufferSize = 65536;
                    }
                    // An existing connected socket is reused.
                    if (!this._socket.Connected)
                    {
                        this._socket.Connect(new IPEndPoint(IPAddress.Parse(this.conString.ip), this.conString.port));
                    }
                }
                // The accept-head response supplies the logon id and misc value that the open
                // request must carry.
                SDKRequest acceptRequest = SDKRequest.CreateAcceptHeadRequest(this._socket, SOCK_TYPE.SOCK_FILE, this.conString, "");
                acceptRequest.Log = this.log;
                _COMM_HEAD headStruct = acceptRequest.GetResponse().ResponseHead;
                INNER_OPEN_FILE_INFO_EX openFileStruct = this.GetOpenFileStruct();
                SDKRequest request = SDKRequest.CreateRequest(this._socket, _HHNET_CMD_TYPE.HH_REQ_OPENRECFILE, openFileStruct);
                // The timeout scales with nRecSize: a video with nRecSize 5000 gets 10000, and an
                // image with nRecSize 5000 gets 5,000,000.
                request.Timeout = ((int) this._remoteFileInfo.nRecSize) * (this.IsImage ? 1000 : 2);
                request.ExpectDataAfterEmptyCommBuf = true;
                request.Log = this.log;
                request.LogonId = headStruct.nLogonID;
                request.Priority = 1;
                request.Misc = headStruct.nMisc;
                // Chunks are delivered through this callback while the request runs; the final
                // response goes to ResponseCallback.
                request.RegisterIntermediateResponseCallback(new IntermediateResponseCallback(this.IntermediateResponseCallback), 0);
                this._openSDFileAsyncResult = request.BeginGetResponse(new AsyncCallback(this.ResponseCallback));
            }
            catch (Exception exception)
            {
                // A failure closes the socket and signals the event, so the loader is not left
                // looking busy.
                this.CloseSDFile(0);
                throw new TmpFileStreamOpenException(this.sdFileName, base.GetType().Name, exception);
            }
        }

        protected override bool CloseSDFile(int timeout)
        {
            bool result;
            // Nothing is running, so there is nothing to close.
            if (!base.IsLoading)
            {
                return true;
            }
            try
            {
                bool completed;
                // If the request does not finish within timeout, it is aborted and false is
                // returned; a null result counts as finished.
                if ((this._openSDFileAsyncResult != null) && !this._openSDFileAsyncResult.AsyncWaitHandle.WaitOne(timeout))
                {
                    (this._openSDFileAsyncResult.AsyncState as SDKRequest).Abort();
                    completed = false;
                }
                else
                {
                    completed = true;
                }
                lock (this._socketLock)
                {
                    this._socket.Close();
                    this._socket.Dispose();
                    this._socket = null;
                }
                // The base signals the loading event only after the socket is gone.
                base.CloseSDFile(timeout);
                result = completed;
            }
            catch (Exception exception)
            {
                throw new TmpFileStreamCloseException(this.sdFileName, base.GetType().Name, exception);
            }
            return result;
        }

        private void ResponseCallback(IAsyncResult asyncResult)
        {
            Exception ex = null;
            try
            {
                SDKRequest asyncState = (SDKRequest) asyncResult.AsyncState;
                SDKResponse response = asyncState.EndGetResponse(asyncResult);
                _COMM_HEAD responseHead = response.ResponseHead;
                HHERR_CODE nErrorCode = (HHERR_CODE) responseHead.nErrorCode;
                // The response is disposed before the status check, so it is released on the error
                // path too.
                response.Dispose();
                if (nErrorCode != HHERR_CODE.NET_NOERROR)
                {
                    throw new SDKResponseCodeException(this.conString.ip, this.conString.port, nErrorCode);
                }
            }
            catch (Exception exception)
            {
                ex = new TmpFileStreamOpenException(this.sdFileName, base.GetType().Name, exception);
            }
            // More than 80 percent is rounded up to the full size, which makes the base mark the
            // file loaded even when ex is set. With nRecSize 1000 for video, TotalBytes is
            // 1,024,000: 900,000 downloaded reports 1,024,000, while 800,000 reports 800,000 and
            // leaves IsLoaded false.
            base.OnLoadComplete((base.DownloadedBytes > (this.TotalBytes * 0.8)) ? this.TotalBytes : base.DownloadedBytes, ex);
        }

        public override long TotalBytes
        {
            get
            {
                // Video sizes are multiplied by 1024 and image sizes are used as they are, decided
                // by the same top-bit test as IsImage.
                return (this._remoteFileInfo.nRecSize * (((this._remoteFileInfo.nRecType & 0x80000000L) == 0x80000000L) ? 1L : 1024L));
            }
        }
    }
}
