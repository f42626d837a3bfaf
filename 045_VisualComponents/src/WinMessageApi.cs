using System;
using System.Runtime.InteropServices;

namespace VisualComponents
{
    /// <summary>
    /// Posts window messages; the transparent controls use it to pass mouse actions to their parent.
    /// </summary>
    internal static class WinMessageApi
    {
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);
    }
}
