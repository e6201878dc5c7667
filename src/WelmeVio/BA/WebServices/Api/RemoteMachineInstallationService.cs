/*
 * Drives installation work on a remote host over PowerShell remoting and reports its progress. A
 * GET probes the host synchronously for .NET 4 and the installed BA version. A PUT runs one long
 * operation chosen by Action ("BA", "DotNet" or "Update") and records Progress, Step and error
 * details in the inherited theStatus entry keyed by the request's ID; FillOngoingStatus reads Step
 * back from that entry. GetIDTag, FilterOperation, FilterOperationType and Helper key operations
 * by hostname and action, and RemoveSecurityInfo strips credentials from the copies that are kept.
 * Every remote session is opened only after the host has been added to the trusted hosts list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Net;
using WelmeVio.BA.WebServices.Api;

using WelmeVio.SupportedApplications.RemoteInstall;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Common.Web;
using HttpError = ServiceStack.Common.Web.HttpError;
using RemoteInstall = WelmeVio.SupportedApplications.RemoteInstall;
using ResponseStatus = ServiceStack.ServiceInterface.ServiceModel.ResponseStatus;

namespace WelmeVio.BA.WebServices.Api
{
    public class RemoteMachineInstallationService :
        AsynchronousRoutableRestServiceBase<RemoteMachineInstallation, RemoteMachineInstallationResponse, InstallProgress>
    {
        /// <summary>
        /// Both failure paths of PerformGet place this value in Info.Version.
        /// </summary>
        public static string VersionError = string.Empty;

        /// <summary>
        /// Only MachineId is filled in on the request used to build the GET link; every other field
        /// keeps its default value.
        /// </summary>
        public static Link Link(string machineId)
            => WebRoutesExtensions.GetLink<RemoteMachineInstallation>(new RemoteMachineInstallation {MachineId = machineId}, "GET");

        /// <summary>
        /// The operations here copy installers and can wait up to five minutes for a host to come
        /// back, so they are given the longest client timeout.
        /// </summary>
        protected override TimeSpan Timeout()
            => AsyncRestClient.SuperLongTimeout;

        protected override RestServiceBase<RemoteMachineInstallation, RemoteMachineInstallationResponse>.HelperBase
            RestServiceHelper => new Helper();

        /// <summary>
        /// Probes the host synchronously and never rethrows. A RemoteInstallException is reported
        /// with its own ErrorCode and message. Any other exception is reported under the code
        /// "Cannot reach remote host". Both failure responses still carry Hostname, so the caller
        /// can tell which host failed.
        /// </summary>
        protected sealed override RemoteMachineInstallationResponse
            PerformGet(RemoteMachineInstallation request)
        {
            try
            {
                // The host is added to the trusted hosts list before the session below is opened,
                // so the credential-based remoting connection can reach it.
                RemoteInstall.RemoteInstallPowershell.AddRemoteHostToTrustedHosts(request.Hostname);
                bool isInstalled;
                string version;

                // Both values are copied into locals inside the using block, so they remain
                // available after the session is disposed.
                using (var remoteInstall = new RemoteInstall.RemoteInstallPowershell(request.Domain, request.User,
                    request.Password, request.Hostname))
                {
                    isInstalled = remoteInstall.IsDotNet4Installed();
                    version = remoteInstall.GetInstalledBAVersion();
                }

                // Progress None marks this as a one-off probe result rather than the state of an
                // asynchronous operation.
                return new RemoteMachineInstallationResponse
                {
                    Info = new RemoteMachineInstallation
                    {
                        DotNetInstalled = isInstalled,
                        Version = version,
                        Hostname = request.Hostname,
                        Progress = AsyncProgressState.None
                    }
                };
            }
            catch (RemoteInstallException rie)
            {
                EventLog.LogDebug(nameof(RemoteMachineInstallationService), "ProcessGet failed",
                    $"Failed to retrieve remote details with exception: {rie}");
                return new RemoteMachineInstallationResponse
                {
                    Info = new RemoteMachineInstallation
                    {
                        Hostname = request.Hostname,
                        Version = VersionError,
                        Progress = AsyncProgressState.None
                    },
                    ResponseStatus = new ResponseStatus
                    {
                        ErrorCode = rie.ErrorCode.ToString(),
                        Message = rie.Message
                    }
                };
            }
            catch (Exception ex)
            {
                EventLog.LogDebug(nameof(RemoteMachineInstallationService), "ProcessGet failed",
                    $"Exception: {ex}");
                return new RemoteMachineInstallationResponse
                {
                    Info = new RemoteMachineInstallation
                    {
                        Hostname = request.Hostname,
                        Version = VersionError,
                        Progress = AsyncProgressState.None
                    },
                    ResponseStatus = new ResponseStatus
                    {
                        ErrorCode = "Cannot reach remote host",
                        Message = ex.Message
                    }
                };
            }
        }
        
        /// <summary>
        /// Runs as the "DotNet" PUT operation. It opens a session, copies and runs the .NET
        /// installer, and asks the host to reboot. An HttpError is rethrown to the caller. Every
        /// other failure is recorded as Failed with the code Unknown instead of propagating.
        /// </summary>
        private void InstallDotNet(RemoteMachineInstallation request)
        {
            StatusIDType statusId = new StatusIDType(request.ID);
            try
            {
                RemoteInstall.RemoteInstallPowershell.AddRemoteHostToTrustedHosts(request.Hostname);
                // This fixed path is handed to CopyAndInstallDotNet as the installer to copy and
                // run.
                const string dotnetStandardPath = @"C:\dotNetFx40_Full_x86_x64.exe";

                using (
                    var remoteInstall = new RemoteInstall.RemoteInstallPowershell(request.Domain, request.User,
                        request.Password, request.Hostname))
                {
                    // Running is set only once the session has opened; a failure to connect goes
                    // straight to the Failed branch.
                    theStatus[statusId].Progress = AsyncProgressState.Running;
                    remoteInstall.CopyAndInstallDotNet(dotnetStandardPath);
                    remoteInstall.StartRebootOfRemoteMachine();
                    // Finished means the reboot has been started, not that the host has come back
                    // online.
                    theStatus[statusId].Progress = AsyncProgressState.Finished;
                }
            }
            catch (HttpError httpError)
            {
                EventLog.LogDebug(nameof(RemoteMachineInstallation), "InstallDotNet failed",
                    $"Failed to install Dot Net with exception: {httpError}");
                throw httpError;
            }
            catch (Exception ex)
            {
                // For example, an exception with message "Access denied" wrapping one with message
                // "Logon failure" produces "Install failed on remote machine: Access denied: Logon
                // failure". Only one level of inner exception is included.
                var errorMessage = new StringBuilder("Install failed on remote machine: ");
                errorMessage.Append(ex.Message);

                if (ex.InnerException != null)
                {
                    errorMessage.Append(": ");
                    errorMessage.Append(ex.InnerException.Message);
                }
                theStatus[statusId].Progress = AsyncProgressState.Failed;
                theStatus[statusId].ErrorCode = RemoteInstallErrorCode.Unknown.ToString();
                theStatus[statusId].ErrorMessage = errorMessage.ToString();
            }
        }

        /// <summary>
        /// Makes a throwaway value from Path.GetRandomFileName, which returns eight characters, a
        /// dot and three characters. Any run of the characters that Windows user names reject is
        /// replaced by a single "X". The result is clamped to at most 20 characters, the Windows
        /// user name limit, and padded when shorter than 3. With the usual 12-character input,
        /// neither length branch runs.
        /// </summary>
        private string GenerateRandomUserOrPass()
        {
            var pattern = new Regex(@"[""/\\\[\]:;|=,+*?<>]+", RegexOptions.Compiled);
            string temp = pattern.Replace(Path.GetRandomFileName(), "X");
            if (temp.Length > 20)
            {
                temp = temp.Substring(0, 20);
            }
            else if (temp.Length < 3)
            {
                // For example, "ab" would become "ab84MM".
                temp += "84MM";
            }

            return temp;
        }

        /// <summary>
        /// Runs the "BA" PUT operation; PerformPut always passes updating as false. Status goes
        /// from Running/Configuring, through Copying when a settings file is sent, to Installing.
        /// When central admin is enabled for a fresh install, the step then becomes Offline and the
        /// method waits up to a minute for the machine to register with this site controller,
        /// ending Online/Finished or Failed with "Monitor". Without a settings file it finishes as
        /// soon as the installer returns. An HttpError is rethrown; other failures are recorded in
        /// the status entry.
        /// </summary>
        private void InstallBA(RemoteMachineInstallation request, bool updating)
        {
            StatusIDType statusId = new StatusIDType(request.ID);
            theStatus[statusId].Progress = AsyncProgressState.Running;
            theStatus[statusId].Step = InstallStep.Configuring;
            // The installer check comes before the share account is created and before the try
            // block, so this early return has nothing to clean up.
            if (!File.Exists(request.InstallerPath))
            {
                theStatus[statusId].Progress = AsyncProgressState.Failed;
                theStatus[statusId].ErrorCode = "MSIMissing";
                return;
            }

            // Every install creates the share account. The finally block deletes it only when
            // AnyOngoingOperation reports no other operation, so concurrent installs that still
            // need it keep it.
            RemoteInstall.RemoteInstallPowershell.CreateShareAccount();
            const string settingsFilename = "RMI01";
            // The temp path is computed even when no settings file is written, and finally always
            // deletes it. File.Delete does not throw for a file that does not exist.
            var settingsPath = PathHandler.GetTempFileName(settingsFilename);

            try
            {
                RemoteInstall.RemoteInstallPowershell.AddRemoteHostToTrustedHosts(request.Hostname);
                var webService = WebService.Instance;
                var BAUsername = string.Empty;
                var BAPassword = string.Empty;
                // A settings file is written only for a fresh install with central admin enabled;
                // the "Update" path never reaches this method.
                var settingsFile = request.BACAEnabled && !updating;
                if (settingsFile)
                {
                    // A missing BUI user name or password is replaced with a generated value. The
                    // same values are compared later to recognise this machine's registration.
                    BAUsername = !string.IsNullOrEmpty(request.BUIUsername) ? request.BUIUsername : GenerateRandomUserOrPass();
                    BAPassword = !string.IsNullOrEmpty(request.BUIPassword) ? request.BUIPassword : GenerateRandomUserOrPass();
                    var install = new BAInstallSettings
                    {
                        BACASettings = new BAInstallSettings.BAInstallBACASettings
                        {
                            Password = BAPassword,
                            Username = BAUsername,
                            UseHttps = webService.UseHttps,
                            EnableCentralAdmin = request.BACAEnabled,
                            EnableRemoteConsole = request.BACAEnableRemoteConsole,
                            OpenPortsInWindowsFirewall = request.BACAOpenFirewall,
                            Port = webService.Port,
                            SslCertThumbprint = webService.Certificate.Select(cert => cert.Thumbprint).FromMaybe(string.Empty),
                            SiteControllerName =
                                RemoteInstall.RemoteInstallPowershell.ExtractHostname(HostInfo.Hostname),
                            Comment = request.BACAComment,
                            IsSiteController = false,
                        },
                        BUIUsername = request.BUIUsername ?? string.Empty,
                        BUIDomain = request.BUIDomain ?? string.Empty,
                        BUIPassword = request.BUIPassword ?? string.Empty
                    };
                    // The settings are saved before the session opens, so the transfer below has a
                    // file to send.
                    BAInstallSettings.Save(settingsPath, install);
                }

                using (
                    var remoteInstall = new RemoteInstall.RemoteInstallPowershell(request.Domain, request.User,
                        request.Password, request.Hostname))
                {
                    if (settingsFile)
                    {
                        EventLog.LogDebug("RMIS.InstallBA", "Transferring settings file to target machine - status => Copying");
                        theStatus[statusId].Step = InstallStep.Copying;
                        remoteInstall.TransferFileToRemoteSystem(settingsPath, RemoteInstallPaths.BASettingsPath);
                    }

                    EventLog.LogDebug("RMIS.InstallBA", "Installing on remote machine - status => Installing");
                    theStatus[statusId].Step = InstallStep.Installing;
                    // Only the file name is sent to the remote side: a path such as
                    // C:\Kits\setup.msi is passed as setup.msi.
                    remoteInstall.InstallBA(Path.GetFileName(request.InstallerPath));
                }

                if (settingsFile)
                {
                    // The step stays Offline while the installed machine has not yet been seen
                    // registering with this site controller.
                    theStatus[statusId].Step = InstallStep.Offline;

                    var hostnameToCheck = request.Hostname;
                    // Machines are matched by host name, so an IP address is first
                    // reverse-resolved. If the lookup fails with a SocketException or
                    // ArgumentException, the IP string itself is compared.
                    if (PathHandler.IsIPAddress(hostnameToCheck))
                    {
                        try
                        {
                            hostnameToCheck =
                                RemoteInstall.RemoteInstallPowershell.ExtractHostname(
                                    Dns.GetHostEntry(hostnameToCheck).HostName);
                        }
                        catch (SocketException)
                        {
                        }

                        catch (ArgumentException)
                        {
                        }
                    }
                    else
                    {
                        hostnameToCheck = RemoteInstall.RemoteInstallPowershell.ExtractHostname(hostnameToCheck);
                    }

                    EventLog.LogDebug(nameof(RemoteInstall), nameof(InstallBA), $"Waiting for remote machine '{hostnameToCheck}' to register with SC");
                    var start = DateTime.UtcNow;
                    // The loop polls for about a minute, sleeping 5 seconds between checks, which
                    // gives roughly a dozen attempts. The time spent in ListMachines counts toward
                    // the minute.
                    while (DateTime.UtcNow - start <= TimeSpan.FromMinutes(1))
                    {
                        // A match needs the host name, compared case-insensitively after
                        // ExtractHostname, plus an exact ordinal match on comment, user name and
                        // password. This distinguishes this install's registration from an older
                        // entry for the same host.
                        var exists =
                            webService.ListMachines(false)
                                .Where(machine =>
                                    StringComparer.OrdinalIgnoreCase.Compare(RemoteInstall.RemoteInstallPowershell.ExtractHostname(machine.Hostname),
                                        hostnameToCheck) == 0
                                    && StringComparer.Ordinal.Compare(machine.Comment, request.BACAComment) == 0
                                    && StringComparer.Ordinal.Compare(machine.UserName, BAUsername) == 0
                                    && StringComparer.Ordinal.Compare(machine.Password, BAPassword) == 0)
                                .Any();
                        if (exists)
                        {
                            EventLog.LogDebug(nameof(RemoteInstall), nameof(InstallBA), $"Remote machine has registered with SC");
                            theStatus[statusId].Step = InstallStep.Online;
                            theStatus[statusId].Progress = AsyncProgressState.Finished;
                            return;
                        }

                        Functional.Async.Async.TaskSleep(TimeSpan.FromSeconds(5));
                    }
                    
                    EventLog.LogDebug(nameof(RemoteInstall), nameof(InstallBA), $"Remote machine has not registered with SC");
                    theStatus[statusId].Progress = AsyncProgressState.Failed;
                    // "Monitor" is recorded even though the installer itself completed without an
                    // exception.
                    theStatus[statusId].ErrorCode = "Monitor";
                    return;
                }

                EventLog.LogDebug(nameof(RemoteInstall), nameof(InstallBA), $"Not registering with SC - finished");
                theStatus[statusId].Progress = AsyncProgressState.Finished;
                return;
            }
            catch (RemoteInstallException rie)
            {
                EventLog.LogDebug(nameof(RemoteInstall), nameof(InstallBA), $"RemoteInstallException: {rie}");
                theStatus[statusId].Progress = AsyncProgressState.Failed;
                // RemoteInstallException supplies its own error code, so it is caught before the
                // general Exception handler.
                theStatus[statusId].ErrorCode = rie.ErrorCode.ToString();
                theStatus[statusId].ErrorMessage = rie.Message;
                return;
            }
            catch (HttpError httpError)
            {
                EventLog.LogDebug(nameof(RemoteMachineInstallation), "InstallBA failed",
                    $"Failed to install BA with HTTP exception: {httpError}");
                // The HttpError is rethrown without a status change; the finally block still runs.
                throw httpError;
            }
            catch (Exception ex)
            {
                // The message is built the same way as in InstallDotNet, with the outer exception
                // message followed by one level of inner exception message.
                var errorMessage = new StringBuilder($"Install failed on remote machine: ");
                errorMessage.Append(ex.Message);

                if (ex.InnerException != null)
                {
                    errorMessage.Append(": ");
                    errorMessage.Append(ex.InnerException.Message);
                }

                EventLog.LogDebug(nameof(RemoteMachineInstallation), "InstallBA failed",
                    $"Failed to install BA with exception: {ex}");
                theStatus[statusId].Progress = AsyncProgressState.Failed;
                theStatus[statusId].ErrorCode = RemoteInstallErrorCode.Unknown.ToString();
                theStatus[statusId].ErrorMessage = errorMessage.ToString();
                return;
            }
            finally
            {
                // The finally block runs on every exit from the try, including the early returns
                // from the wait loop and the rethrown HttpError.
                File.Delete(settingsPath);

                if (!AnyOngoingOperation())
                {
                    RemoteInstall.RemoteInstallPowershell.DeleteShareAccount();
                }
            }
        }

        /// <summary>
        /// The action names are compared exactly and case-sensitively; on success errMsg is empty
        /// rather than null.
        /// </summary>
        protected override bool IsValidOperation(RemoteMachineInstallation request, out string errMsg)
        {
            if (request.Action != "BA" && request.Action != "DotNet" && request.Action != "Update")
            {
                errMsg = "Invalid action request: " + request.Action;
                return false;
            }

            errMsg = "";
            return true;
        }

        protected override string GetIDTag(RemoteMachineInstallation request) => request.Hostname;

        /// <summary>
        /// Returns true for keys that do not begin with the request's hostname. Because this is a
        /// prefix test, a key starting with "web10" also counts as matching a request for "web1".
        /// </summary>
        protected override bool FilterOperation(string key, RemoteMachineInstallation request)
            => !key.StartsWith(GetIDTag(request));

        /// <summary>
        /// Returns true when the two requests ask for different actions.
        /// </summary>
        protected override bool FilterOperationType(RemoteMachineInstallation request,
            RemoteMachineInstallation originalRequest)
            => request.Action != originalRequest.Action;

        /// <summary>
        /// Copies every field except the credentials: User, Domain, Password and the three BUI
        /// fields are blanked. A new field added to RemoteMachineInstallation must also be listed
        /// here, or it is lost from the copy.
        /// </summary>
        protected override RemoteMachineInstallation RemoveSecurityInfo(RemoteMachineInstallation request)
            => new RemoteMachineInstallation
            {
                MachineId = request.MachineId,
                UseShortTimeout = request.UseShortTimeout,
                KnownReachableOnly = request.KnownReachableOnly,
                Hostname = request.Hostname,
                HostMachineId = request.HostMachineId,
                Action = request.Action,
                ID = request.ID,
                InstallerPath = request.InstallerPath,
                Version = request.Version,
                DotNetInstalled = request.DotNetInstalled,
                Progress = request.Progress,
                ErrorMessage = request.ErrorMessage,
                ErrorCode = request.ErrorCode,
                Step = request.Step,
                BACAEnabled = request.BACAEnabled,
                BACAEnableRemoteConsole = request.BACAEnableRemoteConsole,
                BACAOpenFirewall = request.BACAOpenFirewall,
                BACAComment = request.BACAComment,
                User = String.Empty,
                Domain = String.Empty,
                Password = String.Empty,
                BUIUsername = String.Empty,
                BUIDomain = String.Empty,
                BUIPassword = String.Empty
            };

        /// <summary>
        /// Only Step is refreshed from the status entry. The request object passed in is changed in
        /// place and returned.
        /// </summary>
        protected override RemoteMachineInstallation FillOngoingStatus(RemoteMachineInstallation request)
        {
            StatusIDType statusId = new StatusIDType(request.ID);
            request.Step = theStatus[statusId].Step;
            return request;
        }

        /// <summary>
        /// Runs the "Update" PUT operation through the host machine's REST client. Unless the
        /// service is standalone, it first uploads the installer. It then posts the install
        /// request, waits up to 90 seconds for the host to stop answering (Offline), and then up to
        /// 5 minutes for it to answer again (Online/Finished). If no client is found, the step
        /// stays Copying, the second wait never starts, and the operation ends Failed with
        /// "NotStarted".
        /// </summary>
        private void
            UpdatePrineRexInstall(RemoteMachineInstallation request)
        {
            var ws = WebService.Instance;
            StatusIDType statusId = new StatusIDType(request.ID);
            theStatus[statusId].Progress = AsyncProgressState.Running;
            theStatus[statusId].Step = InstallStep.Copying;
            var hostMachineId = MachineId.UnsafeFromString(request.HostMachineId);
            var machineId = MachineId.UnsafeFromString(request.MachineId);
            // The monitor variable is reused as the start time of both waits.
            DateTime monitor;

            foreach (var client in ws.LookupRestClient(hostMachineId))
            {
                var standalone = WebService.Instance.IsStandalone;
                var uri = MachineInstallationService.Link("POST").Uri;

                // The upload temporarily raises the client timeout to 100 seconds, and the finally
                // block restores NormalTimeout on success and failure alike. On failure it records
                // Failed and returns false; only the non-aggregate path also sets the code
                // "Copying".
                FileTransferHandler fileTransfer = filePath =>
                {
                    client.Timeout = TimeSpan.FromSeconds(100);
                    var file = new FileInfo(filePath);
                    var fileRequest = new MachineInstallation { Filename = filePath };
                    var postFileWithRequestTask = client.PostFileWithRequest<MachineInstallationResponse>
                        (uri, file, ServiceStack.Common.Web.MimeTypes.GetMimeType(filePath), fileRequest);
                    try
                    {
                        postFileWithRequestTask.Wait();
                    }
                    catch (AggregateException ex)
                    {
                        theStatus[statusId].Progress = AsyncProgressState.Failed;
                        // Flatten merges nested AggregateExceptions, so the recorded message comes
                        // from the first underlying fault rather than from the wrapper.
                        theStatus[statusId].ErrorMessage = ex.Flatten().InnerException.Message;
                        return false;
                    }
                    catch (Exception ex)
                    {
                        theStatus[statusId].Progress = AsyncProgressState.Failed;
                        theStatus[statusId].ErrorCode = "Copying";
                        theStatus[statusId].ErrorMessage = ex.Message;
                        return false;
                    }
                    finally
                    {
                        client.Timeout = AsyncRestClient.NormalTimeout;
                    }

                    return true;
                };

                // In standalone mode nothing is uploaded, and InstallerPath is passed on as it is.
                if (!standalone)
                {
                    if (!fileTransfer(request.InstallerPath))
                    {
                        return;
                    }
                }

                theStatus[statusId].Step = InstallStep.Installing;
                var reqDto =
                    new MachineInstallation
                    {
                        Filename = request.InstallerPath,
                        Domain = request.Domain,
                        Username = request.User,
                        Password = request.Password
                    };

                // This POST uses the Link overload that takes the standalone flag, unlike the
                // upload URI built above.
                var postTask =
                    client.Post<MachineInstallationResponse>
                        (MachineInstallationService.Link(standalone, "POST").Uri, reqDto);

                try
                {
                    postTask.Wait();
                }
                catch (AggregateException ex)
                {
                    theStatus[statusId].Progress = AsyncProgressState.Failed;
                    theStatus[statusId].ErrorMessage = ex.Flatten().InnerException.Message;
                    return;
                }
                catch (Exception ex)
                {
                    theStatus[statusId].Progress = AsyncProgressState.Failed;
                    theStatus[statusId].ErrorCode = "Executing";
                    theStatus[statusId].ErrorMessage = ex.Message;
                    return;
                }

                if (postTask.Status == TaskStatus.RanToCompletion)
                {
                    // The first response that carries a ResponseStatus fails the operation with
                    // that response's code and message.
                    foreach (var response in postTask.Result.Response)
                    {
                        if (response.ResponseStatus != null)
                        {
                            theStatus[statusId].ErrorCode = response.ResponseStatus.ErrorCode;
                            theStatus[statusId].ErrorMessage = response.ResponseStatus.Message;
                            theStatus[statusId].Progress = AsyncProgressState.Failed;
                            return;
                        }
                    }
                }

                // A short timeout makes each poll fail quickly once the host's service goes down.
                client.Timeout = TimeSpan.FromSeconds(5);

                monitor = DateTime.UtcNow;
                try
                {
                    // In this loop, success means the service is still running. The first GET
                    // whose Wait throws an AggregateException moves the step to Offline. If the
                    // host keeps answering for 90 seconds, the operation fails with "NotStopped".
                    while (DateTime.UtcNow - monitor <= TimeSpan.FromSeconds(90))
                    {
                        var getTask = client.Get<MachineInstallationResponse>(MachineInstallationService.Link("GET").Uri);
                        getTask.Wait();
                    }

                    theStatus[statusId].Progress = AsyncProgressState.Failed;
                    theStatus[statusId].ErrorCode = "NotStopped";
                    return;
                }
                catch (AggregateException)
                {
                    theStatus[statusId].Step = InstallStep.Offline;
                }
                catch (Exception ex)
                {
                    theStatus[statusId].Progress = AsyncProgressState.Failed;
                    theStatus[statusId].ErrorMessage = ex.Message;
                    theStatus[statusId].ErrorCode = "Monitor";
                    return;
                }
            }

            // The second wait ends after 5 minutes or as soon as a GET succeeds and sets Online.
            // The break only leaves the inner foreach; the changed Step is what stops the while
            // loop.
            monitor = DateTime.UtcNow;
            while (DateTime.UtcNow - monitor <= TimeSpan.FromMinutes(5) && theStatus[statusId].Step == InstallStep.Offline)
            {
                foreach (var hostClient in ws.LookupRestClient(hostMachineId))
                {
                    // Each attempt looks the client up again and limits its timeout to 5 seconds,
                    // which bounds how long one failed poll takes.
                    hostClient.Timeout = TimeSpan.FromSeconds(5);
                    try
                    {
                        var getTask = hostClient.Get<MachineInstallationResponse>(MachineInstallationService.Link("GET").Uri);
                        getTask.Wait();
                        theStatus[statusId].Step = InstallStep.Online;
                        break;
                    }
                    catch (AggregateException)
                    {
                        // A failed GET means the host is still coming back, so the loop keeps
                        // polling until the deadline.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        theStatus[statusId].Progress = AsyncProgressState.Failed;
                        theStatus[statusId].ErrorCode = "Monitor2";
                        theStatus[statusId].ErrorMessage = ex.Message;
                        return;
                    }
                }
            }

            // When the deadline passes without a successful GET, the operation fails with
            // "NotStarted" and an empty message.
            if (theStatus[statusId].Step != InstallStep.Online)
            {
                theStatus[statusId].Progress = AsyncProgressState.Failed;
                theStatus[statusId].ErrorCode = "NotStarted";
                theStatus[statusId].ErrorMessage = String.Empty;
                return;
            }

            theStatus[statusId].Progress = AsyncProgressState.Finished;
        }
        #region Rest API methods

        /// <summary>
        /// Dispatches on the same three action names that IsValidOperation accepts. Any other value
        /// falls through with no status change.
        /// </summary>
        protected sealed override void PerformPut(RemoteMachineInstallation request)
        {
            if (request.Action == "BA")
            {
                InstallBA(request, false);
            }
            else if (request.Action == "Update")
            {
                UpdatePrineRexInstall(request);
            }
            else if (request.Action == "DotNet")
            {
                InstallDotNet(request);
            }
        }
        #endregion

        /// <summary>
        /// Operations are keyed on both MachineId and Hostname.
        /// </summary>
        public class Helper : HelperBase
        {
            protected override IEnumerable<string> GetKeyFields(RemoteMachineInstallation request) =>
                CollectKeys(request.MachineId, request.Hostname);
        }

        /// <summary>
        /// Returns false once a failed transfer has already been written to the status entry,
        /// telling the caller to stop.
        /// </summary>
        private delegate bool FileTransferHandler(string filePath);
    }
}
