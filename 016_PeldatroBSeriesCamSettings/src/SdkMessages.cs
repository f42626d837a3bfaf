using System;
using System.Runtime.InteropServices;
using VideoSource;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Alarm state of the newer SDK: the same time fields as ALARM_STATUS_OUTPUT, with a 32-bit
    /// channel mask per alarm kind.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ALARM_STATUS_OUTPUT_NEW
    {
        public byte year;
        public byte month;
        public byte day;
        public byte week;
        public byte hour;
        public byte minute;
        public byte second;
        public UInt32 statusMotionAlarm;
        public UInt32 statusSensorAlarm;

        /// <summary>
        /// The old format keeps channels 1 to 8 of each mask.
        /// </summary>
        public ALARM_STATUS_OUTPUT ConvertToAlarmStatusOutput()
        {
            ALARM_STATUS_OUTPUT result = new ALARM_STATUS_OUTPUT();
            result.year = year;
            result.month = month;
            result.day = day;
            result.week = week;
            result.hour = hour;
            result.minute = minute;
            result.second = second;
            result.statusMotionAlarm = (byte)(statusMotionAlarm & 0xFF);
            result.statusSensorAlarm = (byte)(statusSensorAlarm & 0xFF);
            return result;
        }
    }

    /// <summary>
    /// Progress of a firmware upload; dwPercent also carries the device's marker codes (-1, 16,
    /// 17, 95, 100, 180).
    /// </summary>
    public struct HH_PERCENT_NOTIFY
    {
        public IntPtr hLogon;
        public UInt32 dwClientID;
        public Int32 dwPercent;
    }

    public struct HH_CHANNEL_INFO
    {
        public IntPtr hServer;
        public IntPtr hOpenChannel;
        public UInt32 nOpenChannelNo;
        public UInt32 dwClientID;
        public ENCODE_VIDEO_TYPE encodeVideoType;
        public HHAV_INFO avInformation;
    }

    public struct HH_TALK_INFO
    {
        public UInt32 nAudioEncodeType;
        public UInt32 nAudioChannels;
        public UInt32 nAudioSamples;
        public UInt32 nMachineType;
    }

    /// <summary>
    /// Extended frame headers after HV_FRAME_HEAD; valid only when both markers match (the
    /// values of b900Constant.HH_EXT_HEAD_FLAG/HH_EXT_TAIL_FLAG in 024).
    /// </summary>
    public struct _EXT_FRAME_VIDEO_HEAD
    {
        public UInt32 nStartFlag;
        public UInt16 nVer;
        public UInt16 nLength;
        public EXT_FRAME_VIDEO szFrameInfo;
        public UInt32 nTimestamp;
        public UInt32 nEndFlag;

        public bool CheckExtFlag()
        {
            return nStartFlag == 0x06070809 && nEndFlag == 0x0A0B0C0D;
        }
    }

    public struct _EXT_FRAME_AUDIO_HEAD
    {
        public UInt32 nStartFlag;
        public UInt16 nVer;
        public UInt16 nLength;
        public EXT_FRAME_AUDIO szFrameInfo;
        public UInt32 nTimestamp;
        public UInt32 nEndFlag;

        public bool CheckExtFlag()
        {
            return nStartFlag == 0x06070809 && nEndFlag == 0x0A0B0C0D;
        }
    }
}
