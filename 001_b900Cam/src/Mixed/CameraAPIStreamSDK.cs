/*
 * Receives a live audio and video stream from a networked camera through a native network client
 * and passes each frame to the rest of the program as an event. GetVideoStream opens a channel and
 * registers newFrameReceived as the native callback. That callback either unpacks the payload into
 * reusable managed StreamFrame objects or copies the raw packet into an unmanaged b900Frame,
 * depending on isEnabledStreamProcessing. A timer checks when the last video frame arrived and, if
 * none came within the timeout, closes the channel and reconnects. cameraCloseChannel is the
 * single teardown path, shared by CloseVideoStream, Disconnect and the timer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Timers;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.PlayerSDK;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.NetworkDeviceInfo;
using Peldatro.Player;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Drawing.Imaging;
using b900Cam.API;

namespace b900Cam.Mixed
{
    /// <summary>
    /// The NonSerialized fields hold native handles, buffers, timers and locks. They are left out
    /// of serialization. isEnabledStreamProcessing and disposed are not marked, so they are
    /// serialized.
    /// </summary>
    [Serializable]
    public class CameraAPIStreamSDK : CameraAPI
    {
        /// <summary>
        /// Values compared with HV_FRAME_HEAD.streamFlag. A packet with any other flag is dropped
        /// in newFrameReceived.
        /// </summary>
        private const int STREAM_FLAG_VIDEO_I = 14;
        private const int STREAM_FLAG_VIDEO_P = 11;
        private const int STREAM_FLAG_AUDIO = 13;

        /// <summary>
        /// The extension header's size is computed once and shared by all instances.
        /// newFrameReceived uses it to step past that header in every processed packet.
        /// </summary>
        private static Type extVideoFrameHeadType = typeof(_EXT_FRAME_VIDEO_HEAD);
        private static int extVideoFrameHeadLength = Marshal.SizeOf(typeof(_EXT_FRAME_VIDEO_HEAD));

        [NonSerialized]
        private long openChannelId = 0;
        [NonSerialized]
        private IntPtr hOpenChannel;
        internal override IntPtr HOpenChannel
        {
            get { return this.hOpenChannel; }
        }
        [NonSerialized]
        private int videoLostTimeout;
        /// <summary>
        /// Fires every videoLostTimeout milliseconds while a channel is open. Its handler measures
        /// how long ago the last video frame arrived.
        /// </summary>
        [NonSerialized]
        private System.Timers.Timer pingTimer;
        /// <summary>
        /// Updated only by video packets, so a stream that carries only audio still counts as lost.
        /// </summary>
        [NonSerialized]
        private DateTime lastSuccessReadTime;
        /// <summary>
        /// True selects the managed StreamFrame path. UpdateParams sets it false for a fixed list
        /// of models, which then use the raw b900Frame path, b900Player and RecorderSDK instead.
        /// </summary>
        protected bool isEnabledStreamProcessing;
        [NonSerialized]
        private StreamFrame sendVideoFrame = null;
        /// <summary>
        /// Reused from frame to frame. It is reallocated only when a packet is larger than the
        /// buffer, so its Length can be greater than the current frame, and the frame's Length
        /// field carries the real size.
        /// </summary>
        [NonSerialized]
        private byte[] frameVideoContent = null;
        [NonSerialized]
        private StreamFrame sendAudioFrame = null;
        [NonSerialized]
        private byte[] frameAudioContent = null;
        /// <summary>
        /// Holds the raw packet for the unprocessed path in unmanaged memory. The length field
        /// below records how much memory was allocated for it.
        /// </summary>
        [NonSerialized]
        private b900Frame b900FrameContainer = null;
        [NonSerialized]
        private int b900FrameContainerContentLength = 0;
        /// <summary>
        /// Pins the current native callback delegate so it is not collected while the native client
        /// can still call it. gcChStreamCallBackFree releases it.
        /// </summary>
        [NonSerialized]
        private GCHandle gcChStreamCallBack;
        /// <summary>
        /// Static list that keeps every registered callback delegate reachable.
        /// gcChStreamCallBackFree removes the current instance's entry when its handle is freed.
        /// </summary>
        [NonSerialized]
        private static List<object> storPtr = new List<object>(100);

        /// <summary>
        /// Serializes cameraCloseChannel, so only one caller takes and closes a given channel
        /// handle. Dispose sets it to null.
        /// </summary>
        [NonSerialized]
        private object cameraCloseChannelLockObj;
        private bool disposed = false;

        /// <summary>
        /// When system options arrive, this decides per camera model whether frames go through
        /// managed stream processing or the raw b900Frame path.
        /// </summary>
        protected override void UpdateParams(object value)
        {
            base.UpdateParams(value);

            if (value is VideoSource.SysOptions)
            {
                // The flag becomes false only when the model is one of these listed models. Every
                // other model keeps the default of true from InitializeParams.
                isEnabledStreamProcessing = !_camModel.ContainsIn(
                    "B5650", "B2250", "B55-3H", "B4230", "B55-5H", "B85-20H", "B96-30H"
                );
            }
        }

        #region AMDisplayer members

        /// <summary>
        /// Opens the native channel if it is not already open, starts the loss timer and returns
        /// ERR_SUCCESS. Any failure leaves status as CameraError, closes the stream and is thrown
        /// as CameraStreamReceivingException. That includes the exception thrown below for an
        /// unconnected device.
        /// </summary>
        public override VideoSource.HHERR_CODE GetVideoStream()
        {
            bool lockWasSet = false;
            BSeriesVideoOptions profileOptions;
            VideoSource.HHOPEN_CHANNEL_INFO openChannelInfo;
            IntPtr hOpenChannelLocal = IntPtr.Zero;
            try
            {
                // Waits up to 10 seconds for the stream lock. The finally block releases the lock
                // only if it was acquired.
                lockWasSet = System.Threading.Monitor.TryEnter(videoStreamLockObject, 10000);

                // A deleted source fails at once. A source in CameraError is put back to
                // Connected, so a call after an error tries to open the stream again.
                switch (status)
                {
                    case VideoSource.ConStatus.Deleted:
                        return VideoSource.HHERR_CODE.ERR_FAILED;

                    case VideoSource.ConStatus.CameraError:
                        this.status = VideoSource.ConStatus.Connected;
                        break;
                }

                if (this.status != VideoSource.ConStatus.Connected)
                {
                    // Marks that a stream is still wanted, so a later connect can request it
                    // again.
                    _needGetVideoStreamFl = true;

                    this.CloseVideoStream();

                    throw new GetVideoStreamFromUnconnectedDeviceException(_conString);
                }

                // A channel handle that is already set means the stream is running, so repeated
                // calls do not open a second channel.
                if (hOpenChannel != IntPtr.Zero)
                    return VideoSource.HHERR_CODE.ERR_SUCCESS;

                // The current profile's options decide the stream info that later frames are
                // tagged with, and the settings that are reported below.
                RefreshAvailableProfiles();
                profileOptions = ((BSeriesProfile)this.CurrentProfile).ProfileOptions;
                this.UpdateStreamInfo(profileOptions);

                // Opening a channel needs an existing logon session. Without one the call fails
                // before any native resources are allocated.
                if (logonToken.HLogon == IntPtr.Zero)
                    throw new CameraStreamReceivingException(_conString);

                // 2. HHNET_OpenChannel
                openChannelInfo = new VideoSource.HHOPEN_CHANNEL_INFO();
                openChannelInfo.protocolType = GetTransportProtocolTypeForStreamInfo();
                // The delegate handed to native code is kept alive in two ways: through the
                // GCHandle and through the static storPtr list.
                openChannelInfo.funcStreamCallback = new VideoSource.ChannelStreamCallback(newFrameReceived);
                openChannelInfo.pCallbackContext = IntPtr.Zero;
                openChannelInfo.dwClientID = (int)openChannelId;

                // Releases the handle and list entry of any earlier callback before the new one is
                // pinned, so only one handle per instance is ever allocated.
                gcChStreamCallBackFree();
                gcChStreamCallBack = GCHandle.Alloc(openChannelInfo.funcStreamCallback);
                storPtr.Add(openChannelInfo.funcStreamCallback);

                // Packs the profile key above the low 8 bits and the channel number into those
                // bits. For example, key 2 and channel 1 give 2<<8 = 512, plus 1 = 513.
                openChannelInfo.nOpenChannel = Convert.ToUInt32(CurrentProfile.ProfileKey);
                openChannelInfo.nOpenChannel <<= 8;
                openChannelInfo.nOpenChannel += _conString.channel;

                hOpenChannelLocal = IntPtr.Zero;
                var error = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_OpenChannel(
                    _conString.ip,
                    _conString.port,
                    DeviceName,
                    _conString.login,
                    _conString.password,
                    openChannelInfo,
                    out hOpenChannelLocal,
                    IntPtr.Zero
                );

                if (error != VideoSource.HHERR_CODE.ERR_SUCCESS)
                    throw new SDKFunctionCallException(
                        "HHNET_OpenChannel",
                        _conString.ip,
                        error.ToString()
                    );

                // Counters are reset and the loss timer is started only after the native open
                // succeeds.
                this.streamInfo.InitCounts();
                if (!pingTimer.Enabled)
                    pingTimer.Start();

                VideoStreamState = StreamState.StreamingStarted;
                // The handle is stored last. If anything earlier throws, the handle stays zero and
                // the check above does not report a half-opened stream as running.
                hOpenChannel = hOpenChannelLocal;

                // The current profile and system options are reported only when something is
                // subscribed to settings changes.
                if (cameraSettingsChanged != null)
                {
                    VideoSource.SysOptions sysOptions = (VideoSource.SysOptions)GetSysConfig();
                    SendCameraSettingsChanged(profileOptions, sysOptions, _protocol);
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is swallowed and reported as ERR_FAILED, without changing status
                // or closing the stream.
                return VideoSource.HHERR_CODE.ERR_FAILED;
            }
            catch (Exception ex)
            {
                this.status = VideoSource.ConStatus.CameraError;

                this.CloseVideoStream();
                throw new CameraStreamReceivingException(_conString, ex);
            }
            finally
            {
                if (lockWasSet)
                    System.Threading.Monitor.Exit(videoStreamLockObject);
            }

            return VideoSource.HHERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Runs the base class teardown and then closes the native channel, under the same stream
        /// lock that GetVideoStream uses, waiting up to 10 seconds for it. Failures are wrapped in
        /// CameraStreamDisconnectionException.
        /// </summary>
        public override void CloseVideoStream()
        {
            bool lockWasSet = false;
            try
            {
                lockWasSet = System.Threading.Monitor.TryEnter(videoStreamLockObject, 10000);

                base.CloseVideoStream();
                this.cameraCloseChannel();
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                throw new CameraStreamDisconnectionException(_conString, ex);
            }
            finally
            {
                if (lockWasSet)
                    System.Threading.Monitor.Exit(videoStreamLockObject);
            }

        }

        /// <summary>
        /// Timer handler. When no video frame has arrived for longer than videoLostTimeout, it
        /// marks the video as lost, closes the channel and starts a reconnect. Exceptions are
        /// published rather than thrown, because they are raised on a timer thread.
        /// </summary>
        private void pingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // For example, with the default 10000 ms, a last video frame 10.5 seconds before
                // the tick triggers a reconnect, while one 9 seconds before does not. Checking
                // Enabled skips ticks that are still queued after the timer has been stopped.
                if ((e.SignalTime - lastSuccessReadTime) > new TimeSpan(0, 0, 0, 0, videoLostTimeout)
                    && pingTimer.Enabled)
                {
                    // The timer is stopped first so a tick during the reconnect cannot start a
                    // second one. newFrameReceived does not restart it while the state is
                    // VideoLost.
                    this.pingTimer.Stop();

                    VideoStreamState = StreamState.VideoLost;
                    this.status = VideoSource.ConStatus.InReconnecting;

                    this._needReconnect = true;

                    try
                    {
                        this.cameraCloseChannel();
                    }
                    finally
                    {
                        // Placed in finally so the reconnect is attempted even if closing the old
                        // channel throws.
                        this.GetVideoStreamWithConnect(TimeSpan.Zero);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        #endregion

        /// <summary>
        /// Closes the native channel and stops the loss timer. It sets VideoStreamState to
        /// VideoLost and throws CloseChannelException if the close failed or timed out. If no
        /// channel is open, it returns without changing anything.
        /// </summary>
        private void cameraCloseChannel()
        {
            try
            {
                var error = VideoSource.HHERR_CODE.ERR_SUCCESS;
                bool lockWasSet = false;
                try
                {
                    Monitor.Enter(cameraCloseChannelLockObj, ref lockWasSet);

                    // Returning here inside the lock makes a second or concurrent close a no-op.
                    if (hOpenChannel == IntPtr.Zero)
                        return;
                    //ReSharper disable ImplicitlyCapturedClosure
                    var _hOpenChannelOld = hOpenChannel;
                    // The handle field is cleared before the native close starts. Other callers
                    // then see no open channel, and GetVideoStream can open a new one afterwards.
                    hOpenChannel = IntPtr.Zero;

                    // 3. HHNET_CloseChannel
                    var closeChannelThread = new Thread(
                        () =>
							{
                                try
                                {
                                    error = ExecNetClient.HHNET_CloseChannel(_hOpenChannelOld);
                                }
                                catch (ThreadAbortException) { }
                                catch (Exception) { }
                            }
                     );
                    //ReSharper restore ImplicitlyCapturedClosure

                    closeChannelThread.Name = string.Format("Close channel thread SDK B series - {0}", _conString.Host);
                    closeChannelThread.Start();

                    // Waits 5 seconds. If the close thread has not finished by then, it is aborted
                    // and the result becomes ERR_TIMEOUT.
                    if (!closeChannelThread.Join(5000))
                    {
                        closeChannelThread.Abort();
                        error = VideoSource.HHERR_CODE.ERR_TIMEOUT;
                    }

                    // The callback handle is freed only after the native close has returned or
                    // been abandoned.
                    gcChStreamCallBackFree();
                }
                finally
                {
                    if (lockWasSet)
                        Monitor.Exit(cameraCloseChannelLockObj);
                }


                // Stopping the timer and setting VideoLost happen even when the close failed,
                // before the error is thrown.
                if (pingTimer != null)
                    pingTimer.Stop();

                VideoStreamState = StreamState.VideoLost;

                if (error != VideoSource.HHERR_CODE.ERR_SUCCESS)
                    throw new SDKFunctionCallException(
                        "HHNET_CloseChannel",
                        _conString.ip,
                        error.ToString()
                    );

            }
            catch (Exception ex)
            {
                // Every failure here, including the SDKFunctionCallException above, reaches the
                // caller wrapped in CloseChannelException.
                throw new CloseChannelException(_conString, ex);
            }
        }

        // ReSharper disable FunctionComplexityOverflow

        private int newFrameReceived(IntPtr hOpenChannel, IntPtr pStreamData, int dwClientID, IntPtr pContext,
                                     VideoSource.ENCODE_VIDEO_TYPE encodeVideoType, IntPtr pAVInfo)
        {
            // Native stream callback, called once per packet. It returns 0 when the packet is
            // handled or skipped, and -1 when an exception is caught. Exceptions other than thread
            // aborts are published, never thrown back into native code.
            try
            {
                // reading current packet properties
                VideoSource.HV_FRAME_HEAD frameHead = (VideoSource.HV_FRAME_HEAD)Marshal.PtrToStructure(pStreamData, typeof(VideoSource.HV_FRAME_HEAD));

                // Keeps I-frame and P-frame video always. Keeps audio only when audio playback or
                // talk is enabled. Every other packet is skipped with a return of 0.
                if (frameHead.streamFlag != STREAM_FLAG_VIDEO_I && frameHead.streamFlag != STREAM_FLAG_VIDEO_P
                    &&
                    (frameHead.streamFlag != STREAM_FLAG_AUDIO || (!isAudioEnabled && !isTalkEnabled)))
                    return 0;

                if (frameHead.streamFlag == STREAM_FLAG_VIDEO_I || frameHead.streamFlag == STREAM_FLAG_VIDEO_P)
                {
                    lastSuccessReadTime = DateTime.Now;
                }


                // Restarts the loss timer when packets arrive while it is stopped. After a video
                // loss this is held back until the state leaves VideoLost.
                if (!pingTimer.Enabled && VideoStreamState != StreamState.VideoLost)
                    pingTimer.Start();


                if (isEnabledStreamProcessing)
                {
                    DateTime timeSent = DateTime.Now;
                    // Setting parameters for our frame container 
                    uint timeStamp = frameHead.nTimestamp;
                    // nByteNum is the payload size after HV_FRAME_HEAD. The extension header, if
                    // present, is counted in it and is subtracted below.
                    int byteNumber = ((int)frameHead.nByteNum);

                    // The payload begins right after HV_FRAME_HEAD. The address is computed from
                    // the pointer's 32-bit value.
                    IntPtr pVideoContent = new IntPtr(pStreamData.ToInt32() + Marshal.SizeOf(frameHead));
                    // reverse the content of packet to video and video additional info 
                    _EXT_FRAME_VIDEO_HEAD extFrameVideoHead = (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(pVideoContent, extVideoFrameHeadType);

                    // When the extension flag is set, both the start pointer and the byte count
                    // move past the extension header. For example, nByteNum 4000 leaves 4000 minus
                    // extVideoFrameHeadLength bytes of media.
                    if (extFrameVideoHead.CheckExtFlag())
                    {
                        pVideoContent = new IntPtr(pVideoContent.ToInt32() + extVideoFrameHeadLength);
                        byteNumber -= extVideoFrameHeadLength;
                    }

                    if (frameHead.streamFlag == STREAM_FLAG_VIDEO_I || frameHead.streamFlag == STREAM_FLAG_VIDEO_P)
                    {
                        if (frameVideoContent == null || frameVideoContent.Length < byteNumber)
                            frameVideoContent = new byte[byteNumber];

                        Marshal.Copy(pVideoContent, frameVideoContent, 0, byteNumber);

                        if (sendVideoFrame == null)
                        {
                            // The frame object is created once and then refilled through
                            // SetDescriptor, Content and Length on later packets, all pointing at
                            // the same reused buffer.
                            sendVideoFrame = new StreamFrame(frameVideoContent, "video", byteNumber, timeStamp, timeSent);
                            sendVideoFrame.VideoFormat = streamInfo.VideoFormat;
                        }
                        else
                        {
                            sendVideoFrame.SetDescriptor("video", byteNumber, timeStamp, null, timeSent);
                            sendVideoFrame.Content = frameVideoContent;
                            sendVideoFrame.Length = byteNumber;
                        }

                        if (sendVideoFrame.VideoFormat != streamInfo.VideoFormat)
                            sendVideoFrame.VideoFormat = streamInfo.VideoFormat;

                        // The type is set only while it is Undefined. An I-frame flag gives
                        // KeyVideo, and a P-frame flag gives Video.
                        if (sendVideoFrame.Type == FrameType.Undefined)
                            if (frameHead.streamFlag == STREAM_FLAG_VIDEO_I)
                                sendVideoFrame.Type = FrameType.KeyVideo;
                            else if (frameHead.streamFlag == STREAM_FLAG_VIDEO_P)
                                sendVideoFrame.Type = FrameType.Video;

                        streamInfo.VideoFrameCount++;
                        streamInfo.ByteCount += sendVideoFrame.Length;

                        // Subscribers get the shared frame object and buffer. Both are overwritten
                        // by the next packet, so a handler that keeps data must copy it.
                        OnFrameRecived(this, sendVideoFrame);


                        if (isPictureCapturingOn)
                        {
                            bool lockWasSet = false;
                            List<byte[]> lockedBuffer = null;
                            try
                            {
                                Monitor.Enter((lockedBuffer = pictureBuffer), ref lockWasSet);
                                // A key frame empties the buffer first, so the buffer always holds
                                // the most recent key frame followed by the P-frames after it.
                                if ((sendVideoFrame.Type == FrameType.KeyVideo) && (pictureBuffer.Count > 0))
                                {
                                    pictureBuffer.Clear();
                                }
                                // Each stored frame is copied to an array of its exact length,
                                // because frameVideoContent is reused by the next packet.
                                byte[] pictureData = new byte[sendVideoFrame.Length];
                                Array.Copy(sendVideoFrame.Content, pictureData, sendVideoFrame.Length);
                                pictureBuffer.Add(pictureData);
                            }
                            finally
                            {
                                if (lockWasSet)
                                    Monitor.Exit(lockedBuffer);
                            }
                        }

                        sendVideoFrame.Clear();

                    }
                    else if (frameHead.streamFlag == STREAM_FLAG_AUDIO)
                    {
                        // The audio buffer is grown in the same way as the video buffer, and it is
                        // only ever grown.
                        if (frameAudioContent == null || frameAudioContent.Length < byteNumber)
                            frameAudioContent = new byte[byteNumber];

                        Marshal.Copy(pVideoContent, frameAudioContent, 0, byteNumber);

                        if (sendAudioFrame == null)
                        {
                            sendAudioFrame = new StreamFrame(frameAudioContent, "audio", byteNumber, timeStamp, timeSent);
                            sendAudioFrame.VideoFormat = streamInfo.VideoFormat;
                        }
                        else
                        {
                            sendAudioFrame.SetDescriptor("audio", byteNumber, timeStamp, null, timeSent);
                            sendAudioFrame.Content = frameAudioContent;
                            sendAudioFrame.Length = byteNumber;
                        }

                        // The audio encoding is set again on every packet from the current stream
                        // info.
                        sendAudioFrame.EncodingType = streamInfo.AudioFormat;
                        streamInfo.AudioFrameCount++;
                        streamInfo.ByteCount += sendAudioFrame.Length;

                        // frame must pushes to other components 
                        // even in case for audioPlayer.IsInitializedSync && isStreamSavingOn == fls 
                        OnFrameRecived(this, sendAudioFrame);

                        sendAudioFrame.Clear();

                    }
                }
                else
                {

                    // The raw container holds the frame header and its payload together. For
                    // example, a header of 24 bytes and nByteNum 1000 give 1024 bytes.
                    int b900FrameContainerLength = Marshal.SizeOf(frameHead) + (int)frameHead.nByteNum;
                    if (this.b900FrameContainer == null)
                        this.b900FrameContainer = new b900Frame();

                    // When the packet is larger than the recorded allocation, the old unmanaged
                    // block is freed, so a new block of the required size is allocated below.
                    if (b900FrameContainerContentLength < b900FrameContainerLength)
                    {
                        if (b900FrameContainer.ContentPtr != IntPtr.Zero)
                            try
                            {
                                try
                                {
                                    Marshal.FreeHGlobal(b900FrameContainer.ContentPtr);
                                }
                                catch { }
                            }
                            finally
                            {
                                b900FrameContainer.ContentPtr = IntPtr.Zero;
                                b900FrameContainer.ContentPtrLength = 0;
                            }

                        b900FrameContainerContentLength = b900FrameContainerLength;
                    }

                    b900FrameContainer.Length = b900FrameContainerLength;

                    if (b900FrameContainer.ContentPtr == IntPtr.Zero)
                    {
                        // Allocated with AllocHGlobal. The block is released through FreeHGlobal
                        // above or through the container's Dispose.
                        b900FrameContainer.ContentPtr = Marshal.AllocHGlobal(b900FrameContainerLength);
                        b900FrameContainer.ContentPtrLength = b900FrameContainerLength;
                    }
                    try
                    {
                        VideoSource.ToolsClass.memcpy(b900FrameContainer.ContentPtr.ToInt32(), pStreamData.ToInt32(), b900FrameContainerLength);
                    }
                    catch (Exception ex)
                    {
                        throw new FrameMemCpyException(_conString, b900FrameContainerLength, ex);
                    }

                    b900FrameContainer.FrameTime = DateTime.Now;
                    b900FrameContainer.videoType = encodeVideoType;
                    b900FrameContainer.streamFlag = frameHead.streamFlag;

                    // The codec information that native code passes in pAVInfo is copied into a
                    // separate unmanaged block owned by the container.
                    int HHAV_INFOLength = Marshal.SizeOf(typeof(VideoSource.HHAV_INFO));

                    if (b900FrameContainer.pHHAV_INFO == IntPtr.Zero)
                        b900FrameContainer.pHHAV_INFO = Marshal.AllocHGlobal(HHAV_INFOLength);

                    VideoSource.ToolsClass.memcpy(b900FrameContainer.pHHAV_INFO.ToInt32(), pAVInfo.ToInt32(), HHAV_INFOLength);

                    // The counters count the whole container length for each frame, header
                    // included.
                    if (frameHead.streamFlag == STREAM_FLAG_VIDEO_I || frameHead.streamFlag == STREAM_FLAG_VIDEO_P)
                    {
                        streamInfo.VideoFrameCount++;
                        streamInfo.ByteCount += b900FrameContainer.Length;
                    }
                    else if (frameHead.streamFlag == STREAM_FLAG_AUDIO)
                    {
                        streamInfo.AudioFrameCount++;
                        streamInfo.ByteCount += b900FrameContainer.Length;
                    }

                    OnFrameRecived(this, b900FrameContainer);
                }
                return 0;
            }
            catch (ThreadAbortException)
            {
                return -1;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FrameReceivingException(_conString, ex));
                return -1;
            }
            finally
            {
                // Runs after every callback, whatever the outcome. It disposes the raw container
                // and resets the recorded length, so the next raw packet allocates a new
                // container.
                try
                {
                    if (b900FrameContainer != null)
                        b900FrameContainer.Dispose();
                }
                catch { }
                b900FrameContainer = null;
                b900FrameContainerContentLength = 0;
            }
        }

        
        // ReSharper restore FunctionComplexityOverflow

        private void gcChStreamCallBackFree()
        {
            // Finds this instance's delegate in the static storPtr list by delegate equality and
            // removes the first match, then frees the handle. Nothing happens if no handle is
            // allocated, so the method can be called repeatedly.
            if (gcChStreamCallBack.IsAllocated)
            {
                for (int i = 0; i < storPtr.Count; i++)
                {
                    if (storPtr[i] is VideoSource.ChannelStreamCallback
                        && ((VideoSource.ChannelStreamCallback)storPtr[i])
                        == ((VideoSource.ChannelStreamCallback)gcChStreamCallBack.Target))
                    {
                        storPtr.Remove(storPtr[i]);
                        break;
                    }
                }
                gcChStreamCallBack.Free();
            }
        }

        /// <summary>
        /// Returns the base player for processed streams. Raw-path models get a b900Player built
        /// from the current stream info, and its player ID is registered for this camera.
        /// </summary>
        public override IAMPlayer GetVideoPlayer()
        {
            IAMPlayer res = null;
            try
            {
                if (isEnabledStreamProcessing)
                    res = base.GetVideoPlayer();
                else
                {
                    this.UpdateStreamInfo();
                    b900Player.b900Player player = new b900Player.b900Player(streamInfo);
                    InitPlayerSDK.Instance.RegisterPlayerIDForCamera(cameraID, player.PlayerID);
                    res = player;
                }
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (VideoPlayerInitException ex)
            {
                // A VideoPlayerInitException is rethrown as it is. Any other exception is wrapped
                // in a new one.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new VideoPlayerInitException(_conString, ex);
            }
            return res;
        }

        /// <summary>
        /// Picks the recorder in the same way as the player: the base recorder for processed
        /// streams and RecorderSDK for raw-path models.
        /// </summary>
        public override IAMRecorder GetRecorder()
        {
            IAMRecorder res = null;

            if (isEnabledStreamProcessing)
                res = base.GetRecorder();
            else
                res = new b900Cam.SDK.RecorderSDK(this, false);

            return res;
        }

        /// <summary>
        /// Each successful connect adds a reference to the shared logon token.
        /// </summary>
        public override VideoSource.HHERR_CODE Connect(VideoSource.ConString conString)
        {
            VideoSource.HHERR_CODE res = base.Connect(conString);
            if (res == VideoSource.HHERR_CODE.ERR_SUCCESS)
                logonToken.AddRef();

            return res;
        }

        /// <summary>
        /// Does nothing if already disconnected. Otherwise it runs the base disconnect, then closes
        /// the channel. A close failure is turned into the code 64 and thrown as
        /// CamDisconnectException, while a thread abort is ignored.
        /// </summary>
        public override VideoSource.HHERR_CODE Disconnect()
        {
            if (_status == VideoSource.ConStatus.Disconnected)
                return VideoSource.HHERR_CODE.ERR_SUCCESS;

            base.Disconnect();

            var exFlag = 0;
            try
            {
                cameraCloseChannel();
            }
            catch (ThreadAbortException) { }
            catch { exFlag += 64; }

            if (exFlag != 0)
                throw new CamDisconnectException(_conString, 
                    new Exception("Error code: " + exFlag));
            return VideoSource.HHERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// The copy constructor passes the object to the base class and copies
        /// isEnabledStreamProcessing itself.
        /// </summary>
        public override object Clone()
        {
            return new CameraAPIStreamSDK(this);
        }

        /// <summary>
        /// Runs once: base cleanup first, then the callback handle, frame objects and buffers, and
        /// the timer, whose handler is unhooked before it is disposed. The channel lock object is
        /// set to null afterwards, so cameraCloseChannel must not be called after this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            base.Dispose(disposing);

            if (!disposed)
            {
                gcChStreamCallBackFree();

                if (b900FrameContainer != null)
                    try
                    {
                        try
                        {
                            b900FrameContainer.Dispose();
                        }
                        catch { }
                    }
                    finally
                    {
                        b900FrameContainer = null;
                    }

                if (sendVideoFrame != null)
                    try
                    {
                        try
                        {
                            sendVideoFrame.Dispose();
                        }
                        catch { }
                    }
                    finally
                    {
                        sendVideoFrame = null;
                    }

                if (sendAudioFrame != null)
                    try
                    {
                        try
                        {
                            sendAudioFrame.Dispose();
                        }
                        catch { }
                    }
                    finally
                    {
                        sendAudioFrame = null;
                    }

                frameVideoContent = null;
                frameAudioContent = null;

                if (pingTimer != null)
                {
                    pingTimer.Elapsed -= new ElapsedEventHandler(pingTimerElapsed);
                    pingTimer.Dispose();
                    pingTimer = null;
                }

                cameraCloseChannelLockObj = null;

                disposed = true;
            }
        }

        #region Constructors

        /// <summary>
        /// Sets the defaults for every instance. The timer interval equals videoLostTimeout, so the
        /// loss check runs as often as the loss threshold is long.
        /// </summary>
        protected override void InitializeParams()
        {
            base.InitializeParams();

            hOpenChannel = IntPtr.Zero;
            // Video counts as lost after 10000 ms, that is 10 seconds, without a video frame.
            videoLostTimeout = 10000;
            lastSuccessReadTime = DateTime.MinValue;
            isEnabledStreamProcessing = true;
            gcChStreamCallBack = new GCHandle();

            cameraCloseChannelLockObj = new object();
            // Each instance takes its client ID from NetClientStartup.GetID(). The ID is passed to
            // the native channel open as dwClientID.
            openChannelId = NetClientStartup.GetID();
            pingTimer = new System.Timers.Timer();
            pingTimer.Interval = videoLostTimeout;
            pingTimer.Elapsed += new ElapsedEventHandler(pingTimerElapsed);
        }

        public CameraAPIStreamSDK(string camModel = null)
            : base(camModel)
        {

        }

        protected CameraAPIStreamSDK(CameraAPIStreamSDK value)
            : base(value)
        {
            isEnabledStreamProcessing = value.isEnabledStreamProcessing;
        }

        public CameraAPIStreamSDK(VideoSource.ConString connectionString)
            : base(connectionString)
        {

        }

        public CameraAPIStreamSDK(DeviceInfo camInfo, uint channel)
            : base(camInfo, channel)
        {
        }

        public CameraAPIStreamSDK(VideoSource.ConString connectionString, uint channelNum, VideoSource.DVS_MACHINE_TYPE deviceType,
            CameraNetworkSettings networkSettings, int deviceID)
            : base(connectionString, channelNum, deviceType, networkSettings, deviceID)
        {
        }

        /// <summary>
        /// The deserialization constructor passes everything to the base class.
        /// </summary>
        public CameraAPIStreamSDK(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        #endregion
       
        #region NOT-API-overrided methods
        /// <summary>
        /// Still images are fetched through GetImageSDK. The arguments are passed on unchanged.
        /// </summary>
        public override int GetImage(ref byte[] imageData, ImageFormat imageFormat = null, VideoSource.VideoResolution resolution = null, int timeout = -1)
        {
            return GetImageSDK(ref imageData, imageFormat, resolution, timeout);
        }


        #endregion
    }
}
