using System;
using System.Runtime.InteropServices;

namespace VideoSource
{
    /// <summary>
    /// Called by the device SDK for each frame of an open channel.
    /// </summary>
    public delegate int ChannelStreamCallback(IntPtr hOpenChannel, IntPtr pStreamData, int dwClientID, IntPtr pContext,
        ENCODE_VIDEO_TYPE encodeVideoType, IntPtr pAVInfo);

    /// <summary>
    /// Logon state in HH_SERVER_INFO, as the SDK reports it.
    /// </summary>
    public enum CONNECT_STATUS
    {
    }

    /// <summary>
    /// Video and audio encodings of the old file head and channel info. The file head keeps
    /// H264 video as 16..30; an audio encoding is (major type &lt;&lt; 8) | minor type.
    /// </summary>
    public enum ENCODE_VIDEO_TYPE
    {
        EV_TD5736_D1_PAL = 1,
        EV_TD5736_D1_NTSC,
        EV_TD5736_CIF_PAL,
        EV_TD5736_704_576,
        EV_TD5736_704_480,
        EV_DSP_QCIF_PAL,
        EV_H264_D1_PAL = 16,
        EV_H264_D1_NTSC,
        EV_H264_CIF_PAL,
        EV_H264_CIF_NTSC,
        EA_G711A_S16B16C1 = 0x0101,
        EA_G711MU_S16B16C1,
        EA_ADPCM_S16B16C1,
        EA_G722_S16B16C1,
        EA_G726_S16B16C1,
        NET_DVR_ENCODE_VIDEO_NONE = 0x1000,
        NET_DVR_ENCODE_VIDEO_MPEG4,
        NET_DVR_ENCODE_VIDEO_H264,
        NET_DVR_ENCODE_VIDEO_JPEG,
    }

    /// <summary>
    /// Video encoder of the extended frame head; numbered like VideoFormat.
    /// </summary>
    public enum HH_VIDEO_ENCODER
    {
        HH_VENC_NONE = 0,
        HH_VENC_H264 = 1,
        HH_VENC_MPEG = 2,
        HH_VENC_MJPEG_QCIF = 3,
        HH_VENC_MJPEG_CIF = 4,
        HH_VENC_HEVC = 5,
    }

    /// <summary>
    /// streamFlag of a frame head: the constant.FRAME_FLAG_* values.
    /// </summary>
    public enum STREAM_TYPE
    {
        STREAM_B_FRAME = constant.FRAME_FLAG_VP,
        STREAM_VIDEO_MAIN = constant.FRAME_FLAG_VIA,
        STREAM_AUDIO = constant.FRAME_FLAG_A,
        STREAM_VIDEO_SUB = constant.FRAME_FLAG_VI,
        HZ_VIDEO_FRAME_P = STREAM_B_FRAME,
        HZ_AUDIO_FRAME_G711U = STREAM_AUDIO,
        HZ_VIDEO_FRAME_I = STREAM_VIDEO_SUB,
    }

    /// <summary>
    /// streamFlag values of HV_FRAME_HEAD, a byte.
    /// </summary>
    public static class FRAME_TYPE
    {
        public const byte FRAME_FLAG_PREVIEW = constant.FRAME_FLAG_VP;
        public const byte FRAME_FLAG_AUDIO = constant.FRAME_FLAG_A;
        public const byte FRAME_FLAG_I = constant.FRAME_FLAG_VI;
    }

    /// <summary>
    /// Alarm state reported by a device: the time of the report, one bit per channel for motion
    /// and sensor alarms, and the state of each sensor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ALARM_STATUS_OUTPUT
    {
        public byte year;
        public byte month;
        public byte day;
        public byte week;
        public byte hour;
        public byte minute;
        public byte second;
        public byte statusMotionAlarm;
        public byte statusSensorAlarm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = constant.MAX_SENSOR_NUM)]
        public byte[] SensorAlarmRec;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = constant.MAX_VIDEO_NUM)]
        public byte[] MotionAlarmRec;
    }

    public struct ALARM_MSG_NOTIFY
    {
        public IntPtr hLogonServer;
        public uint dwClientID;
        public uint dwServerIP;
        public uint dwServerPort;
        public ALARM_STATUS_OUTPUT alarmStatus;
    }
}
