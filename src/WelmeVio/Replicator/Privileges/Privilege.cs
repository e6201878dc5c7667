using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using WelmeVio.Logging;

namespace WelmeVio.Replicator.Privileges
{
    /// <summary>
    /// One named privilege (e.g. SeBackupPrivilege) of the process token: Enable switches it on,
    /// Revert or Dispose puts it back as it was. Where advapi32 is not there (not Windows) there
    /// are no privileges to switch, and Enable and Revert change nothing.
    /// </summary>
    public class Privilege : IDisposable
    {
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int ERROR_NOT_ALL_ASSIGNED = 1300;

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_PRIVILEGE
        {
            public uint PrivilegeCount;
            public LUID Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out LUID luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, TokenAccessLevels desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(SafeTokenHandle tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGE newState,
            uint bufferLength, ref TOKEN_PRIVILEGE previousState, ref uint returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        private readonly string privilegeName;
        private SafeTokenHandle token;
        private TOKEN_PRIVILEGE previousState;
        private bool changed;

        public Privilege(string privilegeName)
        {
            this.privilegeName = privilegeName;
        }

        /// <summary>
        /// Enables the named privilege of this process until the returned object is disposed.
        /// </summary>
        public static Privilege EnablePrivilegeForProcess(string privilegeName)
        {
            Privilege privilege = new Privilege(privilegeName);
            privilege.Enable();
            return privilege;
        }

        public void Enable()
        {
            try
            {
                LUID luid;
                IntPtr handle;
                if (!LookupPrivilegeValue(null, privilegeName, out luid)
                    || !OpenProcessToken(GetCurrentProcess(), TokenAccessLevels.AdjustPrivileges | TokenAccessLevels.Query, out handle))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                token = new SafeTokenHandle(handle);
                TOKEN_PRIVILEGE newState = new TOKEN_PRIVILEGE { PrivilegeCount = 1, Luid = luid, Attributes = SE_PRIVILEGE_ENABLED };
                previousState = new TOKEN_PRIVILEGE();
                uint returnLength = 0;
                if (!AdjustTokenPrivileges(token, false, ref newState, (uint)Marshal.SizeOf(typeof(TOKEN_PRIVILEGE)), ref previousState, ref returnLength))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if (Marshal.GetLastWin32Error() == ERROR_NOT_ALL_ASSIGNED)
                {
                    EventLog.LogEvent(EventLevel.Warning, "Privilege", string.Format("The process does not hold {0}", privilegeName));
                }
                changed = true;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                changed = false;
            }
        }

        public void Revert()
        {
            if (!changed)
                return;
            uint returnLength = 0;
            TOKEN_PRIVILEGE ignored = new TOKEN_PRIVILEGE();
            AdjustTokenPrivileges(token, false, ref previousState, (uint)Marshal.SizeOf(typeof(TOKEN_PRIVILEGE)), ref ignored, ref returnLength);
            changed = false;
        }

        public void Dispose()
        {
            Revert();
            if (token != null)
            {
                token.Dispose();
                token = null;
            }
        }
    }
}
