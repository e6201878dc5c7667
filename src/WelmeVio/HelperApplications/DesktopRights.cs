/*
 * Runs a program as another user by starting DesktopRights.exe with the user, domain, password and
 * command line as arguments, then reads its exit code and output to find where it failed.
 * PerformRunViaDesktopRights decides whether this route applies and supplies the stored
 * credentials. ExecuteProcess starts the helper and returns a wrapper around its process.
 * GetResultFromProcess must be called after that process has exited to fill FailurePoint,
 * ErrorNumber and ConsoleOutput.
 */
using System;
using System.Security;
using System.Security.Principal;

using Microsoft.Win32;

using System.Management;

using System.Diagnostics;



using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Security.Cryptography;
using WelmeVio.ServiceProcess;
using WelmeVio.Win32;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Summary description for DesktopRights.
    /// </summary>
    [Serializable]
    public class DesktopRights : LoggingBase, ILoggable
    {
        private Process process;
        private string consoleOutput;
        private int errorNumber;
        /// <summary>
        /// Exit code of the helper, read as a FailurePointEnum value.
        /// </summary>
        private int failurePoint;

        public readonly ExitCode ExitCode;

        private DesktopRights(Process process)
        {
            this.process = process;
        }

        public Process Process
        { get { return process; } }

        public string ConsoleOutput
        { get { return consoleOutput; } }

        public int ErrorNumber
        { get { return errorNumber; } }

        public int FailurePoint
        { get { return failurePoint; } }

        public string FailurePointString
        { get {
            // Values with no enum member come out as their number, which is how Enum.ToString
            // treats them.
            if (failurePoint == -1)
            {
                return string.Empty;
            }
            return ((FailurePointEnum)failurePoint).ToString();
        } }

        public static bool PerformRunViaDesktopRights(out string userDomain, out string userName, out string userPassword)
        {
            // The result is true only when StartProcess.AreWeRunningAsSystemAccount is true and a
            // user name is stored; the out values are filled from preferences in every case.
            bool performDesktopRights = false;
            if (StartProcess.AreWeRunningAsSystemAccount)
            {
                performDesktopRights = true;
            }

            userDomain = BasicPreferences.GetInstance().UserDomain;
            userName = BasicPreferences.GetInstance().UserName;
            userPassword = BasicPreferences.GetInstance().UserPassword;

            return performDesktopRights && ! string.IsNullOrEmpty(userName);
        }

        public static DesktopRights ExecuteProcess(string userDomainName, string userName, string password, string exePath, string exeParams, string workingDirectory, ProcessWindowStyle windowStyle, bool captureConsole, bool executeAsynch)
        {
            // note: windowStyle and captureConsole are ignored in this version

            string safeUserDomainName = AdvShell.SafeCommandLineParam(userDomainName);
            string safeUserName = AdvShell.SafeCommandLineParam(userName);
            string safePassword = AdvShell.SafeCommandLineParam(password);
            string safeExePath = AdvShell.SafeCommandLineParam(exePath);
            string safeExeParams = AdvShell.SafeCommandLineParam(exeParams);

            string DQ = "\"";
            // Builds four quoted arguments: the user, the domain, the password, and the executable
            // path joined with its parameters in one quoted argument, e.g. "u" "d" "p" "app.exe
            // -x".
            string altComLine = DQ + safeUserName + DQ + " " + DQ + safeUserDomainName + DQ + " " + DQ + safePassword + DQ + " " + DQ + safeExePath + " " + safeExeParams + DQ;

            // The logged copy differs from the real command line only in the password field, which
            // goes through Rijndael.K1.EncryptAndBase64Encode.
            string debugComLine = DQ + safeUserName + DQ + " " + DQ + safeUserDomainName + DQ + " " + DQ + Rijndael.K1.EncryptAndBase64Encode(safePassword) + DQ + " " + DQ + safeExePath + " " + safeExeParams + DQ;

            WelmeVio.Logging.EventLog.LogDebug(thisLogCategory.Category, "DesktopRights", debugComLine);

            Process process = new Process();
            process.StartInfo = new ProcessStartInfo("DesktopRights.exe", altComLine);
            // A null working directory falls back to the installation path from preferences.
            process.StartInfo.WorkingDirectory = workingDirectory == null ? BasicPreferences.GetInstance().InstallationPath : workingDirectory;
            process.StartInfo.Verb = "runas";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            // Output is redirected so GetResultFromProcess can read the error number from it.
            process.StartInfo.RedirectStandardOutput = true;

            // fix the -h outputs of console executables to use the same
            //   encoding as the default windows command line
            try 
            {
                // A missing registry value or a non-numeric code page throws and is swallowed,
                // which leaves the default output encoding in place.
                string oemCode = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Nls\CodePage", "OEMCP");
                int codePage = int.Parse(oemCode);
                process.StartInfo.StandardOutputEncoding = System.Text.Encoding.GetEncoding(codePage);
            } catch {}

            process.Start();
            // When run synchronously this blocks until the helper exits; otherwise the caller must
            // wait before calling GetResultFromProcess.
            if (!executeAsynch)
            {
                process.WaitForExit();
            }

            return new DesktopRights(process);
        }

        #region ILoggable Members

        ILogCategory ILoggable.LogCategory
        { get { return this.LogCategory; } }

        public ServicesLC LogCategory
        { get { return thisLogCategory; } }

        /// <summary>
        /// Each access builds a new ServicesLC.
        /// </summary>
        private static ServicesLC thisLogCategory
        { get { return new ServicesLC(); } }

        #endregion

        /// <summary>
        /// after running over time you may call GetResultFromProcess to accumulate the DesktopRights result
        /// </summary>
        public void GetResultFromProcess()
        {
            // Resetting to -1, -1 and empty first means an exception below leaves these markers in
            // place, or keeps the values set before the failure.
            failurePoint = -1;
            errorNumber = -1;
            consoleOutput = string.Empty;

            try
            {
                // Process.ExitCode throws while the process is still running, so calling too early
                // leaves failurePoint at -1.
                failurePoint = process.ExitCode;
                if (failurePoint != (int)FailurePointEnum.OK)
                {
                    consoleOutput = process.StandardOutput.ReadToEnd();
                    // On failure, the first token of the output, split on spaces and line breaks,
                    // is taken as the error number; for example, output "5 access denied" gives 5.
                    // Leading whitespace makes the first token empty, so parsing fails and
                    // errorNumber stays -1.
                    string[] tokens = consoleOutput.Split(new char[]{' ', '\n', '\r'});
                    string sErrorNumber = tokens[0];
                    errorNumber = int.Parse(sErrorNumber); 
                }
                else
                {
                    // A zero exit code means success, so the error number is set to zero without
                    // reading the output.
                    errorNumber = 0;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Names the step at which the helper stopped, matched against its exit code; zero is
        /// success.
        /// </summary>
        public enum FailurePointEnum
        {
            OK = 0,
            ARGS = 1,
            LOGON_USER = 2,
            SET_USER_OBJECT_SECURITY_1 = 3,
            SET_USER_OBJECT_SECURITY_2 = 4,
            OPEN_WINDOW_STATION = 5,
            SET_PROCESS_WINDOW_STATION = 6,
            OPEN_DESKTOP = 7,
            OBTAIN_SID = 8,
            ADD_THE_ACE_WINDOW_STATION = 9,
            ADD_THE_ACE_DESKTOP = 10,
            CREATE_PROCESS_AS_USER = 11,
            OBTAIN_SID_HEAPALLOC_1 = 12,
            OBTAIN_SID_GET_TOKEN_INFORMATION = 13,
            OBTAIN_SID_HEAPALLOC_2 = 14,
            OBTAIN_SID_COPY_SID = 15,
            ADDACEWINDOW_HEAPALLOC_1 = 16,
            ADDACEWINDOW_HEAPALLOC_2 = 17,
            ADDACEWINDOW_GET_USER_OBJECT_SECURITY_1 = 18,
            ADDACEWINDOW_GET_USER_OBJECT_SECURITY_2 = 19,
            ADDACEWINDOW_INITIALIZE_SECURITY_DESCRIPTOR = 20,
            ADDACEWINDOW_GET_SECURITY_DESCRIPTOR_DACL = 21,
            ADDACEWINDOW_GET_ACL_INFORMATION = 22,
            ADDACEWINDOW_HEAPALLOC_NEWACL = 23,
            ADDACEWINDOW_INITIALISE_ACL = 24,
            ADDACEWINDOW_HEAPALLOC_PACE1 = 25,
            ADDACEWINDOW_COPYSID = 26,
            ADDACEWINDOW_HEAPALLOC_PACE2 = 27,
            ADDACEWINDOW_COPYSID2 = 28,
            ADDACEWINDOW_GETACE_COPY = 29,
            ADDACEWINDOW_ADDACE_COPY = 30,
            ADDACEWINDOW_ADDACE_PACE1 = 31,
            ADDACEWINDOW_ADDACE_PACE2 = 32,
            ADDACEWINDOW_SET_SECURITY_DESCRIPTOR_DACL = 33,
            ADDACEWINDOW_SET_USER_OBJECT_SECURITY = 34,
            ADDACEDESKTOP_HEAPALLOC_PSDD = 35,
            ADDACEDESKTOP_HEAPALLOC_PSDNEW = 36,
            ADDACEDESKTOP_GET_USER_OBJECT_SECURITY = 37,
            ADDACEDESKTOP_INITIALIZE_SECURITY_DESCRIPTOR = 38,
            ADDACEDESKTOP_GET_SECURITY_DESCRIPTOR_DACL = 39,
            ADDACEDESKTOP_GET_ACL_INFORMATION = 40,
            ADDACEDESKTOP_HEAPALLOC_PNEWACL = 41,
            ADDACEDESKTOP_INITIALIZE_ACL = 42,
            ADDACEDESKTOP_GET_ACE = 43,
            ADDACEDESKTOP_ADD_ACE = 44,
            ADDACEDESKTOP_ADD_ACCESS_ALLOWED_ACE = 45,
            ADDACEDESKTOP_SET_SECURITY_DESCRIPTOR_DACL = 46,
            ADDACEDESKTOP_SET_USER_OBJECT_SECURITY_FINAL = 47,
            CREATE_PROCESS_WITH_LOGONW = 50,
            CREATE_PROCESS = 51
        }

    }
}
