/*
 * Suspend and Hibernate requests go straight to SetSuspendState. Every other RestartOptions value
 * goes to ExitWindowsEx, after EnableShutdownPrivilege tries to enable the shutdown privilege on
 * the current process token. Failures of the native calls are neither checked nor reported.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Org.Mentalis.Utilities
{
    /// <summary>
    /// Logs off, shuts down, restarts, suspends or hibernates the computer. Under Mono the
    /// user32/advapi32/powrprof calls go to the stand-ins of stubs/win, which do nothing.
    /// </summary>
    public static class WindowsController
    {
        /// <summary>
        /// Token access rights asked for when opening the process token: adjust to change a
        /// privilege, query to read it.
        /// </summary>
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const int TOKEN_QUERY = 0x8;
        private const int SE_PRIVILEGE_ENABLED = 0x2;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        private const int EWX_FORCE = 4;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValueW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string system, string name, out LUID luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TOKEN_PRIVILEGES state, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(int flags, int reason);

        [DllImport("powrprof.dll", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        /// <summary>
        /// With force, programs are closed without asking them.
        /// </summary>
        public static void ExitWindows(RestartOptions how, bool force)
        {
            // Suspend and Hibernate need no shutdown privilege, so they skip the token step.
            if (how == RestartOptions.Suspend || how == RestartOptions.Hibernate)
            {
                // The first argument is true only for Hibernate. The force flag becomes
                // forceCritical, and wake events stay enabled.
                SetSuspendState(how == RestartOptions.Hibernate, force, false);
                return;
            }
            EnableShutdownPrivilege();
            // The RestartOptions value is used as the ExitWindowsEx flags. With force, EWX_FORCE
            // (4) is ORed in, so for example 1 becomes 5.
            ExitWindowsEx((int)how | (force ? EWX_FORCE : 0), 0);
        }

        /// <summary>
        /// A process may shut the computer down only with the shutdown privilege enabled.
        /// </summary>
        private static void EnableShutdownPrivilege()
        {
            IntPtr token;
            // If the token cannot be opened, this returns quietly and ExitWindows still calls
            // ExitWindowsEx.
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                return;
            TOKEN_PRIVILEGES privileges = new TOKEN_PRIVILEGES();
            // The structure holds exactly one privilege entry, marked enabled before its LUID is
            // known.
            privileges.PrivilegeCount = 1;
            privileges.Privileges.Attributes = SE_PRIVILEGE_ENABLED;
            // The LUID is written straight into the entry. If the lookup fails, the token is not
            // adjusted, and the previous state is not asked for.
            if (LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out privileges.Privileges.pLuid))
                AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
