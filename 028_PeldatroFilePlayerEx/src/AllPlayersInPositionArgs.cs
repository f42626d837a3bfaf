using System;

namespace Peldatro.FilePlayerEx
{
    // сообщение всем плеерам установить указанную позицию видеопотока 
    public class AllPlayersInPositionArgs
    {
        /// <summary>
        /// Set only in the constructor, so the requested position cannot change after the message
        /// is created.
        /// </summary>
        public DateTime CurrentTimePosition { get; private set; }

        public AllPlayersInPositionArgs(DateTime timePosition)
        {
            CurrentTimePosition = timePosition;
        }
    }
}
