/*
 * Declares the managed side of a native network video SDK: fixed-layout structs passed to or
 * filled by native calls, plus the numeric codes those calls use for audio encoders, device models
 * and results. HH_SERVER_INFO embeds four HHAV_INFO records and a DVS_MACHINE_TYPE.
 * HHOPEN_CHANNEL_INFO carries a NET_PROTOCOL_TYPE and a delegate marshaled as a native function
 * pointer. The order, sizes and packing of the struct fields form the binary contract, so
 * reordering, resizing or retyping a field shifts every later offset the native side reads. The
 * enums give many values several alias names, so compare values, not names.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace VideoSource
{
    /// <summary>
    /// Pack = 1 removes padding. With seven uint fields the record is 28 bytes either way, and each
    /// of the four copies in HH_SERVER_INFO.avInformation takes that many bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct HHAV_INFO
    {
        public uint nVideoEncodeType;
        public uint nVideoHeight;
        public uint nVideoWidth;
        /// <summary>
        /// Held as a plain uint, so code that reads it against an enum such as HH_AUDIO_ENCODER
        /// must cast explicitly.
        /// </summary>
        public uint nAudioEncodeType;
        public uint nAudioChannels;
        public uint nAudioBits;
        public uint nAudioSamples;
    };

    /// <summary>
    /// Has no StructLayout attribute, so it gets the C# default for structs: sequential layout with
    /// natural alignment, unlike the packed HHAV_INFO it contains.
    /// </summary>
    public struct HH_SERVER_INFO
    {
        /// <summary>
        /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the offset of every
        /// later field depends on process bitness, and the native library must match it.
        /// </summary>
        public IntPtr hServer;
        /// <summary>
        /// Text is held in fixed-size byte buffers rather than strings, so the caller chooses the
        /// encoding and any terminator when copying in or out. Allocate each array with exactly
        /// SizeConst elements (129 here), because the marshaler rejects an embedded array of any
        /// other length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 129)]
        public byte[] szServerIP;
        public uint nServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] szDeviceName;
        public uint nDeviceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] szUserName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] szUserPassword;
        public int dwClientID;
        public CONNECT_STATUS logonStatus;
        public uint nVersion;
        public uint nLogonID;
        public uint nPriority;
        public uint nServerChannelNum;
        public uint nLanguageNo;
        /// <summary>
        /// DVS_MACHINE_TYPE is int-based, so this is 4 bytes on the native side. A code not
        /// declared in that enum still marshals, as an unnamed value.
        /// </summary>
        public DVS_MACHINE_TYPE nMachineType;
        /// <summary>
        /// A C# bool in a struct marshals by default as a 4-byte Win32 BOOL, where any nonzero
        /// value reads as true.
        /// </summary>
        public bool bPalStandard;
        public uint nMulticastAddr;
        public uint nMulticastPort;
        /// <summary>
        /// Four HHAV_INFO records (4 × 28 = 112 bytes) are copied inline rather than through a
        /// pointer, so the array must hold four elements when the struct is passed in.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public HHAV_INFO[] avInformation;
    };

    public struct HHOPEN_CHANNEL_INFO
    {
        public int dwClientID;
        public uint nOpenChannel;
        public NET_PROTOCOL_TYPE protocolType;
        /// <summary>
        /// The delegate becomes a native function pointer, and the native side holds only that
        /// pointer. Managed code must keep the delegate instance referenced while callbacks can
        /// still arrive, or the garbage collector may reclaim it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public ChannelStreamCallback funcStreamCallback;
        /// <summary>
        /// Carried as an opaque pointer; nothing in this struct interprets it.
        /// </summary>
        public IntPtr pCallbackContext;
    };
    /// <summary>
    /// These numbers differ from StreamFormat (G726 is 1 here and 6 there, AAC is 8 here and 9
    /// there), so translating between the two needs an explicit mapping, not a cast.
    /// </summary>
    public enum HH_AUDIO_ENCODER
    {
        HH_AENC_NONE = 0,
        HH_AENC_G726 = 1,
        HH_AENC_G722 = 2,
        HH_AENC_G711 = 3,
        HH_AENC_ADPCM = 4,
        HH_AENC_MP3 = 5,
        HH_AENC_PCM = 6,
        HH_AENC_G711U = 7,		// G711ulaw
        HH_AENC_AAC = 8
    }
    /// <summary>
    /// Most members carry explicit codes. A device reporting any other number still converts by
    /// cast and prints as that bare number.
    /// </summary>
    public enum DVS_MACHINE_TYPE
    {
        HH5001C = 0,			// 单通道Pal、Ntsc可选的无硬盘综合体设备
        HH5002H = 1,			// 双通道Pal、Ntsc可选的无硬盘综合体设备
        HH5001D = 2,			// 带Diskonchip的单通道Pal、Ntsc可选综合体设备
        HH5004C = 3,			// 四通道Pal、Ntsc可选综合体设备
        HH5104 = 4,				// 四通道Pal的、Ntsc可选无硬盘mpeg4压缩卡
        HH5108 = 5,				// 八通道Pal、Ntsc可选
        HH6104 = 6,				// 四通道Pal、Ntsc可选
        HH5200 = 0x10,			// DHSD-5200，制式通过配置文件设置
        HH5201 = 0x11,			//  5201DI ,run on TXXXXXC board
        /// <summary>
        /// Shares 0x11 with HH5201, so ToString on 0x11 returns one of the two names, and which one
        /// is not specified. The same holds for the two names on 0x2002.
        /// </summary>
        HH5201DI = 0x11,		// DSH-5201C,制式通过配置文件设置
        HH5201CI = 0x12,		// DSH-5201CI,制式通过配置文件设置
        HH5201MI = 0x13,		// DSH-5201MI,制式通过配置文件设置
        HH5201C = 0x20,			// 带DiskOnChip的单通道Mpeg4，制式通过配置文件设置
        HH5201D = 0x21,			// 带DiskOnChip的单通道Mpeg4，制式通过配置文件设置
        HH5202C = 0x22,			// 双通道Mpeg4，制式通过配置文件设置
        HH5202H = 0x23,			// 双通道Mpeg4，制式通过配置文件设置
        HH5204C = 0x24,			// 四通道Mpeg4，制式通过配置文件设置
        HH5204D = 0x25,			// 四通道Mpeg4，制式通过配置文件设置
        HH5301 = 0x30,			// HDS_5301制式通过配置文件设置
        HH5700 = 0x35,			// DVS, 独立显卡，制式通过配置文件设置
        HH9800CI = 0x40,		// DVS, 集成显卡，制式通过配置文件设置
        HH9800MIX = 0x42,		// DVS, 集成显卡，制式通过配置文件设置
        HH9800CIX = 0x43,		//DVS, 集成显卡，制式通过配置文件设置
        HH9800CIH = 0x44,		//DVS, 集成显卡，制式通过配置文件设置
        HH5801D = 0x46,			// 单通道mpeg4+D1解码 硬盘录像机
        HH5802D = 0x49,			// 双通道mpeg4+D1解码 硬盘录像机
        HH5804D = 0x4C,			// 四通道mpeg4+D1解码 硬盘录像机
        B1018_MachineType = 0x1000,	//B1018
        B1114_MachineType = 0x1100,	//B1114
        B1710_MachineType = 0x2002,	//B1710
        FullComplianceDeviceType = 0x2002,	//B1710
        B2710_MachineType = 0x2004,	//B2710
        B2720_MachineType = 0x2006,	//B2720
        B8554xIP2_MachineType = 0x2007,	//B8554x   
        B2250_MachineType = 0x2009,
        B5650_MachineType = 0x200A,
        DS05M_MachineType = 0x2102,	//DS-05M
        S03M_MachineType = 0x2105,	//S03M
        DS03M_MachineType = 0x2107,	//DS-03M
        DK103_MachineType = 0x2109,	//DK103
        B101S_MachineType = 0x210B,
        B1210DM_MachineType = 0x2201,
        B1710DM_MachineType = 0x2202,	//B1710DM
        B2710DM_MachineType = 0x2204,	//B2710DM
        B1710DR_MachineType = 0x2302,	//B1710DR
        B2710DR_MachineType = 0x2304,	//B2710DR
        B55_3_MachineType = 0x2503,        
        B8520_MachineType = 0x2505,	        
        B1210R_MachineType = 0x2701,	//B1210R
        B1710RV_MachineType = 0x2702,	//B1710RV
        B2710R_MachineType = 0x2704,	//B2710R
        B2720RV_MachineType = 0x2706,
        B2720RVZ_MachineType = 0x2708, //B2720RVZ
        B2710RV_MachineType = 0x270A,
        B2710RVZ_MachineType = 0x270C, //B2710RVZ
        B2720RZx_MachineType = 0x2808,
        B1710DV_MachineType = 0x2902,	//B1710DV
        B2720DV_MachineType = 0x2906,	//B2720DV
        B2720DVZ_MachineType = 0x2908,        //B2720DVZ
        CD300_MachineType = 0x8A01,
        CD320_MachineType = 0x8A03,
        CD400_MachineType = 0x8201,
        CD630_MachineType = 0x8701,
        /// <summary>
        /// unchecked reinterprets the bit pattern 0x80000000 as int.MinValue, since that literal
        /// exceeds the positive range of int and would not compile as a checked constant.
        /// </summary>
        unknown = unchecked((int)0x80000000),
        DVS_MACHINE_TYPE_B900_BEGIN = 0x400,
        /// <summary>
        /// Members after this one have no explicit value and count up from here:
        /// DVS_MACHINE_512_720P is 0x3001, DVS_MACHINE_TYPE_53 is 0x3002, and so on to NT883DB at
        /// 0x302B. Inserting or reordering a name below therefore changes the code of every name
        /// after it.
        /// </summary>
        DVS_MACHINE_SERIAL_NUMBER = 0x3000,
        DVS_MACHINE_512_720P,
        DVS_MACHINE_TYPE_53,
        DVS_MACHINE_TYPE_B441,
        DVS_MODEL_SPEED_DOMECAM30,
        DVS_MODEL_HD264_DECODER53,
        DVS_B6010,
        BIO_CERTIFICATEINFO,
        MACHINE_IP_PHOTO,
        MACHINE_KZ_SERIALS,
        MACHINE_KZ_D100_1200,
        MACHINE_D100_1200_CO,
        MACHINE_KZ_B900,
        BRT1103HD,
        BRT1200H,
        BRT1200HD,
        BRTINTERCOM,
        BRTIPSDK,
        BRTMODEL6,
        BRTSERVER,
        NT10B900CA,
        NT10F450F,
        NT100MP,
        NT14B900,
        NT17F470,
        NT22101,
        NT27B900F,
        NT27SF470F,
        NT283R,
        NT296MP,
        NT30B900DV,
        NT30B900MV,
        NT30B900RV,
        NT31B900DV,
        NT31B900RV,
        NT31B900RVF,
        NT321309,
        NT37B900DMMV,
        NT40B900TN,
        NT64,
        NT66F470,
        NT67F470,
        NT68F470,
        NT883DB,
    };
    /// <summary>
    /// Codes run 0–19, 100–119, 996–999 and 1006. The twelve names after HHERR_NETOPEN_FILE_END
    /// count on from it, 1007 through 1018.
    /// </summary>
    public enum HHERR_CODE
    {
        HHERR_SUCCESS = 0,
        HHERR_FAILURE = 1,
        HHERR_REFUSE_REQ = 2,
        HHERR_USER_FULL = 3,
        HHERR_PREVIEW_FULL = 4,
        HHERR_TASK_FULL = 5,
        HHERR_CHANNEL_NOT_EXIST = 6,
        HHERR_DEVICE_NAME = 7,
        HHERR_IS_TALKING = 8,
        HHERR_QUEUE_FAILUE = 9,
        HHERR_USER_PASSWORD = 10,
        HHERR_SHARE_SOCKET = 11,
        HHERR_RELAY_NOT_OPEN = 12,
        HHERR_RELAY_MULTI_PORT = 13,
        HHERR_VIEWPUSH_CHANNEL_USING = 14,
        HHERR_VIEWPUSH_DECODE_TYPE = 15,
        HHERR_AUTO_LINK_FAILURE = 16,
        HHERR_NOT_LOGON = 17,
        HHERR_IS_SETTING = 18,
        HHERR_COMMAND_FAILURE = 19,
        HHERR_INVALID_PARAMETER = 100,
        HHERR_LOGON_FAILURE = 101,
        HHERR_TIME_OUT = 102,
        HHERR_SOCKET_ERR = 103,
        HHERR_NOT_LINKSERVER = 104,
        HHERR_BUFFER_EXTCEED_LIMIT = 105,
        HHERR_LOW_PRIORITY = 106,
        HHERR_BUFFER_SMALL = 107,
        HHERR_IS_BUSY = 108,
        HHERR_UPDATE_FILE = 109,
        HHERR_UPDATE_UNMATCH = 110,
        HHERR_PORT_INUSE = 111,
        HHERR_RELAY_DEVICE_EXIST = 112,
        HHERR_CONNECT_REFUSED = 113,
        HHERR_PROT_NOT_SURPPORT = 114,
        HHERR_FILE_OPEN_ERR = 115,
        HHERR_FILE_SEEK_ERR = 116,
        HHERR_FILE_WRITE_ERR = 117,
        HHERR_FILE_READ_ERR = 118,
        HHERR_FILE_CLOSING = 119,
        HHERR_DISCONNECT = 996,
        HHERR_UNDER_CENTRAL_CONNECTION_FAILED = 997,
        HHERR_CONNECTION_FAILED = 998,
        HHERR_ABNORMAL = 999,
        HHERR_NETOPEN_FILE_END = 1006,
        /// <summary>
        /// First implicit value, 1007. Adding a name in this run shifts the ones below it.
        /// </summary>
        HHERR_CTLMOTOR_CANNOT_MOVE,
        HHERR_DRV_CHECK_UUID00,
        HHERR_CLI_VNAME00,
        HHNET_UNKNOW_PRODUCT,
        HHNET_ERROR_ALREADY_PREVIEW,
        NOT_CONNECTED_BECAUSE_CONNECTING,
        FROM_CONNECT_WAS_UPDATE,
        CONNECTION_IP_ADDRESS_INCORRECT,
        ERR_CODE_FAILED_SET_OUTPUT_PIN_STATE,
        ERR_CODE_RECORDER_IS_USED,
        ERR_CODE_INVALID_COORDINATES_INFOMATION,
        ERR_CODE_INVALID_IO_SETTINGS,
        /// <summary>
        /// From here every name is an alias of an earlier code and adds no new value. Converting a
        /// code to text gives an unspecified one of its names, so test results as numbers or
        /// against HHERR_SUCCESS.
        /// </summary>
        __NULL = HHERR_SUCCESS,
        HHERR_NOERROR = HHERR_SUCCESS, HHERR_NONE = HHERR_SUCCESS, NO_ERROR = HHERR_SUCCESS,
        HHERR_OK = HHERR_SUCCESS, HERR_NOERROR = HHERR_SUCCESS, HERR_OK = HHERR_SUCCESS,
        HHNET_NO_ERROR = HHERR_SUCCESS, HH_SDK_SUCCESS = HHERR_SUCCESS,
        OPERATION_COMPLETED = HHERR_SUCCESS, HH_SUCCESS = HHERR_SUCCESS, ERR_NOERROR = HHERR_SUCCESS,
        NOERROR = HHERR_SUCCESS, SUCCEED = HHERR_SUCCESS, HHNETERR_0 = HHERR_SUCCESS,
        ERR_OK = HHERR_SUCCESS, OK = HHERR_SUCCESS,
        SUCCESS = HHERR_SUCCESS, SET_SUCCESSFUL = HHERR_SUCCESS,
        GET_SUCCESSFUL = HHERR_SUCCESS, HH_ERR_NONE = HHERR_SUCCESS, HHERR_NOERR = HHERR_SUCCESS,
        LH_OK = HHERR_SUCCESS, HH_ERRCODE_OK = HHERR_SUCCESS,
        ERR_NONE = HHERR_SUCCESS, FROM_CONNECT_SUCCESS = HHERR_SUCCESS,
        /// <summary>
        /// FROM_CONNECT_ALREADY_CONNECTED and CONNECTED are both 0, so a test for success also
        /// accepts an already-connected result.
        /// </summary>
        FROM_CONNECT_ALREADY_CONNECTED = HHERR_SUCCESS, CONNECTED = HHERR_SUCCESS,
        HHERR_FAIL = HHERR_FAILURE,
        HH_FAILED = HHERR_FAILURE, HH_ERRCODE_FAILED = HHERR_FAILURE,
        ERR_FAIL = HHERR_FAILURE, __FAIL = HHERR_FAILURE, ERR = HHERR_FAILURE, ERROR = HHERR_FAILURE,
        SET_FAILURE = HHERR_FAILURE, HHERR_FAULT = HHERR_FAILURE, ErrorUnkn = HHERR_FAILURE,
        HHERR_BAD_EXECUTE = HHERR_FAILURE,
        HHERR_EXCEPTION = HHERR_FAILURE, EXC_ERROR = HHERR_FAILURE,
        HHERR_SYSTEM_ERROR = HHERR_FAILURE,
        /// <summary>
        /// Channel-range errors fold into HHERR_CHANNEL_NOT_EXIST (6), and password or permission
        /// failures fold into HHERR_USER_PASSWORD (10).
        /// </summary>
        CHANNEL_INDEX_OUT_OF_RANGE = HHERR_CHANNEL_NOT_EXIST,
        HHNETERR_10 = HHERR_USER_PASSWORD,
        CAC_PASSWORD_INCORRECT_OR_NOT_ENOUGHT_PERMISSIONS_ERR = HHERR_USER_PASSWORD,
        PARAM_ERROR = HHERR_INVALID_PARAMETER, HHERR_PARAMISERROR = HHERR_INVALID_PARAMETER,
        HHERR_ARGUMENT_INVALID = HHERR_INVALID_PARAMETER, HHNET_HHNOPPARAM = HHERR_INVALID_PARAMETER,
        SET_PARAM_ERROR = HHERR_INVALID_PARAMETER, GET_PARAM_ERROR = HHERR_INVALID_PARAMETER,
        HHERR_LOGIN = HHERR_LOGON_FAILURE,
        HHERR_TIMEOUT = HHERR_TIME_OUT,
        HHERR_NORESPONSE = HHERR_TIME_OUT,
        HHERR_SOCKETCONNECT = HHERR_SOCKET_ERR, HHERR_NET_SOCKET_INNER_ERR = HHERR_SOCKET_ERR,
        HHERR_NETWORK_EXCEPTION = HHERR_SOCKET_ERR,
        HHERR_NOCONNECTION = HHERR_NOT_LINKSERVER,
        CONNECTION_ERROR = HHERR_NOT_LINKSERVER,
        DevBusy = HHERR_IS_BUSY, HHNET_ERROR_DEV_BUSY = HHERR_IS_BUSY,
        HERR_DEVICE_BUSY = HHERR_IS_BUSY,
        HHERR_NOT_IMPLEMENTED = HHERR_PROT_NOT_SURPPORT, HHERR_NOFUNC = HHERR_PROT_NOT_SURPPORT,
        HHERR_OPENRECINFO_FALL = HHERR_FILE_OPEN_ERR,
        HHERR_FILE_SEEKOFF = HHERR_FILE_SEEK_ERR,
        HHERR_CONNBROK = HHERR_DISCONNECT,
        HHERR_CLOSECONNECT = HHERR_DISCONNECT,
        HHNET_ERROR_OPENDEVICE = HHERR_CONNECTION_FAILED,
    };

}
