using System;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Hotkeys of the program windows (EvbeVex main window and messages, file player).
    /// </summary>
    public enum ShorticutKeys
    {
        F1,
        MagScalePlus,
        MagScaleMinus,
        FilePlayer_RootFolder,
        FilePlayer_Date,
        FilePlayer_TimeIntBegin,
        FilePlayer_TimeIntEnd,
        FilePlayer_Camera,
        FilePlayer_Channel,
        FilePlayer_FileList,
        FilePlayer_Update,
        FilePlayer_ListKeyRus,
        FilePlayer_ListKeyEng,
        Play_Start,
        Play_Enter,
        Play_Pause,
        Play_Stop,
        Play_Exit,
        Play_Exit2,
        Volume_Increase,
        Volume_Decrease,
        Volume_MouseUp,
        Volume_MouseDown,
        Rewind_FrameStepBack,
        Rewind_FrameStepBack_MouseUp,
        Forward_FrameStep,
        Forward_FrameStep_MouseUp
    }

    /// <summary>
    /// Message callback of the B-series network SDK (HHNET_MessageCallback): message code and its data.
    /// </summary>
    public delegate int MessageNotifyCallback(IntPtr wParam, IntPtr lParam);
}
