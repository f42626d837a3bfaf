/*
 * Declares the native entry points of the player library: initialising it, switching audio on a
 * player port, and a talk player whose handle, got from TKInit, is passed to the other TK calls.
 */
using System;
using System.Runtime.InteropServices;
using WaveLib;

namespace Peldatro.BSeries.PlayerSDK
{
    /// <summary>
    /// Capture callback signature; native code holds the delegate, so the caller must keep it
    /// referenced while capture runs or it may be collected.
    /// </summary>
    public delegate int _HHTalkCBDelegate(IntPtr pBuffer, int nBufLen, int dwContext, IntPtr pContext);

    /// <summary>
    /// Entry points of the device maker's player library (HH5PLAYER_*), which is not part of
    /// this product; the talk functions capture and play the two-way audio.
    /// </summary>
    public static class wrapperPlayer
    {
        /// <summary>
        /// The library loads on first call; if it is absent, that call throws DllNotFoundException.
        /// </summary>
        private const string PlayerDll = "HH5PlayerSDK.dll";

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_InitSDK(IntPtr hWnd);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_SetAudio(ushort nPort, bool bEnable);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_TKInit(IntPtr hWnd, out IntPtr hTalkPlayer);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_TKRegCaptureDataCB(IntPtr hTalkPlayer, _HHTalkCBDelegate callback);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_TKStart(IntPtr hTalkPlayer, WaveFormat inFormat, WaveFormat outFormat);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_TKSendToPCData(IntPtr hTalkPlayer, IntPtr pData, int nDataLen);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_TKStop(IntPtr hTalkPlayer);

        [DllImport(PlayerDll)]
        public static extern int HH5PLAYER_TKRelease(IntPtr hTalkPlayer);
    }
}
