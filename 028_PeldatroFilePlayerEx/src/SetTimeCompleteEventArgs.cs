using System;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// A seek ended: the requested time and the time of the frame found (MaxValue when none).
    /// </summary>
    public class SetTimeCompleteEventArgs : EventArgs
    {
        public DateTime SetTimePosition { get; private set; }
        public DateTime ActualTimePosition { get; private set; }

        public SetTimeCompleteEventArgs(DateTime setTimePosition, DateTime actualTimePosition)
        {
            SetTimePosition = setTimePosition;
            ActualTimePosition = actualTimePosition;
        }
    }
}
