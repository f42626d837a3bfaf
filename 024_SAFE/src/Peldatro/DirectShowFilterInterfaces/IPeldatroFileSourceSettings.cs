using System;

namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// What the player sets on the file source filter: the playlist (a PlaybackFileList) and the
    /// clocking mark (a ClockingMark), each by pointer. Both return 0 on success.
    /// </summary>
    public interface IPeldatroFileSourceSettings
    {
        int SetPlayFiles(IntPtr ptrPlayFiles);
        int SetClockingMark(IntPtr ptrClockingMark);
    }
}
