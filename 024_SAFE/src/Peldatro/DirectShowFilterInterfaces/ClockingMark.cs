using System;
using System.Runtime.InteropServices;

namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// The player's time point, passed by pointer to the file source filter. It is kept as ticks,
    /// which marshal on every runtime.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ClockingMark
    {
        private long ticks;

        public ClockingMark(DateTime value)
        {
            ticks = value.Ticks;
        }

        public DateTime value
        {
            get { return new DateTime(ticks); }
        }
    }
}
