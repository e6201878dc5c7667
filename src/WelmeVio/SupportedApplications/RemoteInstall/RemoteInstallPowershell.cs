using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Sockets;
using System.Security;
using WelmeVio.Custom;

namespace WelmeVio.SupportedApplications.RemoteInstall {
    /// <summary>
    /// Installs the product (and .NET 4) on another machine through PowerShell remoting: the
    /// commands run there (Invoke-Command) as the user given. The installers are
    /// taken from this machine's MSI store, shared for the purpose under a share account of its own
    /// (CreateShareAccount, DeleteShareAccount). Failures come as RemoteInstallException with the
    /// reason's code.
    /// </summary>
    public class RemoteInstallPowershell : IDisposable {
        const string ShareAccountName = "BAMMInstall";

        static string shareAccountPassword;

        readonly string hostname;
        readonly PSCredential credential;

        public RemoteInstallPowershell(string domain, string user, string password, string hostname) {
            this.hostname = hostname;
            var securePassword = new SecureString();
            foreach (var c in password ?? string.Empty)
                securePassword.AppendChar(c);
            var userName = string.IsNullOrEmpty(domain) ? user : domain + "\\" + user;
            credential = new PSCredential(userName, securePassword);
            if (IsUnknownHost(hostname))
                throw new RemoteInstallException(string.Format("{0} is not found", hostname), RemoteInstallErrorCode.MachineNotFound);
            RunThere("$true", RemoteInstallErrorCode.PSRemotingNotEnabled);
        }

        static bool IsUnknownHost(string hostname) {
            try {
                Dns.GetHostEntry(hostname);
                return false;
            } catch (SocketException) {
                return true;
            }
        }

        /// <summary>
        /// Runs the script on this machine and returns its output; an error it writes becomes a
        /// RemoteInstallException.
        /// </summary>
        static Collection<PSObject> Run(string script, RemoteInstallErrorCode errorCode, params object[] arguments) {
            using (var shell = PowerShell.Create()) {
                shell.AddScript(script);
                foreach (var argument in arguments)
                    shell.AddArgument(argument);
                Collection<PSObject> output;
                try {
                    output = shell.Invoke();
                } catch (RuntimeException e) {
                    throw new RemoteInstallException(e.Message, errorCode);
                }
                if (shell.HadErrors) {
                    var error = shell.Streams.Error.FirstOrDefault();
                    throw new RemoteInstallException(error == null ? script : error.ToString(), errorCode);
                }
                return output;
            }
        }

        /// <summary>
        /// Runs the script on the remote machine as the user given.
        /// </summary>
        Collection<PSObject> RunThere(string script, RemoteInstallErrorCode errorCode) {
            return Run(string.Format("Invoke-Command -ComputerName {0} -Credential $args[0] -ScriptBlock {{ {1} }}", Quote(hostname), script), errorCode, credential);
        }

        static string Quote(string text) {
            return "'" + (text ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Lets this machine's PowerShell remoting talk to the host (WinRM's TrustedHosts list).
        /// </summary>
        public static void AddRemoteHostToTrustedHosts(string hostname) {
            Run(string.Format(
                "$hosts = (Get-Item WSMan:\\localhost\\Client\\TrustedHosts).Value; " +
                "if (($hosts -split ',') -notcontains {0}) {{ Set-Item WSMan:\\localhost\\Client\\TrustedHosts -Value {0} -Concatenate -Force }}",
                Quote(hostname)), RemoteInstallErrorCode.PSRemotingNotEnabled);
        }

        /// <summary>
        /// The host's short name: an IP address as it is, a DNS name up to its first dot.
        /// </summary>
        public static string ExtractHostname(string hostname) {
            IPAddress address;
            if (string.IsNullOrEmpty(hostname) || IPAddress.TryParse(hostname, out address))
                return hostname;
            var dot = hostname.IndexOf('.');
            return dot > 0 ? hostname.Substring(0, dot) : hostname;
        }

        /// <summary>
        /// Makes the local share account (a new random password each time) and shares the MSI store
        /// with it, read only, for the remote machines to fetch the installers from.
        /// </summary>
        public static void CreateShareAccount() {
            shareAccountPassword = Guid.NewGuid().ToString("N").Substring(0, 14) + "#A1";
            Directory.CreateDirectory(RemoteInstallPaths.BAInstallerMSIStorePath);
            Run(string.Format(
                "net user {0} {1} /add /expires:never /passwordchg:no; if ($LASTEXITCODE -ne 0) {{ net user {0} {1} }}; " +
                "net share {2} /delete /y 2>$null; net share \"{2}={3}\" /grant:{0},READ /remark:{4}",
                ShareAccountName, Quote(shareAccountPassword), RemoteInstallPaths.BAInstallerMSIStoreShareName,
                RemoteInstallPaths.BAInstallerMSIStorePath, Quote(RemoteInstallPaths.BAInstallerMSIStoreShareDescription)),
                RemoteInstallErrorCode.AdminShare);
        }

        /// <summary>
        /// Removes the MSI store's share and the share account.
        /// </summary>
        public static void DeleteShareAccount() {
            Run(string.Format("net share {0} /delete /y; net user {1} /delete", RemoteInstallPaths.BAInstallerMSIStoreShareName, ShareAccountName),
                RemoteInstallErrorCode.AdminShare);
            shareAccountPassword = null;
        }

        public bool IsDotNet4Installed() {
            return RunThere("Test-Path 'HKLM:\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full'", RemoteInstallErrorCode.RemoteProcess)
                .Any(result => result.BaseObject is bool && (bool)result.BaseObject);
        }

        /// <summary>
        /// The version of the product installed there; empty when it is not installed.
        /// </summary>
        public string GetInstalledBAVersion() {
            return RunThere(string.Format(
                "Get-ItemProperty 'HKLM:\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\*','HKLM:\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\*' -ErrorAction SilentlyContinue | " +
                "Where-Object {{ $_.DisplayName -eq {0} }} | Select-Object -First 1 -ExpandProperty DisplayVersion",
                Quote(CustomBuild.Instance.Name)), RemoteInstallErrorCode.RemoteProcess)
                .Select(result => result.ToString()).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Writes the local file to the path on the remote machine.
        /// </summary>
        public void TransferFileToRemoteSystem(string localPath, string remotePath) {
            RunThere(string.Format("[IO.File]::WriteAllBytes({0}, [Convert]::FromBase64String({1}))",
                Quote(remotePath), Quote(Convert.ToBase64String(File.ReadAllBytes(localPath)))), RemoteInstallErrorCode.RemoteProcess);
        }

        /// <summary>
        /// Copies the .NET 4 installer from the MSI store to the path there and runs it quietly.
        /// </summary>
        public void CopyAndInstallDotNet(string remotePath) {
            TransferFileToRemoteSystem(Path.Combine(RemoteInstallPaths.BAInstallerMSIStorePath, Path.GetFileName(remotePath)), remotePath);
            RunThere(string.Format("$p = Start-Process -FilePath {0} -ArgumentList '/q','/norestart' -Wait -PassThru; if ($p.ExitCode -ne 0 -and $p.ExitCode -ne 3010) {{ throw \"exit code $($p.ExitCode)\" }}",
                Quote(remotePath)), RemoteInstallErrorCode.RemoteProcess);
        }

        public void StartRebootOfRemoteMachine() {
            RunThere("shutdown /r /t 10", RemoteInstallErrorCode.RemoteProcess);
        }

        /// <summary>
        /// Installs the MSI of that name from this machine's MSI store share: a batch file there
        /// connects to the share as the share account, copies the installer next to it and runs it
        /// quietly (with the settings file at BASettingsPath when one was transferred).
        /// </summary>
        public void InstallBA(string installerFileName) {
            if (shareAccountPassword == null)
                throw new RemoteInstallException("The MSI store is not shared", RemoteInstallErrorCode.AdminShare);
            var share = string.Format("\\\\{0}\\{1}", Dns.GetHostName(), RemoteInstallPaths.BAInstallerMSIStoreShareName);
            var localInstaller = Path.Combine(RemoteInstallPaths.BasePath, installerFileName);
            var batch = string.Join("\r\n", new[] {
                string.Format("net use {0} \"{1}\" /user:{2}\\{3}", share, shareAccountPassword, Dns.GetHostName(), ShareAccountName),
                string.Format("copy /y \"{0}\\{1}\" \"{2}\"", share, installerFileName, localInstaller),
                string.Format("net use {0} /delete /y", share),
                string.Format("msiexec /i \"{0}\" /qn SETTINGSFILE=\"{1}\"", localInstaller, RemoteInstallPaths.BASettingsPath),
            });
            RunThere(string.Format("Set-Content -Path {0} -Value {1} -Encoding Ascii; & cmd.exe /c {0}; if ($LASTEXITCODE -ne 0) {{ throw \"exit code $LASTEXITCODE\" }}",
                Quote(RemoteInstallPaths.BatchPath), Quote(batch)), RemoteInstallErrorCode.RemoteProcess);
        }

        public void Dispose() {
            credential.Password.Dispose();
        }
    }
}
