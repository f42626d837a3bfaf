/*
 * Runs the current thread under other Windows credentials for network access. The constructor logs
 * on and starts impersonating at once, and Dispose ends it, so the object belongs in a using block
 * or try/finally.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Работа от имени другого пользователя (доступ к сетевым каталогам записи) до Dispose.
    /// </summary>
    public class Impersonator : IDisposable
    {
        // the credentials are used for network access only, as for a mapped share
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        private IntPtr token = IntPtr.Zero;
        private WindowsImpersonationContext context;

        public Impersonator(string userName, string domain, string password)
        {
            // A failed logon throws Win32Exception with the system error code, and impersonation
            // never starts.
            if (!LogonUser(userName, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            context = WindowsIdentity.Impersonate(token);
        }

        public void Dispose()
        {
            // Impersonation is undone before the token handle is closed. Resetting both fields
            // makes a second Dispose do nothing.
            if (context != null)
            {
                context.Undo();
                context = null;
            }
            if (token != IntPtr.Zero)
            {
                CloseHandle(token);
                token = IntPtr.Zero;
            }
        }
    }
}
