/*
 * Declares the native network client library's entry points: start-up and cleanup, device
 * discovery, logon, live channels, configuration read and write, update, two-way talk, recording
 * search and remote file playback. Every call returns an HHERR_CODE instead of throwing, so
 * callers must check it. Handles come back as out IntPtr values and go back in to the matching
 * close, stop or logoff call. Text arguments are raw IntPtr pointers the caller allocates and
 * frees, and delegate arguments become native callbacks.
 */
using System;
using System.Runtime.InteropServices;
using Peldatro.ApplicationEnviroment;
using VideoSource;

namespace Peldatro.BSeries.CamSettings
{
    public delegate int TalkStreamCallback(IntPtr hOpenChannel, IntPtr pTalkData, uint nTalkDataLen, IntPtr pContext);

    public delegate int CBServerFind(IntPtr pServerInfo);

    /// <summary>
    /// Entry points of the device maker's network client library (HHNET_*), which is not part of
    /// this product. Where the library is missing every call throws DllNotFoundException.
    /// </summary>
    public class wrapperNetClient
    {
        /// <summary>
        /// Every entry point loads from this one library name with the default DllImport settings:
        /// the platform calling convention and the ANSI character set.
        /// </summary>
        private const string NetClientDll = "HHNetClient.dll";

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_Startup(IntPtr hNotifyWnd, uint nCommandID, uint nReserved, bool bReserved1, bool bReserved2, IntPtr pLocalIP);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_Cleanup();

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_MessageCallback(MessageNotifyCallback pCallback);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_SearchAllServer(uint nTimeWait, CBServerFind CallBackServerFind);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_LogonServer(IntPtr pServerIP, ushort wServerPort, IntPtr pDeviceName, IntPtr pUserName,
            IntPtr pUserPassword, int dwClientID, out IntPtr hLogonServer, IntPtr hNotifyWindow);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_LogoffServer(IntPtr hServer);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_ReadServerInfo(IntPtr hServer, IntPtr pServerInfo);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_OpenChannel(IntPtr pServerIP, ushort wServerPort, IntPtr pDeviceName, IntPtr pUserName,
            IntPtr pUserPassword, IntPtr pOpenInfo, out IntPtr hOpenChannel, IntPtr hNotifyWindow);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_CloseChannel(IntPtr hOpenChannel);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_ReadChannelInfo(IntPtr hOpenChannel, out HH_CHANNEL_INFO channelInfo);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_GetServerConfig(IntPtr hServer, int nConfigCommand, IntPtr pConfigBuf, IntPtr pConfigBufSize, IntPtr pAppend);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_SetServerConfig(IntPtr hServer, uint nConfigCommand, IntPtr pConfigBuf, uint nConfigBufSize, uint dwAppend);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_Update(IntPtr hServer, uint nUpdateCommand, IntPtr pFilePath);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_TalkRequsest(IntPtr pServerIP, ushort wServerPort, IntPtr pDeviceName, IntPtr pUserName,
            IntPtr pUserPassword, TalkStreamCallback callback, IntPtr pContext, out IntPtr hTalk, IntPtr hNotifyWindow);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_TalkReadInfo(IntPtr hTalk, ref HH_TALK_INFO talkInfo);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_TalkSend(IntPtr hTalk, IntPtr pTalkData, uint nDataLen);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_TalkStop(IntPtr hTalk);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_OpenSearchRecInfo(IntPtr pServerIP, ushort wServerPort, IntPtr pUserName, IntPtr pUserPassword, out IntPtr hSearch);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_OpenSearchRecInfoEx(IntPtr pServerIP, ushort wServerPort, IntPtr pUserName, IntPtr pUserPassword,
            out IntPtr hSearch, out uint bSupportNew);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_SearchRecFile(IntPtr hSearch, IntPtr pSearchRecFile);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_SearchRecFileEX(IntPtr hSearch, IntPtr pSearchRecFile);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_CloseSearchRecInfo(IntPtr hSearch);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_OpenFile(IntPtr pServerIP, ushort wServerPort, IntPtr pDeviceName, IntPtr pUserName,
            IntPtr pUserPassword, IntPtr pOpenInfo, out IntPtr hFile);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_OpenFileEx(IntPtr pServerIP, ushort wServerPort, IntPtr pDeviceName, IntPtr pUserName,
            IntPtr pUserPassword, IntPtr pOpenInfo, out IntPtr hFile);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_CloseFile(IntPtr hFile);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_ReadFile(IntPtr hFile, uint count, uint size, IntPtr pBuffer, out uint readCount);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_SeekFile(IntPtr hFile, int offset, int origin);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_TellFile(IntPtr hFile, out int pos);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_EofFile(IntPtr hFile, out int isEnd);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_ReadFirstFrame(IntPtr hFile, IntPtr pBuffer, out uint validSize, out int unreadSize);

        [DllImport(NetClientDll)]
        public static extern HHERR_CODE HHNET_ReadNextFrame(IntPtr hFile, IntPtr pBuffer, out uint validSize, out int unreadSize);
    }
}
