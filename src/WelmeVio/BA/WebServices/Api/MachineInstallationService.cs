/*
 * Handles the upload and launch of installer packages on this machine. A POST without
 * SiteControllerUpdate stores uploaded files in the temp directory. A POST with it runs
 * UpdateTool.exe from the installation path on the installer in the temp directory, first copying
 * the installer there from request.Filename when the flag is true. The tool runs as a Windows
 * account taken from the request or else from preferences, and that account is granted the
 * log-on-as-batch right first. Failures come back as a ResponseStatus error code inside a normal
 * response rather than as an HTTP error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;

using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Preferences;
using WelmeVio.HelperApplications;
using WelmeVio.Logging;
using WelmeVio.Security.UserRights;
using System.IO;

namespace WelmeVio.BA.WebServices.Api
{
    public class MachineInstallationService : RestServiceBase<MachineInstallation, MachineInstallationResponse>
    {
        public static Link Link(params string[] method)
        {
            return new MachineInstallation().GetLink(method);
        }

        public static Link Link(bool siteControllerUpdate, params string[] method)
        {
            return new MachineInstallation { SiteControllerUpdate = siteControllerUpdate }.GetLink(method);
        }

        protected override HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        protected override MachineInstallationResponse ProcessGet(MachineInstallation request)
        {
            return new MachineInstallationResponse();
        }

        protected override MachineInstallationResponse ProcessPost(MachineInstallation request)
        {
            // A missing flag marks the upload step. A false flag skips the copy below and expects
            // the installer to be in the temp directory already.
            if (!request.SiteControllerUpdate.HasValue)
            {
                var tempPath = System.IO.Path.GetTempPath();

                foreach (var file in base.RequestContext.Files)
                {
                    // Keeps only uploads whose name ends request.Filename, ignoring case. For
                    // example, a Filename of C:\pkg\setup.msi keeps an upload named setup.msi.
                    if (request.Filename.EndsWith(file.FileName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Path.GetFileName strips any directory from the uploaded name, so the
                        // file is written directly into the temp directory.
                        var destinationFile = Path.Combine(tempPath, Path.GetFileName(file.FileName));
                        file.SaveTo(destinationFile);
                    }
                }
            }
            else
            {
                try
                {

                    var filepath = Path.Combine(BasicPreferences.GetInstance().InstallationPath , "UpdateTool.exe");
                    EventLog.AlternateLog("MachineInstallation", string.Format("Command: {0}", filepath));

                    // This is the same temp location the upload step writes to, so an installer
                    // uploaded earlier is found here.
                    var installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(request.Filename));
                    var msiArgs = "REBOOT=ReallySuppress";
                    EventLog.AlternateLog("MachineInstallation", string.Format("Args: {0}", installerPath));
                    EventLog.AlternateLog("MachineInstallation", string.Format("MSI Args: {0}", msiArgs));

                    if (request.SiteControllerUpdate.Value == true)
                    {
                        // The target is deleted first because File.Copy without overwrite fails
                        // when the target already exists.
                        if (System.IO.File.Exists(installerPath))
                        {
                            System.IO.File.Delete(installerPath);
                        }
                        System.IO.File.Copy(request.Filename, installerPath);
                    }

                    string username, domain, password;
                    // The request's credentials are used only when all three are non-empty.
                    // Otherwise all three come from preferences, so the two sources are never
                    // mixed.
                    if (!string.IsNullOrEmpty(request.Username) && !string.IsNullOrEmpty(request.Domain) && !string.IsNullOrEmpty(request.Password))
                    {
                        username = request.Username;
                        domain = request.Domain;
                        password = request.Password;
                    }
                    else
                    {
                        domain = BasicPreferences.GetInstance().UserDomain;
                        username = BasicPreferences.GetInstance().UserName;
                        password = BasicPreferences.GetInstance().UserPassword;
                    }

                    // Incomplete credentials are reported with the CredentialsBUI code instead of
                    // being thrown.
                    if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    {
                        return new MachineInstallationResponse
                        {
                            ResponseStatus = new ResponseStatus
                            {
                                ErrorCode = "CredentialsBUI"
                            }
                        };
                    }

                    // Grants the account the log-on-as-batch right before the process is started
                    // under it.
                    GrantUserRights.AddRightsToAccount(domain + "\\" + username, SERights.LogonAsBatch);

                    // This array names the built-in Administrators group and is handed to
                    // CreateProcessAsUser together with the account.
                    StartProcess.WELL_KNOWN_SID_TYPE[] sidArray = new StartProcess.WELL_KNOWN_SID_TYPE[] { StartProcess.WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid };

                    // The installer path is quoted so that spaces in the temp path stay one
                    // argument. The MSI property follows it.
                    var args = string.Format("\"{0}\" {1}", installerPath, msiArgs);
                    // The returned process id is used only to look up the process for logging. The
                    // method returns without waiting for the tool to exit.
                    var proc = System.Diagnostics.Process.GetProcessById(StartProcess.CreateProcessAsUser(filepath, args, username, password, domain, true, false, sidArray));
                    EventLog.AlternateLog("MachineInstallation", string.Format("Process {0}, ID: {1}", proc.ProcessName, proc.Id));
                    return new MachineInstallationResponse();
                }
                catch (CannotLogonUserException eLog)
                {
                    return new MachineInstallationResponse
                    {
                        ResponseStatus = new ResponseStatus
                        {
                            ErrorCode = "Credentials",
                            Message = eLog.Message
                        }
                    };
                }
                catch (Exception exCatch)
                {
                    return new MachineInstallationResponse
                    {
                        ResponseStatus = new ResponseStatus
                        {
                            ErrorCode = "Failed",
                            Message = exCatch.Message
                        }
                    };
                }
            }

            return new MachineInstallationResponse();
        }

        public class Helper : HelperBase
        {
            /// <summary>
            /// No key fields are returned for this resource.
            /// </summary>
            protected override IEnumerable<string> GetKeyFields(MachineInstallation request)
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
