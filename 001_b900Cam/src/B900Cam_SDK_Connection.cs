/*
 * Manages one camera's network session through the vendor SDK. Connect logs on and reads the
 * server info, GetVideoStream opens a channel whose native callback ChStreamCallback copies each
 * frame into a reused unmanaged buffer and raises OnFrameRecived, and Disconnect tears both down
 * on a worker thread. A ten-second timer drives Reconnect, which repeats only the missing steps
 * until they succeed or the user disconnects. The handles _hLogon and _hOpenChannel, status,
 * connectionUsingCounter and _reconnectStatus are shared by all these paths. Connect and
 * Disconnect wait on connectEvent and set it again when done; GetVideoStream does the same with
 * getVideoStreamEvent.
 */
using Peldatro.DirectShowFilter;
using b900Cam.API;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.DifferentPublishExceptions;
using DirectShowLib;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using VideoSource;
using HHAV_INFO = VideoSource.HHAV_INFO;
using HHERR_CODE = VideoSource.HHERR_CODE;

namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
        /// <summary>
        /// Elapsed handler of the reconnect timer. It stops the timer and makes one attempt, unless
        /// status is invalodConStr. Only Reconnect starts the timer again, and only after a
        /// failure. Exceptions other than ThreadAbortException are wrapped in ReconnectException,
        /// and _reconnectStatus is cleared in every case.
        /// </summary>
        private void _reconnectTimer_Tick(Object param, ElapsedEventArgs eea)
        {
            // Stopping first keeps a second tick from starting another attempt while a slow logon
            // is still running.
            _reconnectTimer.Stop();
            try
            {
                if (this.status != ConStatus.invalodConStr)
                {
                    Reconnect();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new ReconnectException(conString, ex);
            }
            finally
            {
                // Reconnect sets this flag so that Connect reports reconnecting instead of
                // conecting. Clearing it here also ends that state when the attempt throws.
                _reconnectStatus = false;
            }
        }

        /// <summary>
        /// Runs one reconnect attempt. It logs on only when _hLogon is zero and opens the stream
        /// only when there is no channel handle, so a half-finished connection resumes at the
        /// missing step. Any exception is turned into HHERR_CLOSECONNECT, and every non-success
        /// result restarts the timer unless the user has disconnected.
        /// </summary>
        private void Reconnect()
        {
            HHERR_CODE errcode = HHERR_CODE.HHERR_NOERROR;
            try
            {
                if (UserDisconnectedFlag)
                {
                    return;
                }
                _reconnectStatus = true;
                // Connect adds one to the counter each time it ends Connected. Resetting it keeps
                // users from before the drop from piling up. A counter of 2 becomes 0, the next
                // successful Connect makes it 1, and a single Disconnect then performs the full
                // teardown.
                if (connectionUsingCounter > 0)
                {
                    connectionUsingCounter = 0;
                }
                // An empty resolution makes ChStreamCallback read the size from the first frame of
                // the new stream and send the settings again.
                camResolution = new VideoResolution(0, 0);
                if (this._hLogon == IntPtr.Zero)
                {
                    errcode = this.Connect();
                }
                if (errcode == HHERR_CODE.HHERR_NOERROR && this.hOpenChannel == IntPtr.Zero)
                {
                    errcode = this.GetVideoStream();
                }
                // The user may have disconnected while the attempt ran. The flag is cleared before
                // calling Disconnect because Disconnect reads it to decide whether status becomes
                // paused.
                if (UserDisconnectedFlag)
                {
                    _reconnectStatus = false;
                    Disconnect();
                }
            }
            catch
            {
                errcode = HHERR_CODE.HHERR_CLOSECONNECT;
            }
            finally
            {
                // Retries continue through the timer until both logon and stream succeed or
                // UserDisconnectedFlag is set.
                if (errcode != HHERR_CODE.HHERR_NOERROR && !UserDisconnectedFlag)
                {
                    _reconnectTimer.Start();
                }
            }
        }

        #region ICamera Members

        /// <summary>
        /// Logs on with cString and prepares the camera for use. On the first call it also creates
        /// the reconnect timer without starting it. When status is invalodConStr it sets
        /// _needConnectFl and returns HHERR_CLOSECONNECT without contacting the camera. On success
        /// status becomes Connected, the camera is registered with NetClientStartup, and the
        /// connection counter goes up in the finally block.
        /// </summary>
        public override HHERR_CODE Connect(ConString cString)
        {
            base.Connect(cString);
            if (_reconnectTimer == null)
            {
                try
                {
                    // The interval is 10000 ms, so failed reconnects are retried every ten
                    // seconds.
                    _reconnectInterval = 10000;
                    _reconnectTimer = new System.Timers.Timer(_reconnectInterval);
                    _reconnectTimer.Elapsed += new ElapsedEventHandler(_reconnectTimer_Tick);
                }
                catch (ThreadAbortException) 
                {
                    return HHERR_CODE.HHERR_NOERROR;
                }
                catch (Exception ex)
                {
                    throw new ReconnectTimerAccessException(_conString, 1, ex);
                }
            }
            if (this.status == ConStatus.invalodConStr)
            {
                this._needConnectFl = true;
                return HHERR_CODE.HHERR_CLOSECONNECT;
            }
            HHERR_CODE errcode = HHERR_CODE.HHERR_NOERROR;
            try
            {
                // The finally block sets this event on every exit path, the early return included,
                // so the next Connect or Disconnect can proceed.
                connectEvent.WaitOne();
                // A camera that is already connected returns at once. The finally block still adds
                // one to connectionUsingCounter, so every Connect must be matched by a Disconnect.
                if (this.status == ConStatus.Connected)
                {
                    return HHERR_CODE.HHERR_NOERROR;
                }
                this.conString = cString;
                if (!_reconnectStatus)
                {
                    this.status = ConStatus.conecting;
                }
                else
                {
                    this.status = ConStatus.reconnecting;
                }
                _curSysOptions = null;

                IntPtr hLogon = IntPtr.Zero;
                // The SDK writes its handle into the local hLogon. _hLogon is assigned only after
                // logon succeeds, so after a failure it stays zero and Reconnect logs on again.
                _hLogon = IntPtr.Zero;
                // An empty login never reaches the SDK. It is given the code HHNET_HHNOPPARAM,
                // which is turned into CameraAuthException below.
                if (!string.IsNullOrEmpty(cString.login))
                {
                    errcode = ExecNetClient.HHNET_LogonServer(cString.ip, cString.port, "", cString.login, cString.password, (int)logonId, out hLogon, IntPtr.Zero);
                }
                else
                {
                    errcode = HHERR_CODE.HHNET_HHNOPPARAM;
                }

                // Logon errors map as follows: HHNET_HHNOPPARAM becomes CameraAuthException,
                // HHNET_UNKNOW_PRODUCT becomes UnknownManufacturerException, and any other code
                // becomes CameraConnectParamsInvalidException carrying the SDK code.
                // UnknownManufacturerException has no catch of its own, so the general catch wraps
                // it in CamConnectException.
                if (errcode != HHERR_CODE.HHERR_NOERROR)
                {
                    this.status = ConStatus.errConecting;
                    if (errcode == HHERR_CODE.HHNET_HHNOPPARAM)
                    {
                        throw new CameraAuthException(_conString);
                    }

                    if (errcode != HHERR_CODE.HHNET_UNKNOW_PRODUCT)
                    {
                        CameraConnectParamsInvalidException connExc =
                            new CameraConnectParamsInvalidException(this.conString
                            , new SDKFunctionCallException("Logon", this.conString.ip, errcode.ToString(), PublishVariants.PublishServerAdmins));
                        throw connExc;
                    }
                    else
                    {
                        throw new UnknownManufacturerException(this.conString);
                    }
                }
                this._hLogon = hLogon;

                try 
                { 
                    // A failure here is rethrown and reaches the general catch. Status becomes
                    // errConecting even though _hLogon is already set.
                    securityLevel = this.GetUserSecurityLevel(); 
                }
                catch (Exception ex) 
                {
                    throw ex;
                }

                //получим информацию о камере
                VideoSource.HH_SERVER_INFO serverInfo = new VideoSource.HH_SERVER_INFO();
                // A failed server-info read does not abort the connect. Channel data is left
                // unchanged, the NetworkSettings copy below is skipped, and the failure code is
                // returned while status is already Connected.
                errcode = ExecNetClient.HHNET_ReadServerInfo(_hLogon, ref serverInfo);
                if (errcode == HHERR_CODE.HHERR_NOERROR)
                {
                    this.channelNum = serverInfo.nServerChannelNum;
                    ChineseDeviceType = serverInfo.nMachineType;

                    // The channel index must be below the number of avInformation entries. With
                    // one entry, only channel 0 fills the encode type and resolution.
                    if (conString.channel < serverInfo.avInformation.LongLength)
                    {
                        streamInfo.EncodeType = (int)serverInfo.avInformation[conString.channel].nVideoEncodeType;
                        streamInfo.Resolution = new VideoResolution(
                            (int)serverInfo.avInformation[conString.channel].nVideoWidth
                            , (int)serverInfo.avInformation[conString.channel].nVideoHeight);
                    }
                }

                // Registration is undone by UnRegCam in Disconnect and Dispose.
                NetClientStartup.instance.RegCam(this);
                this.status = ConStatus.Connected;
                NeedReconnect = false;
                NeedReboot = false;

                // Alarm state and audio settings are checked only after status is Connected.
                CheckAlarmStatus();

                if (isAudioEnabled)
                {
                    CameraAudiosettingsCheck();
                }

                if (errcode == HHERR_CODE.HHERR_NOERROR)
                {
                    this.NetworkSettings.conString.ip = conString.ip;
                    this.NetworkSettings.conString.HttpPort = conString.HttpPort;
                    this.NetworkSettings.conString.port = conString.port;
                    this.NetworkSettings.conString.login = conString.login;
                    this.NetworkSettings.conString.password = conString.password;
                }

                // errReconnects counts failed connects since the last success. It decides when a
                // pending firmware upload is reported as failed.
                errReconnects = 0;
                // A reconnect that follows a firmware upload reports the upload as finished and
                // successful as soon as logon works again.
                if (reconDueFwUpdate)
                {
                    OnFileUploadFinished(this, _uploadPath, true);
                    reconDueFwUpdate = false;
                }

                return errcode;
            }
            catch (ThreadAbortException) 
            {
                return HHERR_CODE.HHERR_NOERROR;
            }
            catch (CameraAuthException exc)
            {
                // An authentication failure ends a pending firmware upload as failed at once,
                // without counting further attempts.
                if (reconDueFwUpdate)
                {
                    OnFileUploadFinished(this, _uploadPath, false);
                    reconDueFwUpdate = false;
                }
                throw exc;
            }
            catch (CameraConnectParamsInvalidException exc)
            {
                // Status was already set to errConecting before this exception was thrown. After
                // more than 15 failures in a row, which is the 16th, a pending firmware upload is
                // reported as failed.
                errReconnects++;
                if (reconDueFwUpdate && errReconnects > 15)
                {
                    OnFileUploadFinished(this, _uploadPath, false);												 
                    reconDueFwUpdate = false;
                }
                throw exc;
            }
            catch (Exception ex)
            {
                // Any other error, including the unknown-manufacturer case, is counted the same
                // way and rethrown as CamConnectException. An empty string replaces a null ip.
                this.status = ConStatus.errConecting;
                errReconnects++;
                if (reconDueFwUpdate && errReconnects > 15)
                {
                    OnFileUploadFinished(this, _uploadPath, false);
                    reconDueFwUpdate = false;
                }
                throw new CamConnectException(
                    (this.conString.ip != null ? this.conString.ip : "")
                    , ex);
            }
            finally
            {
                // Only connections that end Connected are counted. That includes the early return
                // for a camera already connected.
                if (this.status == ConStatus.Connected)
                {
                    connectionUsingCounter++;
                }
                connectEvent.Set();
                // awaitReconnectEvent is released after every attempt, successful or not.
                awaitReconnectEvent.Set();
            }
        }

        /// <summary>
        /// Reconnects with the stored connection string. Without one there is nothing to log on
        /// with, so it returns HHERR_CLOSECONNECT.
        /// </summary>
        public override HHERR_CODE Connect()
        {
            if (this.conString == null) return HHERR_CODE.HHERR_CLOSECONNECT;
            return Connect(this.conString);
        }

        /// <summary>
        /// Closes the open video channel but keeps the logon. Errors are published through
        /// ExceptionManager rather than thrown to the caller.
        /// </summary>
        public override void CloseVideoStream()
        {
            try
            {
                base.CloseVideoStream();
                HHERR_CODE errcode = HHERR_CODE.HHERR_NOERROR;
                if (this._hOpenChannel != IntPtr.Zero)
                {
                    // The field is cleared before the SDK call, so other code sees no channel
                    // while the close is in progress.
                    IntPtr tmpHOpenChannel = this._hOpenChannel;
                    this._hOpenChannel = IntPtr.Zero;
                    // The SDK close is called only while Connected. Otherwise the handle is just
                    // dropped and the stream state is left unchanged.
                    if (this.status == ConStatus.Connected)
                    {
                        errcode = ExecNetClient.HHNET_CloseChannel(tmpHOpenChannel);
                        this.VideoStreamState = StreamState.stop;
						videoStreamStateBeforeReboot = StreamState.stop;
                        // The callback handle is freed only after the channel is closed, so the
                        // delegate stays reachable for as long as the channel can call it.
                        GCchStreamCallBackFree();
                    }
                    if (errcode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_CloseChannel", this.conString.ip, errcode.ToString());
                    }
                    // An empty resolution makes the next stream read its size from its first
                    // frame.
                    camResolution = new VideoResolution(0, 0);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CloseChannelException(this.conString, ex));
            }
        }

        /// <summary>
        /// Releases one use of the connection. While the counter is above 1 it only decrements, so
        /// a counter of 2 becomes 1 and the session stays up. Otherwise the camera is unregistered,
        /// InternalDisconnectMethod runs on its own thread with a 2000 ms limit, and the stream
        /// state and callback handle are cleared. Status becomes paused unless a reconnect is in
        /// progress. Any exception returns HHERR_CLOSECONNECT.
        /// </summary>
        public override HHERR_CODE Disconnect()
        {
            try
            {
                connectEvent.WaitOne();
                if (connectionUsingCounter > 1)
                {
                    connectionUsingCounter--;
                    return HHERR_CODE.HHERR_NOERROR;
                }
                NetClientStartup.instance.UnRegCam(this);

                if (disconnectThread == null)
                {
                    disconnectThread = new Thread(new ThreadStart(InternalDisconnectMethod));
                }
                disconnectThread.Name = "Disconnect thread " + _conString.ip;
                disconnectThread.Start();
                // Read before the teardown so that only a disconnect outside a reconnect sets
                // status to paused.
                bool reconnStatus = _reconnectStatus;
                try
                {
                    // The join is bounded so that a blocking SDK call cannot hold connectEvent.
                    // After 2000 ms the thread is aborted.
                    if (!disconnectThread.Join(2000))
                    {
                        disconnectThread.Abort();
                    }
                    // A started Thread cannot be started again, so the next Disconnect creates a
                    // new one.
                    disconnectThread = null;
                }
                catch (ThreadAbortException) { }
                this.VideoStreamState = StreamState.stop;
						videoStreamStateBeforeReboot = StreamState.stop;
                GCchStreamCallBackFree();							
                if (!reconnStatus)
                {
                    this.status = ConStatus.paused;
                }
                // The security level read at logon is cleared together with the session.
                securityLevel = 0;
                return HHERR_CODE.HHERR_NOERROR;
            }
            catch
            {
                return HHERR_CODE.HHERR_CLOSECONNECT;
            }
            finally
            {
                connectEvent.Set();
            }
        }

        /// <summary>
        /// Releases what this instance holds: its registration, stream statistics, the timer
        /// subscription, event delegates, the audio decoder, the reused frame, the callback handle
        /// and the unmanaged minVolumeFrame block. Each field is nulled or zeroed after release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            NetClientStartup.instance.UnRegCam(this);
            if (streamInfo != null)
            {
                streamInfo.Dispose();
            }
            if (_reconnectTimer != null)
            {
                _reconnectTimer.Stop();
                // Delegate equality compares target and method, so a new handler built from the
                // same method removes the subscription added in Connect.
                _reconnectTimer.Elapsed -= new ElapsedEventHandler(_reconnectTimer_Tick);
            }
            //удаляем регистрацию обработчиков событий
            _CamStatusChanged = null;
            _FrameRecived = null;
            _CamAlarmOn = null;
            _CamAlarmOff = null;

            // Errors from the decoder's Dispose are ignored. The field is still nulled so that a
            // second Dispose skips it.
            if (audioDecoder != null)
            {
                try
                {
                    audioDecoder.Dispose();
                }
                catch { }
                finally
                {
                    audioDecoder = null;
                }
            }
            GCchStreamCallBackFree();
            if (chStreamCallbackFrame != null)
            {
                try
                {
                    chStreamCallbackFrame.Dispose();
                }
                catch { }
                finally
                {
                    chStreamCallbackFrame = null;
                }
            }
            // The block is released with FreeHGlobal, so it has to come from AllocHGlobal. Pointer
            // and length are reset together.
            if (minVolumeFrame != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeHGlobal(minVolumeFrame);
                }
                finally
                {
                    minVolumeFrame = IntPtr.Zero;
                    minVolumeFrameLength = 0;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Drops the GCHandle that keeps the stream callback delegate alive, and removes the first
        /// matching delegate from StorPtr. After Free, IsAllocated is false, so repeated calls do
        /// nothing. GetVideoStream calls it before taking a new handle.
        /// </summary>
        private void GCchStreamCallBackFree()
        {
            if (GCchStreamCallBack.IsAllocated)
            {
                for (int i = 0; i < StorPtr.Count; i++)
                {
                    // The == operator on delegates compares target and method. The loop stops
                    // after the first match because only one entry was added per handle.
                    if (StorPtr[i] is ChannelStreamCallback && (ChannelStreamCallback)StorPtr[i] == (ChannelStreamCallback)(GCchStreamCallBack.Target))
                    {
                        StorPtr.Remove(StorPtr[i]);
                        break;
                    }
                }
                GCchStreamCallBack.Free();
            }
        }

        /// <summary>
        /// Body of the disconnect thread. It decrements the counter and returns while users remain.
        /// A counter of 0 goes to -1 and is clamped back to 0. A paused camera stops here, because
        /// Disconnect sets paused only after a completed teardown. Otherwise it stops the timer,
        /// closes the channel and logs off, ignoring every error.
        /// </summary>
        private void InternalDisconnectMethod()
        {
            connectionUsingCounter--;
            if (connectionUsingCounter > 0)
            {
                return;
            }
            connectionUsingCounter = 0;
            if (_status == ConStatus.paused) return;
            try
            {
                // Errors from the base teardown are ignored so that the SDK handles are still
                // released below.
                base.Disconnect();
            }
            catch { }
            string ip = this.conString.ip;

            try
            {
                _motionAlarm = _sensorAlarm = false;
                _disconnectCounter++;
                // Stopping the timer keeps a pending reconnect from logging on again right after
                // the logoff.
                if (_reconnectTimer.Enabled)
                {
                    _reconnectTimer.Stop();
                }

                IntPtr hOpenChannel;
                IntPtr _phLogon;
                // The channel is closed before the logon it belongs to. Each handle is copied and
                // zeroed before its SDK call, and the finally block zeroes both again even if a
                // call throws.
                if (this._hOpenChannel != IntPtr.Zero)
                {
                    hOpenChannel = this._hOpenChannel;
                    this._hOpenChannel = IntPtr.Zero;

                    ExecNetClient.HHNET_CloseChannel(hOpenChannel);
                    camResolution = new VideoResolution(0, 0);
                }

                if (this._hLogon != IntPtr.Zero)
                {
                    _phLogon = this._hLogon;
                    this._hLogon = IntPtr.Zero;

                    ExecNetClient.HHNET_LogoffServer(_phLogon);

                }
            }
            catch { }
            finally
            {
                this._hOpenChannel = IntPtr.Zero;
                this._hLogon = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Opens the video channel on an existing logon and attaches ChStreamCallback. With status
        /// invalodConStr it only sets _needGetVideoStreamFl and returns HHERR_NOERROR. An open
        /// channel is reused. Without a logon, CameraStreamReceivingException is thrown. On success
        /// status is Connected, the stream state is start, and _reconnectStatus is cleared. Every
        /// failure leaves status errVidLoad.
        /// </summary>
        public override HHERR_CODE GetVideoStream()
        {
            try
            {
                if (this.status == ConStatus.invalodConStr)
                {
                    _needGetVideoStreamFl = true;
                    return HHERR_CODE.HHERR_NOERROR;
                }
                getVideoStreamEvent.WaitOne();
                if (this._hOpenChannel != IntPtr.Zero)
                {
                    return 0;
                }

                if (this.hLogon == IntPtr.Zero)
                {
                    throw new CameraStreamReceivingException(this.conString);
                }

                HHOPEN_CHANNEL_INFO openChInfo = new HHOPEN_CHANNEL_INFO();
                openChInfo.protocolType = this.Protocol;

                //Выставим каллбэк прихода видеопотоков
                openChInfo.funcStreamCallback = new ChannelStreamCallback(this.ChStreamCallback);
                openChInfo.pCallbackContext = IntPtr.Zero;
                openChInfo.dwClientID = (int)openChannelId;

                GCchStreamCallBackFree();
                // The native side keeps only a function pointer. The GCHandle and the StorPtr
                // entry keep the delegate reachable so the garbage collector does not reclaim it
                // while the channel can still call it.
                GCchStreamCallBack = GCHandle.Alloc(openChInfo.funcStreamCallback);
                StorPtr.Add(openChInfo.funcStreamCallback);

                if (this.conString == null)
                {
                    throw new CameraStreamReceivingException(this.conString);
                }
                
                // nOpenChannel carries the stream in the bits from 8 upward (0 for main, 1 for
                // sub) and the channel number in the low byte. The sub stream on channel 2 gives
                // 1<<8 + 2 = 258, and the main stream on channel 2 gives 2. The channel must stay
                // below 256 to keep the two fields apart.
                openChInfo.nOpenChannel = (uint)(IsMainVideoStreamUsed ? 0 : 1);
                openChInfo.nOpenChannel = openChInfo.nOpenChannel << 8;
                openChInfo.nOpenChannel = openChInfo.nOpenChannel + this.conString.channel;


                IntPtr hOpenChannel = IntPtr.Zero;
                

                HHERR_CODE errcode = ExecNetClient.HHNET_OpenChannel(
                    this.conString.ip
                    , this.conString.port
                    , DeviceName
                    , this.conString.login
                    , this.conString.password
                    , openChInfo
                    , out hOpenChannel
                    , IntPtr.Zero);

                // The SDK code goes into the exception text. The catch below rethrows
                // CameraStreamReceivingException unchanged and wraps any other exception in it.
                if (errcode != HHERR_CODE.HHERR_NOERROR)
                {
                    this.status = ConStatus.errVidLoad;
                    throw new CameraStreamReceivingException(this.conString, "code: " + errcode.ToString());
                }

                // A stream that opens also confirms the session, so the status is brought to
                // Connected.
                if (this.status != ConStatus.Connected)
                {
                    // An opened stream also confirms the session, so status is brought to
                    // Connected.
                    this.status = ConStatus.Connected;
                }
                this.VideoStreamState = StreamState.start;
						videoStreamStateBeforeReboot = StreamState.start;
                this._hOpenChannel = hOpenChannel;//точно здесь выставляем значение переменной, потом возможно придется отстреливать открывшийся видеопоток
                _reconnectStatus = false;
                // The statistics are set up once the channel is stored. ChStreamCallback then adds
                // to VideoFrameCount and ByteCount for every video frame.
                streamInfo.InitTimer();
                streamInfo.InitCounts();
                return errcode;
            }
            catch (ThreadAbortException) 
            {
                return HHERR_CODE.HHERR_NOERROR;
            }
            catch (Exception exc)
            {
                this.status = ConStatus.errVidLoad;
                if (exc is CameraStreamReceivingException)
                {
                    throw exc;
                }
                else
                {
                    throw new CameraStreamReceivingException(this.conString, exc);
                }
            }
            finally
            {
                getVideoStreamEvent.Set();
            }
        }

        /// <summary>
        /// метод обработки приходящих видеопотоков камер 900 серии
        /// </summary>
        /// <param name="hOpenChannel"></param>
        /// <param name="pStreamData"></param>
        /// <param name="dwClientID"></param>
        /// <param name="pContext"></param>
        /// <param name="encodeVideoType"></param>
        /// <param name="pAVInfo"></param>
        /// <returns></returns>
        public int ChStreamCallback(IntPtr hOpenChannel, IntPtr pStreamData, int dwClientID, IntPtr pContext, ENCODE_VIDEO_TYPE encodeVideoType, IntPtr pAVInfo)
        {
            try
            {
                // pStreamData starts with an HV_FRAME_HEAD followed by nByteNum payload bytes.
                // When the extended flag is set, an extended video header follows the frame head.
                HV_FRAME_HEAD frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(pStreamData, typeof(HV_FRAME_HEAD));

                //заполняем информацию о камере а том числе разрешении видеопотока
                if (camResolution.IsEmpty)
                {
                    // Runs only while the resolution is unknown. With the extended flag set, the
                    // size is taken only if width or height is above 100: 1920x1080 is accepted,
                    // while 0x0 leaves it empty and this block runs again on the next frame. The
                    // format is H264 when the encode type says so, and MPEG4 otherwise. Without
                    // the flag, the size comes from HHAV_INFO.
                    _EXT_FRAME_VIDEO_HEAD headerExt = (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(pStreamData + Marshal.SizeOf(typeof(HV_FRAME_HEAD)), typeof(_EXT_FRAME_VIDEO_HEAD));

                    if (headerExt.CheckExtFlag())
                    {
                        if (headerExt.szFrameInfo.nVideoWidth > 100 || headerExt.szFrameInfo.nVideoHeight > 100)
                            camResolution = new VideoResolution(headerExt.szFrameInfo.nVideoWidth, headerExt.szFrameInfo.nVideoHeight);
                        streamInfo.VideoFormat = headerExt.szFrameInfo.nVideoEncodeType == (int)VideoSource.VideoFormat.H264 ? VideoSource.StreamFormat.H264 : VideoSource.StreamFormat.MPEG4;
                    }
                    else
                    {
                        HHAV_INFO hhavInfo = (HHAV_INFO)Marshal.PtrToStructure(pAVInfo, typeof(HHAV_INFO));
                        camResolution = new VideoResolution((int)hhavInfo.nVideoWidth, (int)hhavInfo.nVideoHeight);
                    }

                    // Listeners get the resolution every time this block runs. Frame rate and
                    // encode type are included only when the extended header is present.
                    IAMVideoOptions camVidOpt = new VideoOptions();
                    ((VideoOptions)camVidOpt).ResolutionRepresentation = camResolution.Representation;
                    if (headerExt.CheckExtFlag())
                    {
                        ((VideoOptions)camVidOpt).FrameRate = headerExt.szFrameInfo.nFrameRate;
                        ((VideoOptions)camVidOpt).EncType = (VideoSource.VideoFormat)(int)headerExt.szFrameInfo.nVideoEncodeType;
                    }
                    SendCameraSettingsChanged(camVidOpt);
                }

                // The head and the payload are copied together. A 5000-byte payload gives
                // SizeOf(head) + 5000.
                int contentLength = Marshal.SizeOf(frameHead) + (int)frameHead.nByteNum;

                // Only I-frames, P-frames and G711U audio are stored. Any other stream type
                // returns 0 without touching the buffer.
                if (frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_I
                    || frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_P
                    || frameHead.streamFlag == (int)STREAM_TYPE.HZ_AUDIO_FRAME_G711U
                    )
                {
                    if (chStreamCallbackFrame == null)
                    {
                        chStreamCallbackFrame = new b900Frame();
                    }
                    // chStreamCallbackFrameContentLength is the capacity of the unmanaged block,
                    // and it only grows. With a capacity of 10000, a 12000-byte frame frees the
                    // block so it is reallocated at 12000. A later 8000-byte frame reuses that
                    // block with Length set to 8000.
                    if (chStreamCallbackFrameContentLength < contentLength)
                    {
                        //If memory has not been allocated earlier or additionally need
                        if (chStreamCallbackFrame.ContentPtr != IntPtr.Zero)
                        {
                            try
                            {
                                Marshal.FreeHGlobal(chStreamCallbackFrame.ContentPtr);
                            }
                            catch { }
                            finally
                            {
                                chStreamCallbackFrame.ContentPtr = IntPtr.Zero;
                            }
                        }
                        chStreamCallbackFrameContentLength = contentLength;
                    }

                    //Store frame body header
                    chStreamCallbackFrame.Length = contentLength;

                    //If necessary allocate memory (this situation occurs at the first invocation of self)
                    if (chStreamCallbackFrame.ContentPtr == IntPtr.Zero)
                    {
                        // The pointer is zero only on first use or after a free above, and in both
                        // cases contentLength is the capacity just recorded.
                        chStreamCallbackFrame.ContentPtr = Marshal.AllocHGlobal(contentLength);
                    }

                    #region memcpy

                    try
                    {
                        // Because the head is copied too, consumers of the frame find
                        // HV_FRAME_HEAD at the start of ContentPtr.
                        ToolsClass.memcpy(chStreamCallbackFrame.ContentPtr, pStreamData, contentLength);
                    }
                    catch (Exception e)
                    {
                        throw new FrameMemCpyException(_conString, contentLength, e);
                    }

                    #endregion

                    #region Store frame body

                    // FrameTime is the local time of arrival, not a time sent by the camera.
                    chStreamCallbackFrame.FrameTime = System.DateTime.Now;

                    //Store type of codec
                    chStreamCallbackFrame.videoType = encodeVideoType;

                    //Store type of frame
                    chStreamCallbackFrame.streamFlag = frameHead.streamFlag;

                    //Store structure HHVAV_INFO
                    int hhavInfoLength = Marshal.SizeOf(typeof(HHAV_INFO));
                    // The HHAV_INFO block is allocated once and overwritten with each frame.
                    if (chStreamCallbackFrame.pHHAV_INFO == IntPtr.Zero)
                    {
                        chStreamCallbackFrame.pHHAV_INFO = Marshal.AllocHGlobal(hhavInfoLength);
                    }
                    ToolsClass.memcpy(chStreamCallbackFrame.pHHAV_INFO, pAVInfo, hhavInfoLength);

                    #endregion

                    _connectedStatus = true;
                    // Only video frames are counted. ByteCount includes the frame head, because
                    // Length covers head and payload.
                    if (frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_I || frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_P)
                    {
                        streamInfo.VideoFrameCount++;
                        streamInfo.ByteCount += chStreamCallbackFrame.Length;
                    }
                    // Audio is passed on only when isAudioEnabled is set. The same
                    // chStreamCallbackFrame object and memory are handed over for every frame and
                    // overwritten on the next call, so a handler that needs the data later must
                    // copy it.
                    if (frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_I 
                        || frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_P
                        || (frameHead.streamFlag == (int)STREAM_TYPE.HZ_AUDIO_FRAME_G711U && isAudioEnabled)
                        )
                    {
                        OnFrameRecived(this, chStreamCallbackFrame);
                    }
                    // An I-frame clears the list before it is added, so pictureBuffer holds the
                    // latest I-frame followed by the P-frames after it. Only payloads are stored,
                    // without the head.
                    if (isPictureCapturingOn)
                    {
                        if (frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_I || frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_P)
                        {
                            // The list reference is read once, so Monitor.Exit releases the same
                            // object that Monitor.Enter locked.
                            List<byte[]> tmpBuffer = pictureBuffer;
                            bool gotLock = false;
                            try
                            {
                                
                                Monitor.Enter(tmpBuffer, ref gotLock);
                                if (frameHead.streamFlag == (int)STREAM_TYPE.HZ_VIDEO_FRAME_I)
                                {
                                    if (pictureBuffer.Count > 0)
                                        pictureBuffer.Clear();
                                }
                                byte[] curContent = new byte[frameHead.nByteNum];
                                Marshal.Copy(pStreamData + Marshal.SizeOf(frameHead), curContent, 0, (int)frameHead.nByteNum);
                                pictureBuffer.Add(curContent);
                            }
                            finally
                            {
                                if (gotLock) Monitor.Exit(tmpBuffer);
                            }
                        }
                    }
                }
                return 0;
            }
            catch (ThreadAbortException) { return -1; }
            catch (Exception exc)
            {
                // Every error is wrapped with the connection string, so the caller can tell which
                // camera it came from.
                throw new FrameReceivingCallbackException(_conString, exc);
            }
        }

        /// <summary>
        /// Count frame that store at buffer 
        /// </summary>
        /// <returns></returns>
        protected override int DetermineDropFrameCount()
        {
            // Returns the number of entries waiting in frameBuffer, read under its lock. The local
            // copy makes Monitor.Exit apply to the object that was locked.
            Queue<object> tmpBuffer = frameBuffer;
            bool gotLock = false;
            int buffCount = 0;
            try
            {
                Monitor.Enter(tmpBuffer, ref gotLock);
                buffCount = tmpBuffer.Count;
            }
            finally
            {
                if (gotLock) Monitor.Exit(tmpBuffer);
            }
            return buffCount;
        }

        #endregion

        /// <summary>
        /// Sets the output contact of this channel. Status is 1 when close is true and 0 otherwise.
        /// Without a logon it connects for this call only and disconnects in the finally block,
        /// which balances the counter that Connect raised. Exceptions and SDK failures both become
        /// CameraParamsSetException.
        /// </summary>
        public override HHERR_CODE SetOutputPinState(bool close, int numberContact = 0)
        {
            bool disconnectFl = false;
            HHERR_CODE errCode = HHERR_CODE.HHERR_CLOSECONNECT;
            try
            {
                if (this._hLogon == IntPtr.Zero)
                {
                    if (this.Connect() != HHERR_CODE.HHERR_NOERROR)
                    {
                        return HHERR_CODE.HHERR_CLOSECONNECT;
                    }
                    disconnectFl = true;
                }
                Peldatro.BSeries.CamSettings.OUTPUT_CTRL outputCtrl = new Peldatro.BSeries.CamSettings.OUTPUT_CTRL();
                outputCtrl.ChannelNo = (byte)this.conString.channel;
                outputCtrl.Status = Convert.ToByte(close);
                errCode = ExecNetClient.HHNET_SetServerConfig(this.hLogon
                    , Peldatro.BSeries.CamSettings.HHCMD_NET.HHNET_IOCTRL_CMD_SET_OUTPUT_CTRL
                    , outputCtrl
                    , (int)this.channelNum);
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(this.conString, "OutputPinsConfig", ex);
            }
            finally
            {
                if (disconnectFl)
                {
                    Disconnect();
                }
            }
            if (errCode != HHERR_CODE.HHERR_NOERROR)
            {
                throw new CameraParamsSetException(this.conString, "OutputPinsConfig");
            }
            return errCode;
        }

        /// <summary>
        /// Fills the camera identity from the system configuration. DeviceName keeps the text
        /// before the first NUL, so "Cam1\0\0" gives "Cam1", while CameraName keeps the whole
        /// string. A SysInputNum outside the ushort range makes Convert throw, and the error is
        /// wrapped. Without SysOptions it returns HHERR_NOERROR and changes nothing.
        /// </summary>
        public override HHERR_CODE FillCamInfo()
        {
            try
            {
                IAMSysOptions camSysOption = this.GetSysConfig();
                if (camSysOption != null && camSysOption is SysOptions)
                {
                    SysOptions sysOpt = camSysOption as SysOptions;
                    this._CamID = sysOpt.SysID;
                    this.channelNum = Convert.ToUInt16(sysOpt.SysInputNum);
                    string[] strArr = sysOpt.SysName.Split(new char[] { '\0' });
                    this.DeviceName = strArr[0];
                    this.NetworkSettings.MACAddress = MacAddress;
                    this.NetworkSettings.CameraName = sysOpt.SysName;
                    NetworkSettings.infoFilled = true;
                }
                return HHERR_CODE.HHERR_NOERROR;
            }
            catch (ThreadAbortException exc)
            {
                throw exc;
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(this.conString, "Camera Info", exc, "");
            }
        }

        protected void OnCamAlarmOn(object sender, AlarmStatusChangedArgs arg)
        {
            try
            {
                // Every source other than MotionDetector goes to the base input handler. The time
                // and flag are recorded before the subscribers of _CamAlarmOn are called.
                if (arg.AlarmSource == Peldatro.Camera.AlarmType.MotionDetector) base.OnMotionDetectorAlarm(sender, arg); else base.OnInputAlarm(sender, arg);
                PTZAlarmEvent((arg.AlarmSource == Peldatro.Camera.AlarmType.MotionDetector), (arg.AlarmSource == Peldatro.Camera.AlarmType.InputDetector));
                if ((arg.AlarmSource == Peldatro.Camera.AlarmType.InputDetector))
                {
                    lastInputDetectionAlarmTime = DateTime.Now;
                    _sensorAlarm = true;
                }
                if ((arg.AlarmSource == Peldatro.Camera.AlarmType.MotionDetector))
                {
                    lastMotionDetectionAlarmTime = DateTime.Now;
                    _motionAlarm = true;
                }

                if (_CamAlarmOn != null)
                {
                    _CamAlarmOn(sender, arg);
                }
            }
            catch (Exception exc)
            {
                throw new OnAlarmProcessingException(_conString, exc);
            }
        }

        protected void OnCamAlarmOff(object sender, AlarmStatusChangedArgs arg)
        {
            // Off events reach the same base handlers as on events. Only exceptions from the
            // CamAlarmOff subscribers are wrapped.
            if (arg.AlarmSource == Peldatro.Camera.AlarmType.MotionDetector) base.OnMotionDetectorAlarm(sender, arg); else base.OnInputAlarm(sender, arg);
            // cleared as OnCamAlarmOn sets them, whether or not CamAlarmOff has a handler
            if ((arg.AlarmSource == Peldatro.Camera.AlarmType.MotionDetector))
            {
                _motionAlarm = false;
            }
            if ((arg.AlarmSource == Peldatro.Camera.AlarmType.InputDetector))
            {
                _sensorAlarm = false;
            }
            if (_CamAlarmOff != null)
            {
                try
                { 
                    _CamAlarmOff(sender, arg);
                }
                catch (Exception exc)
                {
                    throw new OffAlarmProcessingException(_conString, exc);
                }
            }
        }       

        /// <summary>
        /// Parses the alarm page text for one alarm type. Each regex match has a channel number in
        /// group 1. For motion on an IsB1018 camera, a match is kept only when a detection-area
        /// match has the same group 1 and "1" in group 3. Without area matches, every match is
        /// kept.
        /// </summary>
        private AlarmString ParseAlarmState(string str, AlarmType alarmType, Regex regex)
        {
            List<AlarmString> alarmStringList = new List<AlarmString>();
            AlarmString alarmStrFl;
            if (str.Contains("No Alarm"))
            {
                alarmStrFl = new AlarmString((int)this.conString.channel, alarmType, AlarmState.Disable);
            }
            else
            {
                MatchCollection mc = regex.Matches(str);

                MatchCollection detectMotion = null;
                if (alarmType == AlarmType.MotionDetection && IsB1018)
                {
                    detectMotion = motionDetectAreaRegex.Matches(str);
                }

                foreach (Match curMatch in mc)
                {
                    if (curMatch.Length > 0 && curMatch.Groups[1].Length > 0)
                    {
                        bool needToIgnore = false;
                        if (detectMotion != null && detectMotion.Count > 0)
                        {
                            foreach (Match curMotionMatch in detectMotion)
                            {
                                if (curMotionMatch.Groups[1].Value == curMatch.Groups[1].Value && curMotionMatch.Groups[3].Value == "1")
                                {
                                    needToIgnore = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            needToIgnore = true;
                        }

                        if (needToIgnore)
                        {
                            int chNum = Convert.ToInt32(curMatch.Groups[1].Value);
                            AlarmString aStr = new AlarmString(chNum, alarmType, AlarmState.Active);
                            alarmStringList.Add(aStr);
                        }
                    }
                }

                // Only this camera's channel counts. If matches exist for channels 0 and 2 and
                // conString.channel is 2, the entry for 2 remains.
                alarmStringList = alarmStringList.Where(d => d.Channel == this.conString.channel).ToList();
            }
            // The result is Active when an entry remained and Inactive otherwise.
            if (alarmStringList.Count == 0)
            {
                alarmStrFl = new AlarmString((int)this.conString.channel, alarmType, AlarmState.Inactive);
            }
            else
            {
                alarmStrFl = alarmStringList.First();
            }
            return alarmStrFl;
        }

        /// <summary>
        /// Reads the alarm state over HTTP. If the TCP port does not answer within 3000 ms, a
        /// default structure is returned. Credentials are sent in the query string. Any error
        /// aborts the request and returns the structure as filled so far.
        /// </summary>
        private ALARM_STATUS_OUTPUT getAlarmstateByAPI()
        {
            ALARM_STATUS_OUTPUT alarm_State_Output = new ALARM_STATUS_OUTPUT();
            if (!_conString.IsIpAndPortAccessible(3000, AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                return alarm_State_Output;
            }

            WebRequest webRequest = null;
            try
            {

                string URI = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}"
                    , conString.HttpHost, "alarmstate_cgi"
                    , "get", conString.login, conString.password);

                webRequest = WebRequest.Create(URI);
                WebResponse webResponse = webRequest.GetResponse();
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string respString = streamReader.ReadToEnd();

                    AlarmString motionAlarmState = ParseAlarmState(respString, AlarmType.MotionDetection, motionAlarmRegex);
                    AlarmString sensorAlarmState = ParseAlarmState(respString, AlarmType.SensorAlarm, sensorAlarmRegex);
                    DateTime dtNow = DateTime.Now;
                    // Only the low four bits of the year are stored. The week field is DayOfWeek
                    // minus one, so Monday becomes 0.
                    alarm_State_Output.year = (Byte)(dtNow.Year & 0x0f);
                    alarm_State_Output.month = (Byte)dtNow.Month;
                    alarm_State_Output.week = (Byte)(dtNow.DayOfWeek - 1);
                    alarm_State_Output.day = (Byte)dtNow.Day;
                    alarm_State_Output.hour = (Byte)dtNow.Hour;
                    alarm_State_Output.minute = (Byte)dtNow.Minute;
                    alarm_State_Output.second = (Byte)dtNow.Second;
                    // The status bytes are 1 for Active and 0 otherwise.
                    if (motionAlarmState.Type == AlarmType.MotionDetection)
                    {
                        if (motionAlarmState.State == AlarmState.Active)
                        {
                            alarm_State_Output.statusMotionAlarm = 1;
                        }
                        else
                        {
                            alarm_State_Output.statusMotionAlarm = 0;
                        }
                    }

                    if (sensorAlarmState.Type == AlarmType.SensorAlarm)
                    {
                        if (sensorAlarmState.State == AlarmState.Active)
                        {
                            alarm_State_Output.statusSensorAlarm = 1;
                        }
                        else
                        {
                            alarm_State_Output.statusSensorAlarm = 0;
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                if (webRequest != null) webRequest.Abort();
            }
            return alarm_State_Output;
        }
    }
}
