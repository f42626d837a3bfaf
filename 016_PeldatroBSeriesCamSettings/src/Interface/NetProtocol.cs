using System;
using System.Runtime.InteropServices;

namespace Peldatro.BSeries.Interface
{
    /// <summary>
    /// First block sent on every socket of the device protocol: flag 0x4567, socket kind and the
    /// login.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct _ACCEPT_HEAD
    {
        public UInt32 nFlag;
        public UInt32 nSockType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string szUserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string szUserPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string szDeviceName;

        public _ACCEPT_HEAD(string userName, string userPassword, string deviceName)
        {
            nFlag = 0;
            nSockType = 0;
            szUserName = userName;
            szUserPassword = userPassword;
            szDeviceName = deviceName;
        }
    }

    /// <summary>
    /// The device's answer to a talk socket: the audio format it sends and expects; null until
    /// it has come.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class _LOGON_TALK_INFO
    {
        public UInt32 nTalkAudioEncodeType;
        public UInt32 nTalkAudioChannels;
        public UInt32 nTalkAudioSamples;
    }

    /// <summary>
    /// The device's answer to a logon; the callers only skip over it.
    /// </summary>
    public struct _LOGON_SERVER_INFO
    {
    }

    /// <summary>
    /// Head of one part of a picture: the part's size and its place among the parts.
    /// </summary>
    public struct _NET_PIC_HEAD
    {
        public Int32 nBufferSize;
        public Int32 nPakcetNo;
        public Int32 nPakcetCount;
    }
}
