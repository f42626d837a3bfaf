using System;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// A player switched to Running or Waiting. A Waiting player names the time of the frame it waits
    /// to show (MaxValue when it has none) and how far that frame is ahead of the pool clock.
    /// </summary>
    public class SwitchPlayerModeEventArgs : EventArgs
    {
        public PlayerMode Mode { get; private set; }
        public long WaitingTicks { get; private set; }
        public DateTime WaitingFrameTime { get; private set; }
        public int PlayerId { get; set; }

        public SwitchPlayerModeEventArgs(PlayerMode mode) : this(mode, 0, DateTime.MaxValue) { }

        public SwitchPlayerModeEventArgs(PlayerMode mode, long waitingTicks, DateTime waitingFrameTime)
        {
            Mode = mode;
            WaitingTicks = waitingTicks;
            WaitingFrameTime = waitingFrameTime;
            PlayerId = -1;
        }
    }
}
