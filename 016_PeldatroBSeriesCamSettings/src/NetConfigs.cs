/*
 * Managed mirrors of the device's binary configuration and command records, laid out so the
 * interop marshaller can copy them to and from the bytes the device library reads and writes.
 * Field order, field sizes and the StructLayout packing together fix every offset, so reordering,
 * resizing or adding a field shifts everything after it. Fixed text and address buffers are
 * ByValArray fields, copied inline at their SizeConst length rather than as pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Network settings of the device (DVS_Parameter.sysNet). Addresses are IPv4 values as
    /// ToolsClass.IPtoInt returns them; names and passwords are fixed 33/17-byte buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NET_CONFIG
    {
        public UInt32 IPAddr;
        public UInt32 SubNetMask;
        public UInt32 GateWay;
        public UInt16 ComPortNo;
        public UInt16 WebPortNo;
        public UInt32 MultiCastIPAddr;
        public UInt16 MultiCastPortNo;
        /// <summary>
        /// Copied inline as exactly six bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] RT8139MAC;
        public byte DHCP;
        public byte PppoeOpen;
        public UInt32 PppoeIPAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] PppoeName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] PppoePass;
        public byte PppoeTimes;
        public UInt32 DdnsOpen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] DdnsName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] DdnsPass;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] DdnsIP;
        public UInt16 DdnsPortNo;
        public UInt16 DdnsMapWebPort;
        public UInt16 DdnsMapDataPort;
        public UInt32 DNSHostIP;
        public byte ConnectCenter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] ConnectCenterIP;
        public UInt16 ConnectCenterPort;
        public byte tcpSendInterval;
        public byte udpSendInterval;
        public UInt16 PacketMTU;
        public byte CaptureMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] CapturePort;
        /// <summary>
        /// DdnsIP2 is a 4-byte number, while DdnsIP above is a 33-byte buffer; the two are separate
        /// fields of different types.
        /// </summary>
        public UInt32 DdnsIP2;
        public UInt16 DdnsPortNo2;
        public byte domainSetState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] sysByname;
    }

    /// <summary>
    /// Packed, so ntpTimeZone starts at offset 1 and the record is 1 + 4 + 32 = 37 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NTP_CONFIG
    {
        public byte ntpOpen;
        public Int32 ntpTimeZone;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ntpHost;
    }

    /// <summary>
    /// E-mail notification settings; MotionMail and SensorMail hold one on/off byte per channel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MAIL_CONFIG
    {
        public byte MotionMailOpen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] MotionMail;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] SensorMail;
        public byte ProtocolType;
        public Int32 SmtpPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] FromMailAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] ToMailAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] SmtpServer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SmtpUser;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SmtpPassword;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] SubjectMail;
    }

    /// <summary>
    /// Audio settings of one channel; Type is the encoder (0, 1, 3 or 7 as the callers set it).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AUDIO_CONFIG
    {
        public byte Type;
        public byte OpenMicOrLineResver;
        public Int32 SampleBitrate;
        public Int32 Bitrate;
    }

    /// <summary>
    /// Reserve recording settings inside EXTINFO_CONFIG.
    /// </summary>
    public struct RECORD_CONFIG
    {
        public byte PackageTime;
        public byte OverWrite;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public CH_RECORD_CONFIG[] ChRecordCfg;
    }

    public struct RF_ALARM_CONFIG
    {
    }

    public struct NET_ALARM_CONFIG
    {
    }

    public struct MEDIA_SERVER
    {
    }

    public struct PICTURE_CONFIG
    {
    }

    /// <summary>
    /// Three Int32 fields, 12 bytes in all.
    /// </summary>
    public struct HH_OSD_CTRL_ST
    {
        public Int32 Show;
        public Int32 X;
        public Int32 Y;
    }

    /// <summary>
    /// Encoder settings of one stream (main or minor) in VIDEO_CONFIG_NEW.
    /// </summary>
    public struct HH_VENC_CTRL_ST
    {
        public Int32 Open;
        public Int32 EncType;
        public Int32 EncFormat;
        public Int32 Width;
        public Int32 Height;
        public Int32 KeyInterval;
        public Int32 Bitrate;
        public Int32 BitflowType;
        public Int32 Qulity;
        public float FrameRate;
        public Int32 Reserved;
    }

    /// <summary>
    /// Pan/tilt command; ExecNetClient sends the six fields as six bytes in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PAN_CTRL
    {
        public byte ChannelNo;
        public byte COMMNo;
        public byte PanType;
        public byte PanCmd;
        public byte Data1;
        public byte Data2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OUTPUT_CTRL
    {
        public byte ChannelNo;
        public byte Status;
    }

    /// <summary>
    /// Dome camera (B130) settings, kept in user data block 0x81.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HH_DOOM_CONFIG
    {
        public byte bIrisCtrl;
        public byte bMirror;
        public byte bBLC;
        public byte nBLCValue;
        public byte bAWB;
        public byte nAWBRed;
        public byte nAWBBlue;
        public byte bZoomSpeed;
        public byte bFocusManl;
        public byte bWDRMode;
        public byte bIRCFMode;
        public byte bIRLight;
        public byte nShutterPriValue;
        public byte nExposurePriValue;
        public byte nAGCPriValue;
        public byte nVideoHZ;
    }
}
