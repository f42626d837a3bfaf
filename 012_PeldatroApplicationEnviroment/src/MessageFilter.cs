using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Handles a hotkey; true when it was used, so that the key goes no further.
    /// </summary>
    public delegate bool ShorticutPressed(ShorticutKeys key);

    /// <summary>
    /// The application's message filter: turns key presses and releases into ShorticutKeys and
    /// hands them to the windows subscribed to ShorticutPressedEvent.
    /// </summary>
    public class MessageFilter : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;

        public static readonly MessageFilter instance = new MessageFilter();
        public static event ShorticutPressed ShorticutPressedEvent;

        private static readonly Dictionary<Keys, ShorticutKeys> keyDown = new Dictionary<Keys, ShorticutKeys>
        {
            { Keys.F1, ShorticutKeys.F1 },
            { Keys.Add, ShorticutKeys.MagScalePlus },
            { Keys.Subtract, ShorticutKeys.MagScaleMinus },
            { Keys.F5, ShorticutKeys.FilePlayer_Update },
            { Keys.Enter, ShorticutKeys.Play_Enter },
            { Keys.Escape, ShorticutKeys.Play_Exit },
            { Keys.Up, ShorticutKeys.Volume_Increase },
            { Keys.Down, ShorticutKeys.Volume_Decrease },
            { Keys.Left, ShorticutKeys.Rewind_FrameStepBack },
            { Keys.Right, ShorticutKeys.Forward_FrameStep }
        };

        private static readonly Dictionary<Keys, ShorticutKeys> keyUp = new Dictionary<Keys, ShorticutKeys>
        {
            { Keys.Up, ShorticutKeys.Volume_MouseUp },
            { Keys.Down, ShorticutKeys.Volume_MouseUp },
            { Keys.Left, ShorticutKeys.Rewind_FrameStepBack_MouseUp },
            { Keys.Right, ShorticutKeys.Forward_FrameStep_MouseUp }
        };

        public bool PreFilterMessage(ref Message m)
        {
            Dictionary<Keys, ShorticutKeys> map = m.Msg == WM_KEYDOWN ? keyDown : m.Msg == WM_KEYUP ? keyUp : null;
            ShorticutKeys key;
            if (map == null || !map.TryGetValue((Keys)(int)m.WParam, out key))
                return false;
            return Raise(key);
        }

        /// <summary>Offers the key to each subscriber until one uses it.</summary>
        private static bool Raise(ShorticutKeys key)
        {
            ShorticutPressed handlers = ShorticutPressedEvent;
            if (handlers == null)
                return false;
            foreach (ShorticutPressed handler in handlers.GetInvocationList())
                if (handler(key))
                    return true;
            return false;
        }
    }
}
