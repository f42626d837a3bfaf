using System;

namespace Peldatro.FilePlayerEx
{
    //сообщение из плеера всем плеерам - переключиться в указанный режим рядом с указанной позицией
    public class AllPlayersSwitchPlayerModeArgs
    {
        /// <summary>
        /// The only constructor always overwrites this default, so a new instance never exposes
        /// DateTime.MaxValue.
        /// </summary>
        DateTime nearPosition = DateTime.MaxValue;

        /// <summary>
        /// Both properties stay writable after construction, so any holder of this instance can
        /// change them.
        /// </summary>
        public DateTime NearPosition
        {
            get { return nearPosition; }
            set { nearPosition = value; }
        }

        PlayerMode mode;

        public PlayerMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public AllPlayersSwitchPlayerModeArgs(DateTime position, PlayerMode mode)
        {
            nearPosition = position;
            this.mode = mode;
        }
    }
}
