using System;
using System.Windows.Forms;

namespace Peldatro.DirectShow
{
    public delegate void GraphNotifyHandler();

    /// <summary>
    /// A hidden window for DirectShow graph notifications: graphs post their event message to
    /// controlHandle (IMediaEventEx.SetNotifyWindow), and each one raises GraphNotifyHandlers on
    /// the thread that created the filter.
    /// </summary>
    public class GraphMessageFilter : Control
    {
        private const int WM_GRAPHNOTIFY = 0x8001;

        public IntPtr controlHandle;

        public event GraphNotifyHandler GraphNotifyHandlers;

        public GraphMessageFilter()
        {
            // A control with no parent, so its window is never shown.
            controlHandle = Handle;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_GRAPHNOTIFY && GraphNotifyHandlers != null)
                GraphNotifyHandlers();
            base.WndProc(ref m);
        }
    }
}
