/*
 * Wraps Windows shell controls for a locked-down session: it hides and shows the taskbar, keeps a
 * hidden task manager running, kills the task manager, and logs off. Each public method first
 * checks for the Win32NT platform and does nothing elsewhere. The window methods share
 * SetWindowVisible, which only toggles visibility.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Peldatro.Security
{
    /// <summary>
    /// Оболочка Windows в монопольном режиме: панель задач, диспетчер задач, выход из сеанса.
    /// Вне Windows ничего не делает.
    /// </summary>
    public static class ProcessTools
    {
        private const string taskManagerName = "taskmgr";

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

        [DllImport("user32.dll")]
        private static extern bool ExitWindowsEx(uint flags, uint reason);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static void SetWindowVisible(IntPtr hWnd, bool visible)
        {
            // A zero handle, meaning the window was not found, is skipped. The flags keep
            // position, size and Z order, so only visibility changes.
            if (hWnd != IntPtr.Zero)
                SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOZORDER |
                    (visible ? SetWindowPosFlags.SWP_SHOWWINDOW : SetWindowPosFlags.SWP_HIDEWINDOW));
        }

        public static void HideTaskBar()
        {
            if (IsWindows)
                SetWindowVisible(FindWindow("Shell_TrayWnd", null), false);
        }

        public static void ShowTaskBar()
        {
            if (IsWindows)
                SetWindowVisible(FindWindow("Shell_TrayWnd", null), true);
        }

        /// <summary>
        /// Запускает диспетчер задач со скрытым окном: его единственный экземпляр уже открыт и не виден.
        /// </summary>
        public static void HideTaskManager()
        {
            // Nothing is started if any task manager process already exists. This keeps a single
            // instance.
            if (!IsWindows || Process.GetProcessesByName(taskManagerName).Length != 0)
                return;
            Process process = Process.Start(new ProcessStartInfo(taskManagerName + ".exe") { WindowStyle = ProcessWindowStyle.Hidden });
            // The process waits up to 5 s until it is idle, then Refresh re-reads it so
            // MainWindowHandle reflects the window created after the start.
            process.WaitForInputIdle(5000);
            process.Refresh();
            SetWindowVisible(process.MainWindowHandle, false);
        }

        public static void KillTaskManager()
        {
            if (!IsWindows)
                return;
            // Every running instance is killed, including the hidden one that HideTaskManager
            // started.
            foreach (Process process in Process.GetProcessesByName(taskManagerName))
                process.Kill();
        }

        public static void LogOffWindows()
        {
            if (IsWindows)
                ExitWindowsEx(0 /* EWX_LOGOFF */, 0);
        }
    }
}
