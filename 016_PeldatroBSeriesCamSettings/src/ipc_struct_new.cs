/*
 * Declares managed mirrors of native camera configuration blocks, a network message header with
 * its command codes, and enums for stream, sensor, controller and update settings. Marshal copies
 * each struct to and from unmanaged buffers in declaration order. Where Pack = 1 is set, no
 * padding is inserted; elsewhere each field takes its natural alignment. Enums used as struct
 * fields are marshaled as their integer values, so their explicit and implicit numbering must stay
 * as it is. Every ByValArray field needs an array of exactly its SizeConst length when marshaled
 * out, or Marshal.StructureToPtr throws.
 */
using System.Runtime.InteropServices;
using System;
using VideoSource;

namespace Peldatro.BSeries.CamSettings
{
    #region < IPC// >

    /// <summary>
    /// Native code calls this signature with a client id and an IntPtr whose contents have to be
    /// read with Marshal.PtrToStructure or a similar call. A delegate instance handed to native
    /// code must stay referenced from managed code for as long as native code may invoke it, or the
    /// garbage collector can reclaim it.
    /// </summary>
    public delegate void SearchRecFileCallbackEx(UInt32 dwClientID, IntPtr pRecFile);


    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct TIMER_RECORD_CONFIG
    {
        public byte PackageTime;
        public byte OverWrite;
        public byte MainVEnc;
        public byte CheckDisk;
        /// <summary>
        /// With Pack = 1, the four flag bytes plus this 28-byte reserve fill exactly 32 bytes, so
        /// the four ChRecordCfg entries start at offset 32.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 28)]
        public byte[] reserve;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 4)]
        public CH_TIMER_RECORD_CONFIG[] ChRecordCfg;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct TIMER_SHOOT_CONFIG
    {
        public byte OverWrite;
        /// <summary>
        /// OverWrite plus these 31 reserved bytes also total 32, so ChShootCfg starts at offset 32,
        /// like ChRecordCfg in TIMER_RECORD_CONFIG.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 31)]
        public byte[] reserve;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 4)]
        public CH_TIMER_SHOOT_CONFIG[] ChShootCfg;
    }
   
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct UPNP_CONFIG
    {
        /// <summary>
        /// No Pack is given, yet every field already sits on its natural boundary (0, 2, 3, 4, 6,
        /// then upnpHost at 8, then 12 and 14), giving 16 bytes with no padding. CharSet has no
        /// effect because there are no string fields.
        /// </summary>
        public Int16 upnpOpen;
        public byte upnpEthNo;
        public byte upnpMode;
        public Int16 upnpPortWeb;
        public Int16 upnpPortData;
        public UInt32 upnpHost;
        public Int16 upnpStatusWeb;
        public Int16 upnpStatusData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct USERDATA_CONFIG
    {
        /// <summary>
        /// nDataLen plus the fixed 252-byte userData buffer make a 256-byte block. The buffer is
        /// always marshaled at its full length, whatever nDataLen holds.
        /// </summary>
        public int nDataLen;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 252)]
        public byte[] userData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct USER_CONFIG
    {
        /// <summary>
        /// Pack = 1 gives 4 + 17 + 16 = 37 bytes. Name and Password are raw byte buffers, so text
        /// has to be encoded into them by the caller; CharSet does not convert them.
        /// </summary>
        public int Level;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 17)]
        public byte[] Name;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 16)]
        public byte[] Password;
    }


    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEOLOSE_CONFIG
    {
        /// <summary>
        /// Three single bytes put AutoClearTime at offset 3 with no alignment padding, making 5
        /// bytes in all.
        /// </summary>
        public byte DetectOpen;
        public byte Output;
        public byte Record;
        public Int16 AutoClearTime;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEOLOSE_CONFIG_NEW
    {
        /// <summary>
        /// The struct is 4 + 4 + 48 + 32 = 88 bytes with Pack = 1.
        /// </summary>
        public Int32 dwSize;
        public Int32 DetectOpen;
        /// <summary>
        /// stAlarmLink begins at offset 8, directly after the two Int32 fields.
        /// </summary>
        public ALARM_LINKAGE stAlarmLink;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] reseved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEO_CONFIG
    {
        /// <summary>
        /// Pack = 1 leaves FrameRate unaligned at offset 9, right after the one-byte Qulity at
        /// offset 8. Reordering or widening any field shifts every later offset.
        /// </summary>
        public UInt32 KeyInterval;
        public UInt32 Bitrate;
        public byte Qulity;
        public float FrameRate;
        public byte BitflowType;
        public byte DateOSD;
        public byte TimeOSD;
        public byte WeekOSD;
        public byte TitleOSD;
        public byte BitrateOSD;
        /// <summary>
        /// The OSD flag bytes run from offset 14 to 18, so this 17-byte Title buffer occupies
        /// offsets 19 through 35.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 17)]
        public byte[] Title;
        public byte Brightness;
        public byte Hue;
        public byte Saturation;
        public byte Contrast;
        public byte Protocol;
        /// <summary>
        /// YTAddr is the last byte, at offset 41, so the whole struct is 42 bytes.
        /// </summary>
        public byte YTAddr;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEO_CONFIG_NEW
    {
        public Int32 dwSize;
        public HH_VENC_CTRL_ST stMainVEncCtrl;
        public HH_VENC_CTRL_ST stMinVEncCtrl;
        public PICTURE_CONFIG stPictureCfg;
        public HH_OSD_CTRL_ST stDateOSD;
        public HH_OSD_CTRL_ST stTimeOSD;
        public HH_OSD_CTRL_ST stWeekOSD;
        public HH_OSD_CTRL_ST stTitleOSD;
        public HH_OSD_CTRL_ST stBitrateOSD;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Title;
        public byte Brightness;
        public byte Hue;
        public byte Saturation;
        public byte Contrast;
        public Int16 Protocol;
        public Int16 YTAddr;
        public byte mtClear;
        public byte mtRed;
        public byte mtBlue;
        public byte mtGamma;
        public byte nOsdPrefer;
        public byte nOsdColor;
        public byte nScene;
        /// <summary>
        /// The fields from Brightness to nScene take 4 + 2 + 2 + 7 = 15 bytes, and these 25
        /// reserved bytes bring the tail after Title to 40 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public byte[] reseved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEO_IN_CFG_S
    {
        /// <summary>
        /// Pack = 1 governs only these outer fields. The two nested structs set no Pack and keep
        /// their own natural-alignment layout inside, so struViSensor starts at offset 4.
        /// </summary>
        public UInt32 dwSize;
        public VIDEO_IN_SENSOR_S struViSensor;
        public VIDEO_IN_SCENE_S struViScene;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VIDEO_IN_SCENE_S
    {
        /// <summary>
        /// Marshaled in order: the two ints take offsets 0 to 7 and the 28 bytes up to byImageMode
        /// take 8 to 35. The ushorts land at 36 and 38, the eight bytes from byCtbLevel take 40 to
        /// 47, and byRes takes 48 to 95, for 96 bytes with no padding.
        /// </summary>
        int eValidSupport;
        int eValidSetting;
        byte byAutoIris;                 //自动光圈
        byte byIrisLevel;                //级别
        byte byIrisLevelDefault;        //出厂默认级别
        byte byIrisLevelStep;           //级别号
        byte byAutoFocus;               //自动聚焦
        byte byFocusLevel;              //级别
        byte byFocusLevelDefault;       //出厂默认级别
        byte byFocusLevelStep;          //级别号
        byte byZoomSpeed;               //变倍速度
        byte byAutoPtzSpeed;            //自动速度 0 自动 1 高速 2 低速
        byte byAutoAlc;                 //背光补偿 = 灯光亮度补偿
        byte byAlcLevel;                //级别     = 自适应灯光补偿
        byte byAlcLevelDefault;         //出厂默认级别
        byte byAlcLevelStep;            //级别号
        byte byCtb;                     //颜色晕染抑制
        byte byScene;                   //场景模式,0:Normal,1:Street,2:Parking,3:Outdoors,4:NightStreet,5:HighSpeed,6:NightVision
        byte byMirror;                  //左右翻转
        byte byFlip;                    //上下翻转
        byte byAutoFlip;                //自动翻转
        byte byPwdFreq1;               //工频 0 50HZ 1 60HZ
        byte byPwdFreq2;               //CVBS2工频 0 50HZ 1 60HZ

        byte byIRExist;
        byte byIRCFMode;               //彩转黑:0:Auto 1.ForceColor 2.ForceBlack
        byte byIRLightType;            //红外灯状态0.Off 1.Near 2.Far 3.Both
        byte byWDR;                    //强光抑制0.disable 1.auto 2.manual
        byte byWDRLevel;               //强光高度
        byte byLowIllumination;        //低照度
        byte byImageMode;              //图像增强模式
        ushort u16ViWidth;             //输入尺寸Width
        ushort u16ViHeight;            //输入尺寸Heigth
        byte byCtbLevel;               //颜色晕染抑制
        byte byMinFocusLen;            //最小焦距
        byte byIRLevel;                //红外等级
        byte byLensCorrection;         //镜头矫正
        byte bySmartNR;                //智能降噪
        byte bySmartNRDefault;         //智能降噪默认值
        byte by3DNR;                   //3D降噪
        byte by3DNRLevel;              //3D降噪等级
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 48)]
        public byte[] byRes;
    }

    /// <summary>
    /// Each member is a single bit, so eValidSupport and eValidSetting in VIDEO_IN_SENSOR_S can
    /// hold several at once. For example, VCT_BRIGHTNESS | VCT_CONTRAST gives 0x5, and (mask &amp;
    /// VCT_HUE) != 0 tests one bit. VCT_AUTOAWBMODE is bit 24, the highest used.
    /// </summary>
    public enum VIDEO_IN_SENSOR_E
    {
        VCT_BRIGHTNESS = 0x00000001,
        VCT_HUE = 0x00000002,
        VCT_CONTRAST = 0x00000004,
        VCT_SATURATION = 0x00000008,
        VCT_SHARPNESS = 0x00000010,
        VCT_RED = 0x00000020,
        VCT_GREEN = 0x00000040,
        VCT_BLUE = 0x00000080,
        VCT_GAMMA = 0x00000100,
        VCT_AUTOAWB = 0x00000200,
        VCT_AWBRED = 0x00000400,
        VCT_AWBGREEN = 0x00000800,
        VCT_AWBBLUE = 0x00001000,
        VCT_AUTOAGC = 0x00002000,
        VCT_AGCLEVEL = 0x00004000,
        VCT_AUTOBLC = 0x00008000,
        VCT_BLCLEVEL = 0x00010000,
        VCT_AUTOEXPOSURE = 0x00020000,
        VCT_EXPOSURETIME = 0x00040000,
        VCT_SHUTTERFIRST = 0x00080000,
        VCT_AUTOSHUTTER = 0x00100000,
        VCT_SHUTTERSPEED = 0x00200000,
        VCT_SLOWSHUTTER = 0x00400000,
        VCT_SLOWSHUTTERLEVEL = 0x00800000,
        VCT_AUTOAWBMODE = 0x01000000
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VIDEO_IN_SENSOR_S
    {
        public VIDEO_IN_SENSOR_E eValidSupport;
        public VIDEO_IN_SENSOR_E eValidSetting;
        public byte byBrightness;                        //亮度
        public byte byBrightnessDefault;                //出厂默认值
        public byte byBrightnessStep;                   //增量步进
        public byte byHue;
        public byte byHueDefault;
        public byte byHueStep;
        public byte byContrast;
        public byte byContrastDefault;
        public byte byContrastStep;
        public byte bySaturation;
        public byte bySaturationDefault;
        public byte bySaturationStep;
        public byte bySharpness;
        public byte bySharpnessDefault;
        public byte bySharpnessStep;
        public byte byRed;                               //R通道增益
        public byte byRedDefault;
        public byte byRedStep;
        public byte byGreen;
        public byte byGreenDefault;
        public byte byGreenStep;
        public byte byBlue;
        public byte byBlueDefault;
        public byte byBlueStep;
        public byte byGamma;
        public byte byGammaDefault;
        public byte byGammaStep;
        public byte byAutoAwb;                           //自动白平衡
        public byte byAwbRed;
        public byte byAwbRedDefault;
        public byte byAwbRedStep;
        public byte byAwbGreen;
        public byte byAwbGreenDefault;
        public byte byAwbGreenStep;
        public byte byAwBblue;
        public byte byAwBblueDefault;
        public byte byAwBblueStep;
        public byte byAutoAgc;                           //自动增益
        public byte byAgcLevel;
        public byte byAgcLevelDefault;
        public byte byAgcLevelStep;
        public byte byAutoBlc;                           //背光补偿
        public byte byBlcLevel;
        public byte byBlcLevelDefault;
        public byte byBlcLevelStep;
        public byte byAutoExposure;
        /// <summary>
        /// Without Pack, natural alignment applies. The 46 bytes from byBrightness through
        /// byAutoExposure fill offsets 8 to 53, so two padding bytes push this int to offset 56.
        /// </summary>
        public int wExpoSuretime;
        public byte byShutterFirst;
        public byte byAutoShutter;
        /// <summary>
        /// byShutterFirst and byAutoShutter sit at 60 and 61, so two more padding bytes put
        /// wShutterSpeed at 64.
        /// </summary>
        public int wShutterSpeed;
        public byte bySlowShutter;
        public byte bySlowShutterLevel;
        public byte bySlowShutterLevelDefault;
        public byte bySlowShutterLevelStep;
        public byte byAwbAutoMode;
        /// <summary>
        /// byAwbAutoMode sits at offset 72 and byRes fills 73 to 104. The struct size is then
        /// rounded up to 108 to keep its 4-byte alignment.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 32)]
        public byte[] byRes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEO_MOTION_CONFIG
    {
        public byte DetectLevel;
        public byte DetectOpen;
        public Int16 AutoClearTime;
        public byte Output;
        public byte Record;
        public byte DetectTest;
        /// <summary>
        /// Pack = 1 fits the seven leading fields into 7 bytes, with AutoClearTime at offsets 2 to
        /// 3. The 18 Int32 values therefore span offsets 7 to 78, and tSchTable begins at 79.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public Int32[] DetectArea;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 8)]
        public TIME_SEGMENT[] tSchTable;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct VIDEO_SIGNAL_CONFIG
    {
        public byte ChannelNo;
        public byte ChannelNum;
        public byte Brightness;
        public byte Hue;
        public byte Saturation;
        public byte Contrast;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VPN_CONFIG
    {
        /// <summary>
        /// Under default alignment, nSize, nVpnOpen and res1 fill 4 bytes and the three 32-byte
        /// buffers fill 4 to 99. nVpnIp lands on the 4-byte boundary at 100 without padding, and
        /// res ends the block at 128 bytes. CharSet.Unicode has no effect because the text fields
        /// are byte arrays.
        /// </summary>
        public UInt16 nSize;
        public byte nVpnOpen;
        public byte res1;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 32)]
        public byte[] szVpnSvr;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 32)]
        public byte[] szUsr;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 32)]
        public byte[] szPsw;
        public UInt32 nVpnIp;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 24)]
        public byte[] res;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct WF_NET_CONFIG
    {
        public int dwSize;
        public Int16 wfOpen;
        public Int16 dhcpOpen;
        public UInt32 ipAddress;
        public UInt32 subMask;
        public UInt32 gateWay;
        public UInt32 dnsIP1;
        public UInt32 dnsIP2;

        /// <summary>
        /// With Pack = 1, dwSize, the two Int16 flags and the five UInt32 addresses fill offsets 0
        /// to 27, so macAddress starts at 28. ssidLen and pswLen follow at 34 and 35.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 6)]
        public byte[] macAddress;
        public byte ssidLen;
        public byte pswLen;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 34)]
        public byte[] ssidName;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 34)]
        public byte[] pswText;

        public Int32 channel;
        public Int32 bps;
        public Int32 type;
        /// <summary>
        /// type ends at 115, and this 12-byte reserve closes the struct at exactly 128 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 3 * 4)]
        public byte[] reserve;
    }
    
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct YUNTAI_INFO
    {
        /// <summary>
        /// Name is a 33-byte buffer. Because this struct sets no Pack, ComSet starts at offset 33
        /// or later, depending on COM_CONFIG's own alignment.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 33)]
        public byte[] Name;
        COM_CONFIG ComSet;
    }

    #endregion

    #region < Other// >
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct _COMM_HEAD
    {
        /// <summary>
        /// Seven 4-byte fields make a 28-byte header, and nCommand is marshaled as the Int32 value
        /// of _HHNET_CMD_TYPE.
        /// </summary>
        public uint nFlag;//消息标示，HHNET_FLAG
        public _HHNET_CMD_TYPE nCommand;//消息类型
        public int nLogonID;//Logon id
        public int nPriority;//优先级（消息类型不同，support发送消息优先级区分）
        public int nMisc;//lParam，代表消息类型
        public uint nErrorCode;//Error
        public uint nBufSize;//Data的长度
    }

    public enum _HHNET_CMD_TYPE
    {
        /// <summary>
        /// Members without an explicit value count up from the previous one: this is 0 and
        /// HHNET_READ_NEXT_FRAME is 34. Inserting or removing a member inside a run renumbers every
        /// later member of that run.
        /// </summary>
        HHNET_LOGON_SERVER = 0,
        HHNET_KEEP_ALIVE,
        HHNET_UPDATE_FILE,
        HHNET_TALKBACK,
        HHNET_TALKBACK_STOP,
        HHNET_SEARCH_SERVER,
        HHNET_CONFIG_SERVER,
        HHNET_MODIFY_MAC,
        HHNET_ALARM_STATUS,
        HHNET_OPEN_MULTICHANNEL,
        HHNET_CLOSE_MULTICHANNEL,
        HHNET_CLOSE_UDPCHANNEL,
        HHNET_BROAD_SELF,
        HHNET_SEND_SELF,
        HHNET_CONNECT_CENTER,
        HHNET_LOGON_CENTER,
        HHNET_PREVIEW_CENTER,
        HHNET_TALK_CENTER,
        HHNET_BROADCAST_CENTER,
        HHNET_VIEWPUSH_CENTER,
        HHNET_SENSOR_PIC,
        HHNET_COMM_DATA,
        HHNET_CS_PREVIEW_CLOSE,
        HHNET_FILE_OPEN,
        HHNET_FILE_CLOSE,
        HHNET_FILE_READ,
        HHNET_FILE_WRITE,
        HHNET_FILE_SEEK,
        HHNET_FILE_TELL,
        HHNET_FILE_EOF,
        HHNET_REC_STOP_SEARCH,
        HHNET_REC_SEARCH_NVS,
        HHNET_REC_SEARCH_FILE,
        HHNET_READ_FIRST_FRAME,
        HHNET_READ_NEXT_FRAME,

        /// <summary>
        /// A new run starts at 50 and ends with HHNET_LOGON_NETPLAY at 58.
        /// </summary>
        HHNET_REC_SEARCH_FILE_NEW = 50,
        HHNET_FILE_OPEN_NEW,
        HHNET_FILE_SEEK_NEW,
        HHNET_FILE_SPEED,
        HHNET_FILE_STEP,
        HHNET_NETREPLAY_STREAM,
        HHNET_NETREPLAY_DATA,
        HHNET_NETREPLAY_END,
        HHNET_LOGON_NETPLAY,

        //Alarm
        HHNET_RESEND = 99,			//resend list
        /// <summary>
        /// Counting on from HHNET_RESEND = 99, this is 100, and HHNET_GPS_STATUS is 104.
        /// </summary>
        HHNET_ALARM_LOST,
        HHNET_ALARM_LOST_NEW,
        HHNET_ALARM_STATUS_NEW,
        HHNET_REQUEST_PIC,
        HHNET_GPS_STATUS,

        // Names of the managed talk code.
        HHNET_CMD_LOGOUT = 109,
        CMD_ADD_AUDIO_SAMPLES = 111,
    }
    #endregion

    #region < IPC Structs >
    /// <summary>
    /// Without a StructLayout attribute a C# struct is still laid out sequentially. The four
    /// 4-element int arrays take 64 bytes and res adds 16, making 80 in all.
    /// </summary>
    public struct SEND_DEST
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] dwSet;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] dwStreamSend;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] dwStreamDestIP;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] dwStreamDestPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 4)]
        public byte[] res;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct TW2824_CTRL
    {
        /// <summary>
        /// Pack = 1 puts nReserved at offset 3, right after the three bytes, for a 35-byte block.
        /// </summary>
        public byte Page;
        public byte RegNo;
        public byte Data;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 8)]
        public uint[] nReserved;
    }

    public enum SensorType
    {
        [Name("NO")]
        NO = 0,
        [Name("NC")]
        NC = 1,
    }

    //0 图像类型 0最佳 1优秀 2良好 3标准 4一般 5低
    public enum StreamQuality
    {
        /// <summary>
        /// Values climb by one from Best at 0 to Low at 5, matching the order in the comment above.
        /// </summary>
        [Name("Best")]
        Best = 0,
        [Name("Great")]
        Great = 1,
        [Name("Good")]
        Good = 2,
        [Name("Standart")]
        Standart = 3,
        [Name("Average")]
        Average = 4,
        [Name("Low")]
        Low = 5
    }

    //2 比特率类型 1自适应 2 功能偏差10% 3功能偏差20% 4功能偏差30% 5功能偏差40% 6功能偏差50%
    public enum StreamDeviation
    {

        /// <summary>
        /// No member has the value 0; numbering starts at 1 with Adaptively, so a raw 0 cast to
        /// this enum matches no named member.
        /// </summary>
        [Name("Adaptively")]
        Adaptively = 1,
        [Name("Percent10")]
        Percent10 = 2,
        [Name("Percent20")]
        Percent20 = 3,
        [Name("Percent30")]
        Percent30 = 4,
        [Name("Percent40")]
        Percent40 = 5,
        [Name("Percent50")]
        Percent50 = 6
    }

    //0-无控制模块，1-空控制模块，2-1通道控制模块，3-3通道控制模块
    [Serializable]
    public enum TypeController
    {
        /// <summary>
        /// None is the only member here without a Name attribute.
        /// </summary>
        None = 0,
        [Name("EmptyChannel")]
        EmptyChannel = 1,
        [Name("OneChannel")]
        OneChannel = 2,
        [Name("ThreeChannel")]
        ThreeChannel = 3
    }

    public enum UPDATE_TYPE
    {
        // 以下类型为请求内核进行更新
        UPDATE_KERNEL = 0,            // 更新kernel.btf
        UPDATE_YUNTAI1 = 1             , // 更新Yuntai1.btf
        UPDATE_YUNTAI2 = 2             , // 更新Yuntai2.btf
        UPDATE_YUNTAI3 = 3             , // 更新Yuntai3.btf
        UPDATE_YUNTAI4 = 4             , // 更新Yuntai4.btf
        UPDATE_YUNTAI5 = 5             , // 更新Yuntai5.btf
        UPDATE_YUNTAI6 = 6             , // 更新Yuntai6.btf
        UPDATE_OCX = 7               , // 更新OCX
        UPDATE_WEBPAGE = 8             , // 更新webpage
        UPDATE_PATHFILE = 9            , // 更新指定路径的文件
        /// <summary>
        /// UPDATE_UDX jumps to 16, leaving the values 10 to 15 without a member.
        /// </summary>
        UPDATE_UDX = 16              , // 更新KIT
        // Names of other firmware-update versions.
        type_yunTai = 23,
        /// <summary>
        /// Implicit numbering continues from type_yunTai = 23, so this member is 24 and
        /// HH_UPDATE_DMN is 28.
        /// </summary>
        HH_UPDATE_UKEYREMOTER,
        HH_UPDATE_OS,
        HH_UPDATE_WEB,
        HH_UPDATE_APP,
        HH_UPDATE_DMN,
    }

    #endregion
}
