/*
 * Defines shared vocabulary for the video source layer. Enums cover protocols, stream and video
 * formats, player, record and display states, event flags and seek directions. Interfaces describe
 * device settings as get/set properties, and three delegate types serve notifications. Most enums
 * give one numeric value several alias names: parsing accepts any alias, but formatting a value
 * returns just one of its names. Enums numbered by declaration order, such as StreamFormat,
 * RecordType and OptionsType, change meaning if members are inserted or reordered.
 * NET_PROTOCOL_TYPE is also the field type HHOPEN_CHANNEL_INFO uses to pick a transport.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace VideoSource
{
    /// <summary>
    /// None is 0, Hardware 1 and Software 2. The later names are aliases only, so Xon, Soft and
    /// CtrlSoft all equal Software.
    /// </summary>
    public enum FlowControl
    {
        None,
        Hardware,
        Software,
        CtrlNone = None,
        CtrlHard = Hardware,
        Soft = Software, CtrlSoft = Software, Xon = Software,
    }

    public enum PortType
    {
        None,
        RS485,
        RS232,
        DO,
        Device,
    }
    /// <summary>
    /// The On and Off events of each pair sit on adjacent bits, so one mask can hold both at once.
    /// New bits must fit in short, whose top bit 0x8000 would need an unchecked negative constant.
    /// </summary>
    [Flags]
    public enum ExternalEventType : short
    {
        Unknown = 0,
        MotionDetectorTriggeringOn = 0x0001,
        MotionDetectorTriggeringOff = 0x0002,
        SensorTriggeringOn = 0x0004,
        SensorTriggeringOff = 0x0008,
        DuplexAudioOn = 0x0010,
        DuplexAudioOff = 0x0020,
        HotKeyPressed = 0x0040,
        AudioFrameCaptured = 0x0080,	// hms send this event only. keeped for compatibility with new Decoder
        AudioDetectorTriggeringOn = 0x0100,
        AudioDetectorTriggeringOff = 0x0200,
        OpenDoor = 0x0400,
        RecordDuplexAudioStart_Delayed = 0x0800,
        /// <summary>
        /// The Record names reuse the trigger bits, so a test for RecordByMotionStart also matches
        /// MotionDetectorTriggeringOn, and the reverse.
        /// </summary>
        Nothing = Unknown,
        RecordByMotionStart = MotionDetectorTriggeringOn,
        RecordByMotionStop = MotionDetectorTriggeringOff,
        RecordByInputStart = SensorTriggeringOn,
        RecordByInputStop = SensorTriggeringOff,
        RecordDuplexAudioStart = DuplexAudioOn,
        RecordDuplexAudioStop_Delayed = DuplexAudioOff,
        RecordByAudioDetectionStart = AudioDetectorTriggeringOn,
        RecordByAudioDetectionStop = AudioDetectorTriggeringOff,
        ExternalEventHotkey = HotKeyPressed,
    }

    /// <summary>
    /// preset is 0, tour 1 and None 2, so default(PresetTour) is preset, not None.
    /// </summary>
    public enum PresetTour
    {
        preset, // 0
        tour,	// 1
        None,
        Preset = preset, PrestPos = preset,
        NoPTZAction = None,
    }

    /// <summary>
    /// Values run from Left (0) to SetWithCross (7). Every alias below maps to Left, Right or
    /// Nearest, so only those three have alternate names.
    /// </summary>
    public enum PositionSeekType
    {
        Left,
        Right,
        Absolute,
        Nearest,
        Accurate,
        Fast,
        SetOnLowBound,
        SetWithCross,
        Previous = Left, Prev = Left, previous = Left, Before = Left, seekBefore = Left, EARLIER = Left,
        KeyFrame_ToLeft = Left, _SeekPrevKeyframe = Left,
        Next = Right, After = Right, Forward = Right, seekAhead = Right, KeyFrame_ToRight = Right,
        _SeekNextKeyframe = Right,
        NEAREST = Nearest, KeyFrame_Near = Nearest, CENTER = Nearest, Both = Nearest,
        _SeekNextClosestKeyframe = Nearest,
    }

    public enum NAS_FS_TYPE
    {
        CIFS=0,
        NFS=1,
    }

    /// <summary>
    /// Each property is a Byte, so values are limited to 0–255. Most option interfaces here require
    /// ICloneable, but IAMNetworkOptions and IAMUserOptions do not.
    /// </summary>
    public interface IAMImageOptions:ICloneable
    {
        Byte Brightness { get; set; }
        Byte Hue { get; set; }
        Byte Saturation { get; set; }
        Byte Contrast { get; set; }
    }

    public interface IAMNetworkOptions
    {
        NET_PROTOCOL_TYPE Protocol { get; set; }

        bool DHCPOn { get; set;}
        bool DefaultDHCPOn { get; set; }
        bool AutoDNS { get; set; }
        String IP { get; set; }
        String Subnet { get; set; }
        String Gateway { get; set; }
        /// <summary>
        /// DataPort is nullable, so an implementation can report no data port as null. The web
        /// ports are plain Int32 and always carry a number.
        /// </summary>
        Int32? DataPort { get; set; }
        Int32 WebPort { get; set; }
        Int32  WebPortLowBound { get; set; }
        Int32 WebPortHighBound { get; set; }
        Byte[] MAC { get; set; }

        bool DDNSOn { get; set; }  // olny for no-dhcp
        Byte DDNSSelection { get; set; }
        String DDNSProvider { get; set; }
        Int32 DDNSDataPort { get; set; }
        Int32 DDNSWebPort { get; set; }

        // PPPOE
        bool PPPOEOn { get; set; }
        bool PPPOEAutoDNS { get; set; }
        
        String PPPOELogin { get; set; }
        String PPPOEPwd { get; set; }
        String PPPOEIP { get; set; }
        UInt32 PPPOERetries { get; set; }
        String PPPOEDNS1 { get; set; }
        String PPPOEDNS2 { get; set; }

        String DDNSRegname { get; set; }
        String DDNSPass { get; set; }
        Int32 DDNSServerPort { get; set; }
        String DDNSDomainName { get; set; }

        //Internet
        String DNS { get; set; }
        String DNS2 { get; set; }

        // Multicast
        String MulticastIP { get; set; }
        Int32 MulticastPort { get; set; }
    }

    public interface IAMSysOptions:ICloneable
    {
        String SysName { get; set; }        // system name
        Byte SysInputNum { get; set; }      // number of inputs
        Byte SysType { get; set; }          // camera type
        Byte SysVideoFormat { get; set; }       // camera standard: pal or ntsc
        Byte SysLanguage { get; set; }
        /// <summary>
        /// SysStandart uses the TVSystem enum while SysVideoFormat uses a raw Byte. They are
        /// independent properties, so nothing here keeps them consistent.
        /// </summary>
        TVSystem SysStandart { get; set; }
        UInt32 SysID { get; set; }         // id
        String SysVer { get; set; }        // main program version
        String SysBuildDate { get; set; }        // main program build date
        String SysWebVer { get; set; }        // web program version
    }

    /// <summary>
    /// PAL is 0, NTSC 1, None 2, PAL_I 3 and dual 4. The lowercase and suffixed names alias PAL or
    /// NTSC, and default(TVSystem) is PAL.
    /// </summary>
    public enum TVSystem
    {
        [Name("PAL")]
        PAL,
        [Name("NTSC")]
        NTSC,
        [Name("None")]
        None,
        PAL_I,
        dual,
        pal = PAL, PAL_B = PAL,
        ntsc = NTSC, NTSC_M = NTSC,
    }

    public interface IAMTextOverlay:ICloneable
    {
        Byte Color { get; set; }
        bool IsVisibleDate { get; set; }
        bool IsVisibleBitrate { get; set; }
        bool IsVisibleTime { get; set; }
        bool IsVisibleTitle { get; set; }
        bool IsVisibleWeek { get; set; }
        String Title { get; set; }
    }

    public interface IAMAudioOptions :ICloneable
    {
        /// <summary>
        /// AudioFormat is typed as StreamFormat, so audio codecs are named by members such as PCMA
        /// (4) or AAC (9), not by HH_AUDIO_ENCODER numbers.
        /// </summary>
        AudioSource Source { get; set; }
        bool AudioOn { get; set; }
        int SamplingFreq { get; set; }
        StreamFormat AudioFormat { get; set; }
    }

    /// <summary>
    /// VBR is 0, so default(RateControl) is VBR.
    /// </summary>
    public enum RateControl
    {
        [Name("VBR")]
        VBR,
        [Name("CBR")]
        CBR,
    }

    /// <summary>
    /// Values are explicit and sparse, so a cast from 4 gives an unnamed value. NONE is kept
    /// out of property grids by Browsable(false).
    /// </summary>
    public enum VideoFormat
    {
        [Name("None")]
        [System.ComponentModel.Browsable(false)]
        NONE = 0,
        [Name("H264")]
        H264 = 1,
        [Name("MJPEG")]
        MJPEG = 3,
        [Name("H265")]
        H265 = 5,
        /// <summary>
        /// Mpeg4 has no Name attribute, unlike NONE, H264, MJPEG and H265. Its explicit 2 fills the
        /// gap between H264 (1) and MJPEG (3).
        /// </summary>
        Mpeg4 = 2,
        MPEG4MPMQs = Mpeg4,
        H264HPpQs = H264, VIDEO_ENC_H264 = H264,
        JPEG = MJPEG,
        VIDEO_ENC_H265 = H265,
    };

    /// <summary>
    /// Values follow declaration order (NONE 0 through format_bmpeg4 47; the other names share the
    /// value of the format they name, but a format a recorder writes has one name, which ToString
    /// gives and a DRAVINIA header keeps) and are stored as numbers when serialized, so inserting or
    /// reordering members changes the meaning of saved data. They also differ from VideoFormat:
    /// H264 is 3 here and 1 there, and H265 is 26 here and 5 there, so convert by name, not by cast.
    /// </summary>
    [Serializable]
    public enum StreamFormat
    {
        NONE,
        MPEG4,
        [Name("MJPEG")]
        MJPEG,
        [Name("H264")]
        H264,
        [Name("G711A")]
        PCMA,
        [Name("G711U")]
        PCMU,
        [Name("G726")]
        G726,
        G3PP,
        AMR,
        [Name("AAC")]
        AAC,
        BSERIES,
        H263,
        MP3,
        FLV1,
        FLASHSV,
        VP6,
        VP6F,
        H264_2,
        UNCOMPRESSED,
        MPEG2,
        RawAudio16BE,				//  16 - bit big endian PCM audio(HP MediaSmart) / Believe that this is the same as AUDIO_FORMAT_PCM16  
        RawAudio16LE,				//  16 - bit little endian PCM audio(GEOVISION) / not same as AUDIO_FORMAT_PCM16
        WMV1,
        WMAV1,
        WMAV2,
        WVC1,
        [Name("H265")]
        H265,
        PCM,
        /// <summary>
        /// Unknown (28) is a separate value from NONE (0), so a test for NONE misses streams marked
        /// Unknown or any of its aliases, such as Undefined and NotSupport.
        /// </summary>
        Unknown,
        G729,
        Adpcm,
        WMV3,
        MJPEG_B,
        Divx,
        THEORA,
        WAVE_FORMAT_VORBIS1,
        AUDIO_SPEEX,
        BMP,
        Snapshot,
        Decode,
        H264endOfSequence,
        planar,
        RtpData,
        snygofra16khz,
        Audio88506,
        E_STREAM_M3G,
        format_bmjpg,
        format_bmpeg4,
        /// <summary>
        /// Eight names alias NONE, including Off and Default, so default(StreamFormat) and
        /// StreamFormat.Default are the same value, 0.
        /// </summary>
        None = NONE, FORMAT_NONE = NONE, NoneAudio = NONE, AudioNone = NONE, NoneVideoFormat = NONE,
        NO_STREAM = NONE, Off = NONE, Default = NONE,
        UNKNOWN = Unknown, unknown = Unknown, FORMAT_UNKNOWN = Unknown, UnknownStream = Unknown,
        Undefined = Unknown, UNDEFINED = Unknown, NotSupport = Unknown,
        h264_2 = H264_2,
        FORMAT_VIDEO_H263 = H263,
        AudioMP3 = MP3, audio_mp3 = MP3, Mp3 = MP3, FORMAT_AUDIO_MP3 = MP3, MPEG3 = MP3,
        Amr = AMR, kG_Amr = AMR, TEL_AUDIO_TYPE_AMR = AMR,
        Pcm = PCM, pcm = PCM, PPCM = PCM, LPCM = PCM, WAVE_FORMAT_PCM = PCM,
        /// <summary>
        /// PCM_S16LE and PCM_S16BE map to RawAudio16LE (21) and RawAudio16BE (20), not to PCM (27),
        /// so these three stay distinct values.
        /// </summary>
        PCM_S16LE = RawAudio16LE,
        PCM_S16BE = RawAudio16BE, L16 = RawAudio16BE,
        kG_729 = G729, AudioG729 = G729,
        kADPCM_HHI = Adpcm, WAVE_FORMAT_ADPCM = Adpcm,
        WMA1 = WMAV1, WMA2 = WMAV2,
        Raw = UNCOMPRESSED, RAW = UNCOMPRESSED,
        /// <summary>
        /// All seven names on these two lines share BSERIES (10), so none of them can tell the
        /// formats apart.
        /// </summary>
        B900 = BSERIES, BSeriesDecoder1 = BSERIES, format_b900V01 = BSERIES, format_b900A01 = BSERIES,
        MP6x = BSERIES, PELDATRO = BSERIES, CameraDefinedFormat = BSERIES,
    };


    /// <summary>
    /// ResolutionRotation is the only read-only member. Brightness, Hue, Saturation and Contrast
    /// repeat the names in IAMImageOptions, but the two interfaces are unrelated types, so neither
    /// can be cast to the other.
    /// </summary>
    public interface IAMVideoOptions:ICloneable
    {
        Int32 ResolutionWidth { get; set; }
        Int32 ResolutionHeight { get; set; }
        String ResolutionRepresentation { get; set; }
        String PossibleResolution { get; set; }
        Boolean ResolutionRotation { get; }
        UInt32 KeyInterval { get; set; }
        UInt32 Bitrate { get; set; }
        Byte Quality { get; set; }
        Single FrameRate { get; set; }
        Byte BitflowType { get; set; }
        Byte DateOSD { get; set; }
        Byte TimeOSD { get; set; }
        Byte WeekOSD { get; set; }
        Byte TitleOSD { get; set; }
        Byte BitrateOSD { get; set; }
        String Title { get; set; }
        Byte Brightness { get; set; }
        Byte Hue { get; set; }
        Byte Saturation { get; set; }
        Byte Contrast { get; set; }
        Byte Protocol { get; set; }
        Byte YTAddr { get; set; }
    }


    public interface IAMUserOptions
    {
        OptionsType OptionsType { get; set; }
        Int32 level { get; set; }
        String username { get; set; }
        String password { get; set; }
    }

    /// <summary>
    /// Player_Started is 0, so default(PlayerStatus) reads as started. Unknown follows
    /// Player_Paused and gets 3.
    /// </summary>
    public enum PlayerStatus
    {
        Player_Stoped = 1,
        Player_Started = 0,
        Player_Paused = 2,
        Unknown,
        Play = Player_Started, Playing = Player_Started, PLAYING = Player_Started, Run = Player_Started,
        RUN = Player_Started, Running = Player_Started, PLAYER_STATUS_PLAYING = Player_Started,
        Stopped = Player_Stoped, Stop = Player_Stoped, STOPPED = Player_Stoped, STOP = Player_Stoped,
        PLAYER_STATUS_IDLE = Player_Stoped, Closed = Player_Stoped,
        Pause = Player_Paused, Paused = Player_Paused, PAUSED = Player_Paused, PLAYER_STATUS_PAUSED = Player_Paused,
    }

    public enum JoystickConnectionState
    {
        Unconnected = 0,
        Connected = 1,
        Processed = 2,
    }


    /// <summary>
    /// Values are powers of two but the enum has no Flags attribute, so a combined value prints as
    /// a bare number. Zero is Undefined, what default(ImageCrop) gives.
    /// </summary>
    public enum ImageCrop
    {
        Undefined = 0,
        ScaleWithCrop = 1,
        ByCamSettings = 2,
        ScaleWithField = 4,
        ScaleInscribed = 8,
        showOption = 0x10,
        /// <summary>
        /// enable maps to ScaleWithCrop (1) and disable to ScaleWithField (4), which are separate
        /// bits, so enable | disable is 5 and prints as a bare number.
        /// </summary>
        Crop = ScaleWithCrop, SolidResize = ScaleWithCrop, enable = ScaleWithCrop, Enable = ScaleWithCrop,
        ENABLED = ScaleWithCrop, streamImageCropSupported = ScaleWithCrop,
        Stretch = ScaleWithField, NotUseAspectRatio = ScaleWithField, Scale = ScaleWithField,
        disable = ScaleWithField, Disabled = ScaleWithField, streamImageScaleSupported = ScaleWithField,
        streamImageCropSettingSupported = showOption,
    }

    /// <summary>
    /// Values follow declaration order, Permanent 0 through PreOleAlarmTimer 8, so inserting a
    /// member renumbers every member after it.
    /// </summary>
    public enum RecordType
    {
        Permanent,
        MotionDetector,
        Schedule,
        Sensor,
        MotionDetectorAndSensor,
        DuplexAudioOn,
        AudioDetector,
        PreOleDeviceTimer,
        PreOleAlarmTimer,
        MotionDetection = MotionDetector,
        ScheduleOnly = Schedule,
        SensorAndMotionDetection = MotionDetectorAndSensor, MotionDetectorWithSensor = MotionDetectorAndSensor,
        DAO = DuplexAudioOn,
        AudioDetection = AudioDetector,
    }


    public interface IAMDefaultConnectOptions
    {
        ConString DefaultConString { get; set; }
    }

    public interface IFileParams
    {
        bool isIntraFrameSended { get; set; }
    }


    /// <summary>
    /// WarningAndContinue is 0x0A, the Warning and Question bits together, so HasFlag(Warning) and
    /// HasFlag(Question) are both true for it.
    /// </summary>
    [Flags]
    public enum UserMessageType
    {
        None = 0x0,
        Info = 0x1,
        Warning = 0x2,
        Error = 0x4,
        Question = 0x8,
        Successfully = 0x10,
        WarningAndContinue = Warning | Question,
        mtInfo = Info,
        mtError = Error,
    }

    public delegate void StatusChanged(object sender, object status);

    public delegate void ViewDocChanged(object viewdoc, int screenId);

    public delegate void UpdateData();

    /// <summary>
    /// Fixed is 0 and the rest count up, so fromMModelKey is 5 and default(OptionsType) is Fixed.
    /// </summary>
    public enum OptionsType
    {
        Fixed = 0,
        Dynamic,
        Unknown,
        recognized,
        fromTMUKey,
        fromMModelKey,
    };

    /// <summary>
    /// No member is 0, so default(VideoStreamDisplayState) has no name and prints as 0. The enable
    /// and disable aliases map to DisplayAllways (1) and DontDisplay (4).
    /// </summary>
    [Flags]
    public enum VideoStreamDisplayState
    {
        DisplayAllways = 0x0001,
        ByCamSettings = 0x0002,
        DontDisplay = 0x0004,
        NoSignal = 0x0008,
        Supported = 0x0010,
        ShowAlways = DisplayAllways, AlwaysDisplay = DisplayAllways, ConstantDisplay = DisplayAllways,
        enable = DisplayAllways, Enable = DisplayAllways, streamScaleEnableSupported = DisplayAllways,
        NotDisplay = DontDisplay, NotShow = DontDisplay, ConnectionWhenPlaying = DontDisplay, disable = DontDisplay, streamScaleDisableSupported = DontDisplay,
        showOption = Supported, streamDisplaySettingSupported = Supported,
    }

    public enum TypeCameraNameVeiw
    {
        OnlyIP,
        OnlyName,
        IPAndName,
        /// <summary>
        /// onlyChannel maps to OnlyName (1) and full to IPAndName (2). No alias maps to OnlyIP
        /// except the two spelling variants.
        /// </summary>
        onlyChannel = OnlyName,
        full = IPAndName,
        OnlyIp = OnlyIP, OnlyIpCamera = OnlyIP,
        OnlyNameCamera = OnlyName,
        IpAndName = IPAndName, IpAndNameCamera = IPAndName,
    }

    /// <summary>
    /// The explicit values 0–6 are held in HHOPEN_CHANNEL_INFO.protocolType, a struct marshaled to
    /// native code, so renumbering them changes what the native side receives.
    /// </summary>
    public enum NET_PROTOCOL_TYPE
    {
        [Name("Refl_NET_PROTOCOL_TCP")]
        NET_PROTOCOL_TCP = 0,
        [Name("Refl_NET_PROTOCOL_UDP")]
        NET_PROTOCOL_UDP = 1,
        [Name("Refl_NET_PROTOCOL_MULTI")]
        NET_PROTOCOL_MULTI = 2,
        [Name("Refl_NET_PROTOCOL_NONE")]
        NET_PROTOCOL_NONE = 3,
        [Name("Refl_NET_PROTOCOL_AUTO")]
        NET_PROTOCOL_AUTO = 4,
        NET_PROTOCOL_RTP_UDP = 5,
        NET_PROTOCOL_TCP_UDP = 6,
        TCP = NET_PROTOCOL_TCP, Tcp = NET_PROTOCOL_TCP, tcp = NET_PROTOCOL_TCP,
        UDP = NET_PROTOCOL_UDP, Udp = NET_PROTOCOL_UDP,
        RTP = NET_PROTOCOL_RTP_UDP, RTP_OVER_UDP = NET_PROTOCOL_RTP_UDP,
        /// <summary>
        /// PROTOCOL_UNKNOWN is NET_PROTOCOL_NONE (3), not a separate value.
        /// </summary>
        PROTOCOL_UNKNOWN = NET_PROTOCOL_NONE,
    }
}
