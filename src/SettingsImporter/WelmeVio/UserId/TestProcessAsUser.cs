using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security;
using WelmeVio.Preferences;

namespace WelmeVio.UserId
{
    /// <summary>
    /// Checks a backup user identity by starting the product's test program (TestID.exe, beside
    /// the installation) under that user, in the given temporary folder.
    /// </summary>
    public class TestProcessAsUser
    {
        private const int ERROR_LOGON_FAILURE = 1326;
        private const int ERROR_ACCOUNT_LOCKED_OUT = 1909;
        private const int ERROR_SERVICE_DISABLED = 1058;

        public TestResult TestProcess(string userName, string password, string domain, string tempPath, out string errorMsg)
        {
            errorMsg = String.Empty;
            string testExe = Path.Combine(BasicPreferences.GetInstance().InstallationPath, "TestID.exe");
            if (!File.Exists(testExe))
            {
                errorMsg = testExe + " not found";
                return TestResult.TestIDExeNotFound;
            }

            ProcessStartInfo start = new ProcessStartInfo(testExe);
            start.UseShellExecute = false;
            start.WorkingDirectory = tempPath;
            start.UserName = userName;
            start.Domain = domain;
            SecureString securePassword = new SecureString();
            foreach (char c in password ?? String.Empty)
                securePassword.AppendChar(c);
            start.Password = securePassword;

            try
            {
                using (Process process = Process.Start(start))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0 ? TestResult.Success : TestResult.Failure;
                }
            }
            catch (Win32Exception ex)
            {
                errorMsg = ex.Message;
                switch (ex.NativeErrorCode)
                {
                    case ERROR_LOGON_FAILURE: return TestResult.UsernamePasswordFailed;
                    case ERROR_ACCOUNT_LOCKED_OUT: return TestResult.AccountBlocked;
                    case ERROR_SERVICE_DISABLED: return TestResult.SecondaryLogon;
                    default: return TestResult.UnableToLogon;
                }
            }
        }
    }
}
