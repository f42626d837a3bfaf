/*
 * Manages a networked camera's audio through two native SDK wrappers: ExecNetClient for device
 * configuration and talk sessions, and wrapperPlayer for local playback and the talk player.
 * StartAudio and StopAudio toggle audio on the player bound to this camera. Before audio starts,
 * CameraAudiosettingsCheck makes sure bit 0 of the channel's OpenMicOrLineResver byte is set on
 * the device. StartOutAudio first calls StopOutAudio to clear any earlier session, then opens the
 * talk session and talk player, reads talkInfo, and may start two HTTP worker threads (VolMicOn,
 * VolMicOff) driven by wait handles under a lock on VMeter. It then registers the capture callback
 * and calls TK_Start with arguments chosen from the machine type. Device talk data reaches the
 * talk player through TalkStreamCallbackFunc, and StopOutAudio releases everything in reverse
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using b900Decoder;
using Peldatro.AudioFilter;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.RecordFileStream;
using Peldatro.WaveWrapper;
using VideoSource;
using Peldatro.ApplicationEnviroment;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.BSeries.PlayerSDK;
using Microsoft.ApplicationBlocks.ExceptionManagement;

/// <summary>
/// Summary description for B900Cam.
/// </summary>
/// <!--___________________________________________________________________________________________________________________-->
namespace b900Cam
{
    #region BSeries.SDK.B900Cam
    [Serializable()]
    public partial class B900Cam : BSeriesBaseCamera
    {
        /// <summary>
        /// A pattern in regular-expression syntax: a literal 2, three single digits, a group of one
        /// or two digits, and a last group of 21, all joined by dots. For example, "2.1.0.3.12.21"
        /// matches but "2.1.0.3.12.17" does not. The other firmware patterns below differ only in
        /// that last group.
        /// </summary>
        private const string B1018FirmwareVersion = @"2\.\d\.\d\.\d\.\d{1,2}\.21";
        public const string B9xx = "B-9xx";

        // PELDATRO BSCAMERA FIRMWARE

        /// <summary>
        /// Device with image rotations option (ASMP PELDATRO BSCAMERA with mechanical switch of rotating IRCUT)
        /// </summary>
        public const string B501C = "B-501C";
        /// <summary>
        /// Device without image rotations option (ASMP PELDATRO BSCAMERA with mechanical switch of rotating IRCUT)
        /// </summary>
        public const string B502H = "B-502H";
        /// <summary>
        /// Device with rotating objective option (ASMP PELDATRO BSCAMERA with DIGITAL switch of rotating IRCUT)
        /// </summary>
        public const string B504C = "B-504C";

        /// <summary>
        /// Model names are not uniform: some have a hyphen (B-1011), some have none (B1720), and
        /// some have dots (B2.920). Each has to be written exactly as it is here.
        /// </summary>
        public const string B1011 = "B-1011";
        public const string B1012 = "B-1012";
        public const string B1014 = "B-1014";
        public const string B1018 = "B-1018";

        public const string B1720 = "B1720";
        public const string B2_920 = "B2.920";
        public const string B2_970F = "B2.970F";
        public const string B2_970 = "B2.970";
        public const string B2_980F = "B2.980F";
        public const string B107X = "B107X";
        public const string B10xx = "B-10xx";
        public const string B1710 = "B1710";

        // IP OLDBOX

        public const string B1710DR = "B1710DR";
        /// <summary>
        /// B1710DM - device with image rotations option (IP OLDBOX with MECHANICAL switch of rotating IRCUT)
        /// B1710DR - device without image rotations option (IP OLDBOX with MECHANICAL switch of rotating IRCUT)
        /// </summary>
        public const string B1710DM = "B1710DM";
        /// <summary>
        /// Remotely Controlled B series B1710 Box Camera (PIG)
        /// </summary>
        public const string B1710RV = "B1710RV";
        public const string B1710DV = "B1710DV";

        public const string B2710DR = "B2710DR";
        /// <summary>
        /// B2710DM - device with image rotations option (IP PELDATRO BSCAMERA with MECHANICAL switch of rotating IRCUT)
        /// B2710DR - device without image rotations option (IP PELDATRO BSCAMERA with MECHANICAL switch of rotating IRCUT
        /// </summary>
        public const string B2710DM = "B2710DM";
        /// <summary>
        /// Remotely Controlled B series B2710DR+RV/B2710DR+RVZ
        /// </summary>
        public const string B2710R = "B2710R";
        /// <summary>
        /// Remotely Controlled B series B2710
        /// </summary>
        public const string B2710 = "B2710";
        /// <summary>
        /// Same shape as the B1018 pattern, but the last dotted group must be 17.
        /// </summary>
        private const string B2710FirmwareVersion = @"2\.\d\.\d\.\d\.\d{1,2}\.17";
        /// <summary>
        /// Remotely Controlled B series B2720
        /// </summary>
        public const string B2720 = "B2720";
        /// <summary>
        /// Remotely Controlled B series B2720 with positioner
        /// </summary>
        public const string B2720RV = "B2720RV";
        /// <summary>
        /// Remotely Controlled B series B2720 with built-in positioner
        /// </summary>
        public const string B2720RVZ = "B2720RVZ";
        /// <summary>
        /// Remotely Controlled B series B2720 with modified lens
        /// </summary>
        public const string B2720DV = "B2720DV";
        /// <summary>
        /// Remotely Controlled B series B2720 with modified lens, built-in positioner
        /// </summary>
        public const string B2720DVZ = "B2720DVZ";

        /// <summary>
        /// Same shape as the B1018 pattern, but the last dotted group must be 16.
        /// </summary>
        private const string B2720FirmwareVersion = @"2\.\d\.\d\.\d\.\d{1,2}\.16";

        // NEW INTERCOM TABLET

        public const string Intercom = "Intercom";

        /// <summary>
        /// The parentheses are part of this plain string value and have no special meaning here.
        /// </summary>
        public const string DS03M = "DS03M(P)";

        public const string B130 = "B130";

        public const string B553 = "B55-3";
        /// <summary>
        /// Same shape as the B1018 pattern, but the last dotted group must be 15.
        /// </summary>
        private const string B553FirmwareVersion = @"2\.\d\.\d\.\d\.\d{1,2}\.15";

        public const string B1210R = "B1210R";
        public const string B1210DM = "B1210DM";

        /// <summary>
        /// Same shape as the B1018 pattern, but the last dotted group must be 19.
        /// </summary>
        private const string B2250FirmwareVersion = @"2\.\d\.\d\.\d\.\d{1,2}\.19";
        public const string B2250 = "B2250";
        public const string B8520 = "B85-20";

        #region fields

        #region connection
        /// <summary>
        /// The class is Serializable, so every field marked NonSerialized, including native
        /// handles, threads, lock objects and cached configs, comes back as its default value after
        /// deserialization. Fields without the mark are written out.
        /// </summary>
        [NonSerialized()]
        private bool isTalkInfoFilled;
        [NonSerialized()]
        private object talkLockObject;
        [NonSerialized()]
        private object talkPlayerLockObject;
        [NonSerialized()]
        private TalkStreamCallback talkStreamCallback;
        [NonSerialized()]
        private GCHandle gchTalkStreamCallbackFunc;
        [NonSerialized()]
        private _HHTalkCBDelegate _hHTalkCBDelegate = null;
        [NonSerialized()]
        private GCHandle gch_HHTalkCBDelegate;
        [NonSerialized()]
        private BSeriesAudioDecoder audioDecoder;
        [NonSerialized()]
        private bool audioDecoderCreationCrash;
        /// <summary>
        /// An unmanaged buffer from Marshal.AllocHGlobal, owned and grown only by
        /// AllocMinVolumeFrame. It is not zeroed on allocation.
        /// </summary>
        [NonSerialized()]
        private IntPtr minVolumeFrame;
        public bool is_AEC_On;
        /// <summary>
        /// Capacity of minVolumeFrame. It only grows, and it is not reset when the pointer is.
        /// </summary>
        private int minVolumeFrameLength; // bytes
        [NonSerialized()]
        private Thread turnOnMic_thr;
        [NonSerialized()]
        private Thread turnOffMic_thr;
        [NonSerialized()]
        private Thread recoverMic_thread;
        #endregion

        #region constants
        /// <summary>
        /// Static, so one timer is shared by every camera instance in the process.
        /// </summary>
        private static Timer SearchAllCam_timer;

        #endregion

        #region messaging
        [NonSerialized]
        private b900Frame chStreamCallbackFrame;
        private int chStreamCallbackFrameContentLength;
        private uint errReconnects;
        #endregion

        #region settings
        [NonSerialized()]
        private bool reconDueFwUpdate;
        [NonSerialized()]
        private ExtScheduleConfig extSchConf = null;
        [NonSerialized()]
        private bool invalidateLAN = false;
        [NonSerialized()]
        private bool invalidateWifi = false;
        [NonSerialized()]
        private IAMNetworkOptions cachedLAN = null;
        [NonSerialized()]
        private WifiConfig cachedWifi = null;
        [NonSerialized()]
        private bool updateInProgress = false;
        /// <summary>
        /// Логин объекта, который был использован для подключения к камере
        /// </summary>
        [NonSerialized()]
        private long logonId;
        /// <summary>
        /// Хэндл подключенного канала
        /// </summary>
        [NonSerialized()]
        private long openChannelId;
        [NonSerialized()]
        private bool _connectedForUpload;
        /// <summary>
        /// имя профайла для подключения
        /// </summary>
        private ProfileInfo currentProfile;
        [NonSerialized()]
        private System.Timers.Timer _reconnectTimer;
        private int _reconnectInterval;
        [NonSerialized()]
        private bool _reconnectStatus;
        [NonSerialized()]
        private long _disconnectCounter;
        [NonSerialized()]
        private VIDEO_SIGNAL_CONFIG _curImageOptions;
        [NonSerialized()]
        private VIDEO_SIGNAL_CONFIG curFlipOptions;
        [NonSerialized()]
        private VIDEO_SIGNAL_CONFIG _curLensOptions;
        [NonSerialized()]
        private VIDEO_CONFIG_NEW _curImageOptionsNew;
        [NonSerialized()]
        private VIDEO_IN_CFG_S _curVIDEO_IN_CFG_S;
        [NonSerialized()]
        private AUDIO_CONFIG _curAudioOptions;
        [NonSerialized()]
        private bool _curImageOptionsInit;
        [NonSerialized()]
        private NET_CONFIG _curNetworkOptions;
        [NonSerialized()]
        private VIDEO_CONFIG_NEW[] curNewVideoOptions;
        [NonSerialized()]
        private VIDEO_CONFIG_NEW curNewVideoConfig;
        [NonSerialized()]
        private IAMSysOptions _curSysOptions;
        [NonSerialized()]
        private HH_DOOM_CONFIG b130domConfig;

        [NonSerialized()]
        private List<IAMUserOptions> _curUserOptions;
        [NonSerialized()]
        private Thread disconnectThread;
        [NonSerialized()]
        private VideoOptions cameraTitleSettings;
        /// <summary>
        /// Счетчик подключений
        /// </summary>
        [NonSerialized()]
        private int connectionUsingCounter;
        [NonSerialized()]
        private bool isAudioEnabled;
        #endregion

        #region Firmware
        private int lastProgress;
        [NonSerialized]
        private System.Timers.Timer firmwareProgressTimer;
        #endregion

        #region Archive
        private int filesFoundNow;
        private int typedFilesFound;
        private DataTable tbl;
        private TimeSpan fileDuration;
        private int numberOfCallsRebootTimerMethod;
        private List<FrameStream> retStreams;
        #endregion
        #endregion

        #region audio
        [HandleProcessCorruptedStateExceptions]
        public override int StartAudio()
        {
            int ret = 0;
            try
            {
                // The flag is set before any check. It stays true even when the method returns -1
                // or throws, and StartOutAudio reads it.
                this.isAudioEnabled = true;
                // The device config is touched only on a live connection with an Administrator
                // login. Otherwise only the local player is switched.
                if ((this._status == ConStatus.CONNECTED) && (this.securityLevel == UserSecurityLevelType.Administrator))
                {
                    // Any failure here escapes as CameraParamsReceptionException or
                    // CameraParamsSetException, and the catch below wraps it in
                    // AudioInitException.
                    this.CameraAudiosettingsCheck();
                }
                // If the player SDK is not initialized, nothing is switched locally and the method
                // still returns 0.
                if (InitPlayerSDK.isSDKInit)
                {
                    int playerID = InitPlayerSDK.Instance.GetPlayerIDForCamera(this.cameraID);
                    // A player ID of -1 means no player is bound to this camera. The method then
                    // returns -1 without changing any playback.
                    if (playerID != -1)
                    {
                        wrapperPlayer.HH5PLAYER_SetAudio((ushort)playerID, true);
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch (System.AccessViolationException ex)
            {
                // The new exception is thrown from a catch clause, so the sibling catch below does
                // not wrap it again.
                SDKFunctionCallException pex = new SDKFunctionCallException("StartAudio", this.conString.ip, ex.Message);
                throw pex;
            }
            catch (System.Exception ex)
            {
                throw new AudioInitException(this.conString, ex);
            }

            return ret;
        }
        /// <summary>
        /// Stops camera audio translation
        /// </summary>
        /// 
        /// <returns>Status code
        /// 0 - audio translation is successfully stopped</returns>
        [HandleProcessCorruptedStateExceptions]
        public override int StopAudio()
        {
            try
            {
                int ret = 0;
                // Cleared first, so a later StartOutAudio will switch player audio back on.
                this.isAudioEnabled = false;
                if (InitPlayerSDK.isSDKInit)
                {
                    // Same lookup as StartAudio. Returns -1 when no player is bound and 0 when the
                    // SDK is not initialized.
                    int playerID = InitPlayerSDK.Instance.GetPlayerIDForCamera(this.cameraID);
                    if (playerID != -1)
                    {
                        wrapperPlayer.HH5PLAYER_SetAudio((ushort)playerID, false);
                    }
                    else
                    {
                        return -1;
                    }
                }
                return ret;
            }
            catch (System.AccessViolationException ex)
            {
                SDKFunctionCallException pex = new SDKFunctionCallException("StopAudio", this.conString.ip, ex.Message);
                throw pex;
            }
            catch (System.Exception ex)
            {
                throw new AudioStopException(this.conString, ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private void CameraAudiosettingsCheck()
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_SUCCESS;
            AUDIO_CONFIG[] currSysAudio = new AUDIO_CONFIG[1];
            try
            {
                #region get audio settings
                // At most three attempts. Only HHERR_DRV_CHECK_UUID00 and HHERR_CLI_VNAME00 cause
                // a retry. Success or any other code ends the loop, and ret keeps the last code.
                for (int i = 0; i < 3; i++)
                {
                    // The two model families use different commands and result types. Both return
                    // a sysAudio array indexed by channel.
                    if (this.IsNewModel)
                    {
                        DVS_Parameter_New config = new DVS_Parameter_New();
                        // This path reads with this._hLogon and no channel argument.
                        ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(this._hLogon, HHCMD_NET.HHCMD_SYS_AUDIO, out config);

                        if (ret == HHERR_CODE.HHERR_SUCCESS)
                        {
                            currSysAudio = config.sysAudio;
                        }
                    }
                    else
                    {
                        object tmp = null;
                        // This path passes the connection's channel and gets back an untyped
                        // object that is cast to DVS_Parameter.
                        ret = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.HHCMD_GET_DVS_PARAMETER, this.conString.channel, out tmp);

                        DVS_Parameter config = (DVS_Parameter)tmp;
                        if (ret == HHERR_CODE.HHERR_SUCCESS)
                        {
                            currSysAudio = config.sysAudio;
                        }
                    }



                    if (ret == HHERR_CODE.HHERR_SUCCESS)
                    {
                        break;
                    }
                    else if (ret == HHERR_CODE.HHERR_DRV_CHECK_UUID00)
                    {
                        continue;
                    }
                    else if (ret == HHERR_CODE.HHERR_CLI_VNAME00)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                #endregion
            }
            catch (ThreadAbortException)
            {
            }
            catch (System.AccessViolationException ex)
            {
                SDKFunctionCallException pex = new SDKFunctionCallException("CameraAudiosettingsCheck", this.conString.ip, ex.Message);
                throw pex;
            }
            catch (System.Exception ex)
            {
                throw new CameraParamsReceptionException(this.conString, "AudioConfig", ex, "");
            }

            // A read that failed after the retries becomes CameraParamsReceptionException, with
            // the SDK error code name as the inner message.
            if (ret != HHERR_CODE.HHERR_SUCCESS)
            {
                throw new CameraParamsReceptionException(this.conString, "AudioConfig", new SDKFunctionCallException("GetServerConfig", this.conString.ip, ret.ToString()), "");
            }

            // If the channel index is outside the returned array, the method returns without
            // writing anything and without an error.
            if (ret == HHERR_CODE.HHERR_SUCCESS && this.conString.channel < currSysAudio.Length)
            {
                // BitArray index 0 is the least significant bit of the byte. Example: 0x06 has bit
                // 0 clear, so the block runs and writes back 0x07.
                BitArray bitArray1 = new BitArray(new byte[] { currSysAudio[this.conString.channel].OpenMicOrLineResver });
                if (!bitArray1[0])
                {
                    System.Collections.Specialized.BitVector32 bv32 = new System.Collections.Specialized.BitVector32(currSysAudio[this.conString.channel].OpenMicOrLineResver);
                    // CreateMask with no argument gives the first mask, 1, so only bit 0 is set
                    // and the other bits are kept.
                    int bitMask = System.Collections.Specialized.BitVector32.CreateMask();
                    bv32[bitMask] = true;
                    // Data is an int, but since the value started as a byte and only bit 0 was
                    // added, it fits back into a byte.
                    currSysAudio[this.conString.channel].OpenMicOrLineResver = System.Convert.ToByte(bv32.Data);
                    try
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            // The write uses this.hLogon rather than this._hLogon and follows the
                            // same three-attempt retry rule as the read.
                            ret = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.HHCMD_SET_AUDIO_CONFIG, currSysAudio[this.conString.channel], (int)this.conString.channel);

                            if (ret == HHERR_CODE.HHERR_SUCCESS)
                            {
                                break;
                            }
                            else if (ret == HHERR_CODE.HHERR_DRV_CHECK_UUID00)
                            {
                                continue;
                            }
                            else if (ret == HHERR_CODE.HHERR_CLI_VNAME00)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (System.AccessViolationException ex)
                    {
                        SDKFunctionCallException pex = new SDKFunctionCallException("CameraAudiosettingsCheck", this.conString.ip, ex.Message);
                        throw pex;
                    }
                    catch (System.Exception ex)
                    {
                        throw new CameraParamsSetException(this.conString, "AudioConfig", ex);
                    }

                    if (ret != HHERR_CODE.HHERR_SUCCESS)
                    {
                        throw new CameraParamsSetException(this.conString, "AudioConfig");
                    }
                }
            }
        }

        #region output audio (TK)

        [HandleProcessCorruptedStateExceptions]
        public override int StartOutAudio()
        {
            // This runs before the permission and connection checks, so it applies even when the
            // method then returns -1.
            DirectSoundCapturer.ControlCaptureDevicesIsExist();
            // Non-administrators are refused only on BCAM and BCAM_AVZ device types. Other types
            // continue.
            if (this.securityLevel != UserSecurityLevelType.Administrator)
            {
                if ((this.DeviceType == B900DeviceType.BCAM) || (this.DeviceType == B900DeviceType.BCAM_AVZ))
                {
                    throw new PermissionRestrictionException(this._conString);
                }
            }

            byte res;
            int ret;
            if (this.status == ConStatus.CONNECTED)
            {
                // A talk already in progress is fully torn down first, so handles and the callback
                // handle are never overwritten while still live.
                if ((this.hTalk != IntPtr.Zero) || (this.hTalkPlayer != IntPtr.Zero))
                {
                    this.StopOutAudio();
                }

                try
                {
                    this.CameraAudiosettingsCheck();
                    #region connect to camera via TalkRequest and TKInit
                    // Opens the network talk session and passes talkStreamCallback as the
                    // device-data callback. A nonzero result is turned into TalkInitException.
                    if (ExecNetClient.HHNET_TalkRequest(
                        this._conString.ip, this._conString.port, this.DeviceName,
                        this._conString.login, this._conString.password,
                        this.talkStreamCallback, IntPtr.Zero, out this.hTalk, IntPtr.Zero) !=
                        HHERR_CODE.HHERR_SUCCESS)
                    {
                        throw new TalkInitException(this._conString);
                    }

                    this.talkLockObject = new object();

                    // The talk player is bound to the application's main form handle. It is
                    // created after the network session and released before it in StopOutAudio.
                    if (wrapperPlayer.HH5PLAYER_TKInit(ApplicationEnviroment.MainFormHandle, out this.hTalkPlayer) != 0)
                    {
                        throw new TalkInitException(this._conString);
                    }

                    if (ExecNetClient.HHNET_TalkReadInfo(this.hTalk, ref this.talkInfo) != HHERR_CODE.HHERR_SUCCESS)
                    {
                        throw new TalkInitException(this._conString);
                    }
                    #endregion connect to camera via TalkRequest and TKInit

                    this.isTalkInfoFilled = true;
                    //Client logic says that this values MUST be in talkinfo.
                    res = (byte)this.talkInfo.nMachineType;
                    // Without a VMeter, no mic-switch threads are started, no minimum-volume frame
                    // is prepared and no decoder is created.
                    if (this.VMeter != null)
                    {    
                        this.turnOnMic_thr = new Thread(VolMicOn);
                        turnOnThreadExistCT = new CancellationTokenSource();
                        // Each worker gets its own token source. StopOutAudio cancels both.
                        turnOnMic_thr.Start(this.turnOnThreadExistCT.Token);

                        this.turnOffMic_thr = new Thread(VolMicOff);
                        this.turnOffThreadExistCT = new CancellationTokenSource();
                        this.turnOffMic_thr.Start(this.turnOffThreadExistCT.Token);

                        // The buffer grows to at least 1324 bytes, and the first 1324 bytes are
                        // filled with a byte chosen by the device's audio format. For any other
                        // format, the contents stay as allocated.
                        AllocMinVolumeFrame(1324);
                        switch (GetAudioConfig().AudioFormat)
                        {
                            case StreamFormat.PCMA:
                                ToolsClass.memset(minVolumeFrame, 0, 1324);
                                break;
                            case StreamFormat.PPCM:
                                ToolsClass.memset(minVolumeFrame, 255, 1324);
                                break;
                            case StreamFormat.G726:
                                ToolsClass.memset(minVolumeFrame, 85, 1324);
                                break;
                        }

                        // A decoder failure is only published, not thrown, so talk setup continues
                        // without a working decoder and the next start retries.
                        if (this.audioDecoder == null || this.audioDecoderCreationCrash)
                        {
                            try
                            {
                                this.audioDecoder = new BSeriesAudioDecoder((int)this.talkInfo.nAudioEncodeType,
                                        (int)this.talkInfo.nAudioSamples, 2,
                                        (int)this.talkInfo.nAudioChannels);
                                this.audioDecoderCreationCrash = false;
                            }
                            catch (System.Exception ex)
                            {
                                
                                this.audioDecoderCreationCrash = true;
                                ExceptionManager.Publish(new OutAudioDecoderCreateException(this._conString, ex));
                            }
                        }
                    }
                    
                    // Replaced on every start, like talkLockObject.
                    this.talkPlayerLockObject = new object();
                    #region callback funcs
                    this._hHTalkCBDelegate = new _HHTalkCBDelegate(this.callback_HHTalkCBFun);
                    // The delegate is kept alive through a GCHandle because native code only holds
                    // a function pointer. StopOutAudio frees the handle.
                    this.gch_HHTalkCBDelegate = GCHandle.Alloc(this._hHTalkCBDelegate, System.Runtime.InteropServices.GCHandleType.Normal);
                    wrapperPlayer.HH5PLAYER_TKRegCaptureDataCB(this.hTalkPlayer, this._hHTalkCBDelegate);
                    #endregion

                    // Machine types 64–79 choose TK_Start arguments from the device type or audio
                    // format. If the format is none of PCMA, G726 or PPCM, TK_Start is not called
                    // at all. Example: res 70 with G726 gives TK_Start(3, 3, talkInfo).
                    if ((res >= 64) && (res <= 79))
                    {
                        if (this.DeviceType == B900DeviceType.ZILOG)
                        {
                            this.TK_Start(3, 3, this.talkInfo);
                        }
                        else
                        {
                            IAMAudioOptions codec = this.GetAudioConfig();
                            if (codec.AudioFormat == StreamFormat.PCMA)
                            {
                                this.TK_Start(1, 1, this.talkInfo);
                            }

                            if (codec.AudioFormat == StreamFormat.G726)
                            {
                                this.TK_Start(3, 3, this.talkInfo);
                            }
                            if (codec.AudioFormat == StreamFormat.PPCM)
                            {
                                this.TK_Start(7, 7, this.talkInfo);
                            }
                        }
                    }
                    else if (((res >= 16) && (res <= 47)))
                    {
                        this.TK_Start(1280, 1280, this.talkInfo);
                    }
                    else
                    {
                        this.TK_Start(256, 256, this.talkInfo);
                    }
                    // Does what StartAudio does for the player, but without the SDK-initialized
                    // check or the settings check. It is skipped if StartAudio already ran.
                    if (!this.isAudioEnabled)
                    {
                        int playerID = InitPlayerSDK.Instance.GetPlayerIDForCamera(this.cameraID);
                        if (playerID != -1)
                        {
                            wrapperPlayer.HH5PLAYER_SetAudio((ushort)playerID, true);
                        }
                        this.isAudioEnabled = true;
                    }

                    isTalkOn = true;
                    ret = 0;
                }
                catch (AccessViolationException ex)
                {
                    // Cleanup errors are swallowed so that the original failure is the one
                    // reported.
                    try { this.StopOutAudio(); } catch { }
                    throw new SDKFunctionCallException("StartOutAudio", this.conString.ip, ex.Message);
                }
                catch (TalkInitException)
                {
                    try { this.StopOutAudio(); } catch { }
                    throw;
                }
                catch (Exception ex)
                {
                    try { this.StopOutAudio(); } catch { }
                    throw new TalkInitException(this._conString, ex);
                }
            }
            else
            {
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Ends the talk StartOutAudio started (it calls this first as well): the talk player, whose capture callback
        /// sends to the device, then the device's talk session.
        /// </summary>
        public override int StopOutAudio()
        {
            // Cancelling only marks the tokens. The mic threads notice only after their next wait
            // handle is signalled.
            turnOnThreadExistCT.Cancel();
            turnOffThreadExistCT.Cancel();
            if (hTalkPlayer != IntPtr.Zero)
            {
                // The player is stopped and released before the network session, so its capture
                // callback no longer feeds a session that is closing.
                wrapperPlayer.HH5PLAYER_TKStop(hTalkPlayer);
                wrapperPlayer.HH5PLAYER_TKRelease(hTalkPlayer);
                // Zeroing the handles makes a second StopOutAudio call skip these native calls.
                hTalkPlayer = IntPtr.Zero;
            }
            if (hTalk != IntPtr.Zero)
            {
                ExecNetClient.HHNET_TalkStop(hTalk);
                hTalk = IntPtr.Zero;
            }
            // Freed only after the player that held the callback has been released.
            if (gch_HHTalkCBDelegate.IsAllocated)
                gch_HHTalkCBDelegate.Free();
            isTalkOn = false;
            return 0;
        }

        #endregion [.Output audio.]

        #endregion [.Audio.]

        /// <summary>
        /// Makes sure minVolumeFrame holds at least length bytes, and only ever grows it. Example:
        /// capacity 0, call with 1324 allocates 1324 bytes; a later call with 1000 keeps the
        /// 1324-byte buffer; a call with 2000 frees it and allocates 2000.
        /// </summary>
        private void AllocMinVolumeFrame(int length)
        {
            if (this.minVolumeFrameLength < length)
            {
                if (this.minVolumeFrame != IntPtr.Zero)
                {
                    try
                    {
                        // Errors while freeing are ignored, and the pointer is zeroed in every
                        // case so the allocation below always runs.
                        Marshal.FreeHGlobal(this.minVolumeFrame);
                    }
                    catch { }
                    finally
                    {
                        this.minVolumeFrame = IntPtr.Zero;
                    }
                }
                this.minVolumeFrameLength = length;
            }
            if (this.minVolumeFrame == IntPtr.Zero)
            {
                this.minVolumeFrame = Marshal.AllocHGlobal(length);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private int TalkStreamCallbackFunc(nint hOpenChannel, nint pTalkData, uint nTalkDataLen, nint pContext)
        {
            if (this.hTalkPlayer != IntPtr.Zero)
            {
                try
                {
                    wrapperPlayer.HH5PLAYER_TKSendToPCData(this.hTalkPlayer, pTalkData, (int)nTalkDataLen);
                }
                catch (AccessViolationException ex)
                {
                    SDKFunctionCallException pex = new SDKFunctionCallException("HH5PLAYER_TKSendToPCData", this.conString.ip, ex.Message);
                    throw pex;
                }
                catch (System.Exception ex)
                {
                    // Errors other than access violations are published and swallowed, so the
                    // native caller still gets the length back.
                    ExceptionManager.Publish(ex);
                }
            }

            return (int)nTalkDataLen;
        }

        #region [.Read audio task.]
        
        /// <summary>
        /// Worker thread. Each time turnOff_are is signalled and the mic is marked on, it sends an
        /// HTTP request setting input volume 0 with Line input, then marks the mic off.
        /// </summary>
        private void VolMicOff(object obj)
        {
            // The request built here is never sent. The loop aborts it and sends a new one each
            // time.
            var clientRequest = (HttpWebRequest)WebRequest.Create(
                $"http://{conString.ip}:{conString.HttpPort}/cgi-bin/audio_cgi?action=set&channel=0&user={conString.login}&pwd={conString.password}&AudioInVol={0}&AudioInput=Line");
            CancellationToken ct = (CancellationToken)obj;
            // The token is checked only between signals, so after cancellation the thread ends
            // after the next time turnOff_are is set.
            while (!ct.IsCancellationRequested == true)
            {
                turnOff_are.WaitOne();
                // Both mic threads lock on VMeter, so reading and flipping turnMicOn never
                // overlaps between them.
                lock (VMeter)
                {
                    if (this.turnMicOn == true)
                    {
                        try
                        {
                            // Raises the process-wide per-host HTTP connection limit to at least
                            // 24. A higher existing limit is left as it is.
                            if (ServicePointManager.DefaultConnectionLimit < 24)
                            {
                                ServicePointManager.DefaultConnectionLimit = 24;
                            }
                            // Aborting the previous request first means this thread has at most
                            // one request outstanding.
                            clientRequest.Abort();
                            clientRequest = (HttpWebRequest)WebRequest.Create(
                                $"http://{conString.ip}:{conString.HttpPort}/cgi-bin/audio_cgi?action=set&channel=0&user={conString.login}&pwd={conString.password}&AudioInVol={0}&AudioInput=Line");
                            // Fire-and-forget: no callback is given and the response is never read
                            // here. Success is assumed and the state is flipped right away.
                            clientRequest.BeginGetResponse(null, clientRequest);
                            VMeter.micstate = this.turnMicOn = false;
                            if (VMeter.verbose)
                            {
                                VMeter.Verbose($"turnMic(false)");
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Worker thread. After turnOn_are is signalled, it waits out a latency window. If
        /// turnOn_cancel_are is not signalled during that window, it waits for queued samples and
        /// then sends an HTTP request setting input volume 15 with Mic input, marking the mic on.
        /// </summary>
        private void VolMicOn(object obj)
        {
            CancellationToken ct = (CancellationToken)obj;
            var clientRequest = (HttpWebRequest)WebRequest.Create(
                $"http://{conString.ip}:{conString.HttpPort}/cgi-bin/audio_cgi?action=set&channel=0&user={conString.login}&pwd={conString.password}&AudioInVol={15}&AudioInput=Mic");
            bool skip_logic;
            while (!ct.IsCancellationRequested == true)
            {
                skip_logic = false;
                turnOn_are.WaitOne();
                var sw = Stopwatch.StartNew();
                // Polls about every millisecond until turnOn_cancel_are is signalled, which skips
                // this switch-on, or until VMeter.turnMicOnLatency milliseconds have passed.
                while (true)
                {
                    if (turnOn_cancel_are.WaitOne(1))
                    {
                        skip_logic = true;
                        if (VMeter.verbose)
                        {
                            VMeter.Verbose(string.Format("turnOn>> !skip; Total micOn -> micOff delay: {0}ms MicSampleFrameSizeMs: {1}", sw.ElapsedMilliseconds, 40));
                        }
                        break;
                    }
                    else if (sw.ElapsedMilliseconds > VMeter.turnMicOnLatency)
                    {
                        break;
                    }
                    Thread.Sleep(1);
                }

                if (!skip_logic)
                {
                    // Waits 40 ms per entry in sendSamples, the same figure logged as
                    // MicSampleFrameSizeMs. Example: 5 entries give a 200 ms wait before
                    // switching.
                    Thread.Sleep(sendSamples.Count * 40);
                    lock (VMeter)
                    {
                        // Checked under the lock, so a switch-on that VolMicOff has already
                        // overtaken is not repeated and a mic already on is left alone.
                        if (this.turnMicOn == false)
                        {
                            try
                            {
                                if (ServicePointManager.DefaultConnectionLimit < 24)
                                {
                                    ServicePointManager.DefaultConnectionLimit = 24;
                                }
                                clientRequest.Abort();
                                clientRequest = (HttpWebRequest)WebRequest.Create(
                                    $"http://{conString.ip}:{conString.HttpPort}/cgi-bin/audio_cgi?action=set&channel=0&user={conString.login}&pwd={conString.password}&AudioInVol={15}&AudioInput=Mic");

                                // As in VolMicOff, the response is not awaited and turnMicOn is
                                // set to true immediately.
                                clientRequest.BeginGetResponse(null, clientRequest);
                                VMeter.micstate = this.turnMicOn = true;
                                if (VMeter.verbose)
                                {
                                    VMeter.Verbose($"turnMic(true)");
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(ex);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
