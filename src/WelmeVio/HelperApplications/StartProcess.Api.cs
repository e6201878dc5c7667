using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Starts programs under other accounts (a full logon, or other credentials for the network
    /// only) and tells what account and parent this process has. The logons are the Windows
    /// logon API's (advapi32); where it is missing those calls fail with DllNotFoundException.
    /// </summary>
    public static class StartProcess
    {
        /// <summary>
        /// Values of Windows' WELL_KNOWN_SID_TYPE.
        /// </summary>
        public enum WELL_KNOWN_SID_TYPE
        {
            WinBuiltinAdministratorsSid = 26
        }

        private const int LOGON32_LOGON_BATCH = 4;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON_NETCREDENTIALS_ONLY = 2;
        private const int TokenLinkedToken = 19;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NO_WINDOW = 0x08000000;
        private const int STARTF_USESTDHANDLES = 0x00000100;
        private const int HANDLE_FLAG_INHERIT = 0x00000001;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        private static class Native
        {
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool GetTokenInformation(IntPtr token, int informationClass, out IntPtr information, int informationLength, out int returnLength);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
                bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CreateProcessWithLogonW(string userName, string domain, string password, int logonFlags, string applicationName, string commandLine,
                uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

            [DllImport("userenv.dll", SetLastError = true)]
            public static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

            [DllImport("userenv.dll", SetLastError = true)]
            public static extern bool DestroyEnvironmentBlock(IntPtr environment);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CreatePipe(out SafeFileHandle readPipe, out SafeFileHandle writePipe, ref SECURITY_ATTRIBUTES attributes, int size);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool SetHandleInformation(SafeFileHandle handle, int mask, int flags);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CloseHandle(IntPtr handle);
        }

        /// <summary>
        /// True where this process runs as LocalSystem.
        /// </summary>
        public static bool AreWeRunningAsSystemAccount
        {
            get
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return identity.IsSystem;
                }
            }
        }

        /// <summary>
        /// The name (without extension) of the process that started this one; empty where it is
        /// gone or cannot be found.
        /// </summary>
        public static string ParentProcessName()
        {
            try
            {
                int parentId;
                string stat = "/proc/" + Process.GetCurrentProcess().Id + "/stat";
                if (File.Exists(stat))
                {
                    // Unix: "pid (name) state ppid ..."
                    string statLine = File.ReadAllText(stat);
                    parentId = int.Parse(statLine.Substring(statLine.LastIndexOf(')') + 2).Split(' ')[1]);
                }
                else
                {
                    using (ManagementObject process = new ManagementObject("win32_process.handle='" + Process.GetCurrentProcess().Id + "'"))
                    {
                        process.Get();
                        parentId = Convert.ToInt32(process["ParentProcessId"]);
                    }
                }
                return Process.GetProcessById(parentId).ProcessName;
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is ManagementException || e is IOException || e is FormatException || e is COMException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Whether a backup user account is set in the preferences; if so its domain, name and
        /// password come back to run programs as that account.
        /// </summary>
        public static bool PerformRunViaCPAU(out string domain, out string userName, out string password)
        {
            WelmeVio.Preferences.BasicPreferences preferences = WelmeVio.Preferences.BasicPreferences.GetInstance();
            bool specified = !preferences.IsNoBUISpecified && !string.IsNullOrEmpty(preferences.UserName);
            domain = specified ? preferences.UserDomain : null;
            userName = specified ? preferences.UserName : null;
            password = specified ? preferences.UserPassword : null;
            return specified;
        }

        private static IntPtr LogOn(string userName, string password, string domain)
        {
            IntPtr token;
            if (!Native.LogonUser(userName, domain, password, LOGON32_LOGON_BATCH, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new CannotLogonUserException(domain, userName, Marshal.GetLastWin32Error());
            }
            return token;
        }

        /// <summary>
        /// True where the account's password is right and the account is in the built-in
        /// Administrators group (with its full, elevated token).
        /// </summary>
        public static bool IsAdminAccount(string userName, string password, string domain)
        {
            IntPtr token;
            if (!Native.LogonUser(userName, domain, password, LOGON32_LOGON_BATCH, LOGON32_PROVIDER_DEFAULT, out token))
            {
                return false;
            }
            try
            {
                return IsMember(ElevatedToken(token), WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid);
            }
            finally
            {
                Native.CloseHandle(token);
            }
        }

        /// <summary>
        /// The full token linked to a filtered (UAC) token; the token itself where it has none.
        /// Windows without UAC (before Vista) refuses the linked-token query as an invalid
        /// parameter: UACNotSupportedException.
        /// </summary>
        private static IntPtr ElevatedToken(IntPtr token)
        {
            IntPtr linked;
            int length;
            if (Native.GetTokenInformation(token, TokenLinkedToken, out linked, IntPtr.Size, out length))
                return linked;
            if (Marshal.GetLastWin32Error() == ERROR_INVALID_PARAMETER)
                throw new UACNotSupportedException();
            return token;
        }

        private const int ERROR_INVALID_PARAMETER = 87;

        private static bool IsMember(IntPtr token, WELL_KNOWN_SID_TYPE sidType)
        {
            using (WindowsIdentity identity = new WindowsIdentity(token))
            {
                return new WindowsPrincipal(identity).IsInRole(new SecurityIdentifier((WellKnownSidType)(int)sidType, null));
            }
        }

        /// <summary>
        /// Starts the program under the account (a batch logon), with its full token where
        /// elevation is asked for and that account's own environment where asked for. Where
        /// elevation is asked for, the account must be in every given group, else
        /// CannotElevateUserException. Returns the new process id.
        /// </summary>
        public static int CreateProcessAsUser(string executable, string arguments, string userName, string password, string domain,
            bool requireElevatedRights, bool fullUserEnvironment, WELL_KNOWN_SID_TYPE[] requiredGroups)
        {
            IntPtr token = LogOn(userName, password, domain);
            IntPtr environment = IntPtr.Zero;
            try
            {
                IntPtr processToken = token;
                if (requireElevatedRights)
                {
                    processToken = ElevatedToken(token);
                    foreach (WELL_KNOWN_SID_TYPE group in requiredGroups)
                    {
                        if (!IsMember(processToken, group))
                        {
                            throw new CannotElevateUserException(domain, userName);
                        }
                    }
                }
                uint flags = CREATE_NO_WINDOW;
                if (fullUserEnvironment && Native.CreateEnvironmentBlock(out environment, processToken, false))
                {
                    flags |= CREATE_UNICODE_ENVIRONMENT;
                }
                STARTUPINFO startup = new STARTUPINFO();
                startup.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                PROCESS_INFORMATION info;
                string commandLine = "\"" + executable + "\" " + arguments;
                if (!Native.CreateProcessAsUser(processToken, executable, commandLine, IntPtr.Zero, IntPtr.Zero, false, flags, environment,
                    System.IO.Path.GetDirectoryName(executable), ref startup, out info))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                Native.CloseHandle(info.hThread);
                Native.CloseHandle(info.hProcess);
                return info.dwProcessId;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    Native.DestroyEnvironmentBlock(environment);
                }
                Native.CloseHandle(token);
            }
        }

        /// <summary>
        /// Starts the command line as this account, using the other credentials only for network
        /// access (shares on other machines). Returns the new process id.
        /// </summary>
        public static int CreateProcessWithNetOnly(string commandLine, string domain, string userName, string password)
        {
            STARTUPINFO startup = new STARTUPINFO();
            startup.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            return StartWithNetOnly(commandLine, domain, userName, password, ref startup);
        }

        /// <summary>
        /// As above, with the program's standard output going into a pipe whose read end comes
        /// back (invalid where the pipe could not be made).
        /// </summary>
        public static int CreateProcessWithNetOnly(string commandLine, string domain, string userName, string password, out SafeFileHandle processOutput)
        {
            SECURITY_ATTRIBUTES attributes = new SECURITY_ATTRIBUTES { nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)), bInheritHandle = true };
            SafeFileHandle writeEnd;
            if (!Native.CreatePipe(out processOutput, out writeEnd, ref attributes, 0))
            {
                return 0;
            }
            using (writeEnd)
            {
                Native.SetHandleInformation(processOutput, HANDLE_FLAG_INHERIT, 0);
                STARTUPINFO startup = new STARTUPINFO();
                startup.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                startup.dwFlags = STARTF_USESTDHANDLES;
                startup.hStdOutput = writeEnd.DangerousGetHandle();
                startup.hStdError = writeEnd.DangerousGetHandle();
                return StartWithNetOnly(commandLine, domain, userName, password, ref startup);
            }
        }

        private static int StartWithNetOnly(string commandLine, string domain, string userName, string password, ref STARTUPINFO startup)
        {
            PROCESS_INFORMATION info;
            if (!Native.CreateProcessWithLogonW(userName, domain, password, LOGON_NETCREDENTIALS_ONLY, null, commandLine, CREATE_NO_WINDOW, IntPtr.Zero, null, ref startup, out info))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            Native.CloseHandle(info.hThread);
            Native.CloseHandle(info.hProcess);
            return info.dwProcessId;
        }
    }
}
