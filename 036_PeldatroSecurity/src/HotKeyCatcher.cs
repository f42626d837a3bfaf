/*
 * Installs a global low-level keyboard hook that swallows the key-downs matching a list of
 * forbidden combinations. AllowAllButUnallowed replaces the list and installs the hook once.
 * StopCathHotKey removes it. HookProc compares every key-down with the list. The hook handle and
 * the list are static state shared by these three methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Peldatro.Security
{
    /// <summary>
    /// Сочетание клавиш: модификаторы, клавиша и нажата ли клавиша Windows.
    /// </summary>
    public class HotKey
    {
        /// <summary>
        /// Modifier holds only the flags HookProc builds: Shift, Control and Alt, combined with OR.
        /// </summary>
        public readonly Keys Modifier;
        public readonly Keys Pressed;
        public readonly bool WinPressed;

        public HotKey(Keys modifier, Keys pressed, bool winPressed)
        {
            Modifier = modifier;
            Pressed = pressed;
            WinPressed = winPressed;
        }
    }

    /// <summary>
    /// Глобальный перехват клавиатуры (WH_KEYBOARD_LL): запрещённые сочетания не доходят до системы.
    /// Вне Windows ничего не делает.
    /// </summary>
    public static class HotKeyCatcher
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc proc, IntPtr hMod, uint threadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(Keys key);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string moduleName);

        // the delegate is kept here so that the collector does not take it while the hook lives
        private static readonly LowLevelKeyboardProc hookProc = HookProc;
        private static IntPtr hook = IntPtr.Zero;
        private static List<HotKey> unallowedKeys = new List<HotKey>();

        public static void AllowAllButUnallowed(List<HotKey> unallowed)
        {
            // The list is replaced on every call, even when the hook is already installed, so a
            // later call changes which combinations are blocked.
            unallowedKeys = unallowed;
            if (hook == IntPtr.Zero && Environment.OSVersion.Platform == PlatformID.Win32NT)
                hook = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(null), 0);
        }

        public static void StopCathHotKey()
        {
            if (hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook);
                // Resetting the handle lets a later AllowAllButUnallowed call install the hook
                // again.
                hook = IntPtr.Zero;
            }
        }

        private static bool IsDown(Keys key)
        {
            // The high bit of GetAsyncKeyState means the key is down at this moment.
            return (GetAsyncKeyState(key) & 0x8000) != 0;
        }

        private static IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Only key-down and system key-down messages are checked, so key-ups and Alt
            // combinations reported as system keys both reach the comparison as appropriate. A
            // negative nCode must be passed on untouched.
            if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
            {
                // The first field of the low-level hook data is the virtual-key code.
                Keys pressed = (Keys)Marshal.ReadInt32(lParam);
                Keys modifier = (IsDown(Keys.ShiftKey) ? Keys.Shift : Keys.None)
                    | (IsDown(Keys.ControlKey) ? Keys.Control : Keys.None)
                    | (IsDown(Keys.Menu) ? Keys.Alt : Keys.None);
                // The Windows key counts whether it is the key being pressed or one that is held
                // down.
                bool win = pressed == Keys.LWin || pressed == Keys.RWin || IsDown(Keys.LWin) || IsDown(Keys.RWin);
                foreach (HotKey key in unallowedKeys)
                {
                    // All three parts must match exactly. For example, HotKey(Keys.Alt, Keys.Tab,
                    // false) blocks Alt+Tab, but not Ctrl+Alt+Tab.
                    if (key.Pressed == pressed && key.Modifier == modifier && key.WinPressed == win)
                        return (IntPtr)1;
                }
            }
            return CallNextHookEx(hook, nCode, wParam, lParam);
        }
    }
}
