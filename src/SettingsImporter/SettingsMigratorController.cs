/*
 * Runs a settings import as nine tracked activities under one root: a version check, stopping the
 * installed service, redirecting the daemon proxies, importing the archive, restoring the proxies,
 * restarting the service and three validations. MakeActivities must run before DoActivities, which
 * looks the activities up by the keys MakeActivities added. Each step catches exceptions raised
 * inside its try, logs them and ends its activity with a status rather than throwing. A failed or
 * too-new version check sets a shared flag that makes every later step skip itself. The UI is
 * reached through events raised for a too-new version and for failed validations, and their
 * arguments can cancel those steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.PrineRex;
using WelmeVio.Logging;
using WelmeVio.Daemons;
using WelmeVio.Preferences;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.StandardLogging;
using System.Runtime.Remoting;
using PrineRex.UI;
using PrineRex.UI.ContentPanels.GlobalSettings.EmailServerSettings;
using WelmeVio.PrineRex.Setup;
using System.IO;
using WelmeVio.Data.Zip;
using WelmeVio.BA.BackupEngines.Zip;
using System.Threading;
using WelmeVio.Globalization;
using SettingsMigrator;
using Activities = WelmeVio.Activities;
using ServiceProcess = WelmeVio.BA.ServiceProcess;

namespace SettingsImporter
{
    class SettingsMigratorController
    {
        /// <summary>
        /// The two captions with a {0} placeholder are filled with the major version number in
        /// MakeActivities.
        /// </summary>
        [LocalizedSetting]
        private static string lsImportPrineRexSettings = "Import PrineRex settings";
        [LocalizedSetting]
        private static string lsCheckSettingsVersion = "Check settings version";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsStopPrineRexV4Services = "Stop PrineRex v{0} services";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsStartPrineRexV4Services = "Start PrineRex v{0} services";
        [LocalizedSetting]
        private static string lsStartMigrationServices = "Start import";
        [LocalizedSetting]
        private static string lsCopyFiles = "Import settings";
        [LocalizedSetting]
        private static string lsStopMigrationServices = "Stop import";
        [LocalizedSetting]
        private static string lsValidateBackupJobs = "Validate backup jobs";
        [LocalizedSetting]
        private static string lsValidateMailServer = "Validate mail server settings";
        [LocalizedSetting]
        private static string lsValidateBUI = "Validate backup user identity";
        
        /// <summary>
        /// A static constructor runs once before the type is first used, so the captions are loaded
        /// before MakeActivities formats them.
        /// </summary>
        static SettingsMigratorController()
        {
            LocalizedSettings.Load(typeof(SettingsMigratorController));
        }

        /// <summary>
        /// Created in the constructor and shared by MakeActivities and DoActivities.
        /// </summary>
        private Activities.ActivityCollection root = null;
        /// <summary>
        /// Assigned by StartUpgradeServices and killed by StopUpgradeServices.
        /// </summary>
        private StandardLoggingCommandDaemon loggingDaemon;
        /// <summary>
        /// Set only by CheckSettingsVersion, when the archive version is unreadable or newer than
        /// the installed one. Once it is true, each later step calls Skip instead of running.
        /// </summary>
        private bool skipActivitiesFromNowOn = false;
        private string settingsFilePath;
        /// <summary>
        /// Starts true and is only ever cleared. Error and Cancelled endings clear it, as do the
        /// Warning endings of the two validations. The Warning endings of the proxy-swap steps
        /// leave it unchanged.
        /// </summary>
        private bool success = true;

        //To display to the user to explain the reason why migration fails
        private Version settingsVersionForDisplay;
        /// <summary>
        /// Filled by ValidateBackupJobs with the names of jobs whose encryption password cannot be
        /// read.
        /// </summary>
        private readonly List<string> jobNamesWithEmptyPassword = new List<string>();

        /// <summary>
        /// Stays null until GetSettingsVersion finds a non-empty second line in the version entry.
        /// </summary>
        public Version SettingsVersionForDiaplay
        {
            get { return settingsVersionForDisplay; }
        }

        /// <summary>
        /// True after a failed version check and also after a too-new one; in the too-new case
        /// MigrationSuccess stays true.
        /// </summary>
        public bool ActivitiesSkipped
        {
            get { return skipActivitiesFromNowOn; }
        }

        /// <summary>
        /// Must be set before DoActivities runs, because GetSettingsVersion and CopyFiles both read
        /// it.
        /// </summary>
        public string SettingsFilePath
        {
            set { settingsFilePath = value; }
        }

        public bool MigrationSuccess
        {
            get { return success; }
        }
        /// <summary>
        /// Exposes the live list, so its contents change whenever ValidateBackupJobs runs again.
        /// </summary>
        public List<string> JobNamesWithEmptyPassword => jobNamesWithEmptyPassword;

        public SettingsMigratorController()
        {
            // Create the root item
            root = new Activities.ActivityCollection("root", lsImportPrineRexSettings);
        }

        public Activities.ActivityCollection MakeActivities()
        {
            // Both service captions show the installed major version: a major version of 4 gives
            // "Stop PrineRex v4 services".
            string majorVersionNumber = BasicPreferences.GetInstance().MajorVersionNumber.ToString();

            // The keys run from "-3" to "5" in execution order. DoActivities looks each one up by
            // the same string, so a changed key must change in both places.
            root.AddActivityAtomic("-3", lsCheckSettingsVersion);
            root.AddActivityAtomic("-2", string.Format(lsStopPrineRexV4Services, majorVersionNumber));
            root.AddActivityAtomic("-1", lsStartMigrationServices);
            root.AddActivityAtomic("0", lsCopyFiles);
            root.AddActivityAtomic("1", lsStopMigrationServices); // It will stop the services and kill the daemon in the same time
            root.AddActivityAtomic("2", string.Format(lsStartPrineRexV4Services, majorVersionNumber));
            root.AddActivityAtomic("3", lsValidateBackupJobs);
            root.AddActivityAtomic("4", lsValidateMailServer);
            root.AddActivityAtomic("5", lsValidateBUI);

            return root;
        }

        /// <summary>
        /// Runs every step synchronously on the calling thread, including the fixed sleeps. The
        /// root ends as Success whatever the steps' statuses were, so callers read the outcome from
        /// MigrationSuccess and ActivitiesSkipped.
        /// </summary>
        public void DoActivities()
        {
            // Start root item
            root.Start();

            // Order matters. The service is stopped before the proxies are redirected and the
            // files are imported. The IPC proxies must be back before the restart and the
            // validations, which call the backup daemon through them.
            CheckSettingsVersion(root["-3"]);
            ServicesStopV4(root["-2"]);
            StartUpgradeServices(root["-1"]);
            CopyFiles(root["0"]);
            StopUpgradeServices(root["1"]);
            ServicesStartV4(root["2"]);
            ValidateBackupJobs(root["3"]);
            ValidateMailServer(root["4"]);
            ValidateBUI(root["5"]);

            // End root item
            root.End(Activities.ActivityStatus.Success);
        }

        /// <summary>
        /// Extracts only the version entry from the settings archive into the temporary work
        /// directory and reads it. The first line is the version compared with the installed one;
        /// an optional second line is the one shown to the user. Returns 0.0 (new Version()) when
        /// the archive or the entry is missing.
        /// </summary>
        private Version GetSettingsVersion()
        {
            var result = new Version();
           
            if (File.Exists(settingsFilePath))
            {
                string tempPath = BasicPreferences.GetInstance().TemporaryWorkDirectory;

                QuickZip.Unzip(settingsFilePath, tempPath, BAExport.QuickVersionFilename);

                string path = Path.Combine(tempPath, BAExport.QuickVersionFilename);

                if (File.Exists(path))
                {
                    using (var sr = new StreamReader(path))
                    {
                        // A missing or malformed first line throws here, and
                        // CheckSettingsVersion's catch turns that into an Error.
                        result = new Version(sr.ReadLine());
                        var displayVersionLine = sr.ReadLine();
                        if (!string.IsNullOrEmpty(displayVersionLine))
                        {
                            // An unparseable display line falls back to 0.0 instead of failing the
                            // check.
                            try
                            {
                                settingsVersionForDisplay = new Version(displayVersionLine);
                            }
                            catch
                            {
                                settingsVersionForDisplay = new Version();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the installed internal version with the archive's version. Example: with 4.2
        /// installed and an archive at 4.3, the archive is greater, so later steps skip and
        /// IncorrectSettingVersion receives 4.3. The activity still ends in Success and success
        /// stays true. An equal or older archive changes nothing here.
        /// </summary>
        public void CheckSettingsVersion(Activities.Activity activity)
        {
            activity.Start();
       
            try
            {
                var m_version = new Version(BasicPreferences.GetInstance().InternalVersion); 

                var versionFile = GetSettingsVersion();

                // 0.0 is what GetSettingsVersion returns when it found nothing, so it counts as
                // unreadable.
                if (versionFile == null || versionFile == new Version())
                    throw new Exception("Unable to retrieve the settings version");

                if (versionFile > m_version)
                {
                    skipActivitiesFromNowOn = true;
                    IncorrectSettingVersion?.Invoke(versionFile);
                }

                activity.End(Activities.ActivityStatus.Success);
            }
            catch (Exception ex)
            {
                // Any failure here, including an installed version that will not parse, ends in
                // Error, clears success and skips every later step.
                EventLog.AlternateLog("SettingsMigrator", "CheckSettingsVersion: " + ex);
                activity.End(Activities.ActivityStatus.Error);

                success = false;
                skipActivitiesFromNowOn = true;
            }
        }

        /// <summary>
        /// Stops the installed service and then waits a fixed five seconds. A failure clears
        /// success but, unlike the version check, does not make later steps skip.
        /// </summary>
        private void ServicesStopV4(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                try
                {
                    ServiceProcess.BAService.StopPrineRexService();
                    Thread.Sleep(5000);

                    activity.End(Activities.ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "ServicesStopV4: " + ex);
                    activity.End(Activities.ActivityStatus.Error);

                    success = false;
                }
            }
        }

        /// <summary>
        /// Starts the service only when the settings daemon does not answer over IPC, then waits
        /// ten seconds. After that it polls the backup daemon by listing jobs until it responds.
        /// </summary>
        private void ServicesStartV4(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                try
                {
                    if (!new WelmeVio.Daemons.Settings.SettingsDaemonProxy(new WelmeVio.Daemons.Settings.SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false).CheckIsAlive())
                    {
                        ServiceProcess.BAService.StartPrineRexService();
                        Thread.Sleep(10000);
                    }

                    // Makes up to five ListJobs attempts, with a ten-second pause after each of
                    // the first four failures, which adds up to 40 seconds of pauses. The fifth
                    // failure is rethrown to the outer catch and ends the activity in Error.
                    for (var i = 0; i < 5; i++)
                    {
                        try
                        {
                            WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.Instance.Jobs.ListJobs();
                            break;
                        }
                        catch
                        {
                            if (i == 4)
                                throw;
                        }
                        Thread.Sleep(10000);
                    }

                    activity.End(Activities.ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "ServicesStartV4: " + ex);
                    activity.End(Activities.ActivityStatus.Error);

                    success = false;
                }
            }
        }

        /// <summary>
        /// Runs the import itself while the service is stopped and the daemon proxies point at the
        /// local logging daemon and at no-op invokers.
        /// </summary>
        private void CopyFiles(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                try
                {
                    BAExport.ImportAll(settingsFilePath, false);
                    // The later checks (backup user identity) read the preferences just imported,
                    // not those read before the import.
                    BasicPreferences.GetInstance().LoadSettings();

                    activity.End(Activities.ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "CopyFiles: " + ex);
                    activity.End(Activities.ActivityStatus.Error);

                    success = false;
                }
            }
        }

        /// <summary>
        /// Reverses StartUpgradeServices. It sets up client remoting again, points the logging,
        /// settings and backup daemon proxies back at IPC invokers, and only then kills the local
        /// logging daemon. The logging proxy therefore already points elsewhere when that daemon is
        /// killed.
        /// </summary>
        private void StopUpgradeServices(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                try
                {
                    // To resume logging with a standard logging daemon proxy for reporting and cleanup
                    WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
                    WelmeVio.BA.Daemons.BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
                    StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
                    WelmeVio.Daemons.Settings.SettingsDaemonProxy.SetInstance(new WelmeVio.Daemons.Settings.SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
                    WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.SetInstance(new WelmeVio.BA.Daemons.Core.BADaemonCommandInvoker(new IpcConnectionSpecification()), false);

                    loggingDaemon.Kill();

                    activity.End(Activities.ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "StopUpgradeServices: " + ex);
                    // A failure here only yields Warning and leaves success unchanged.
                    activity.End(Activities.ActivityStatus.Warning);
                }
            }
        }
            
        /// <summary>
        /// Starts an in-process logging daemon and routes the logging proxy to it. Calls through
        /// the settings and backup daemon proxies go to no-op invokers until StopUpgradeServices
        /// replaces them.
        /// </summary>
        private void StartUpgradeServices(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                try
                {
                    // To stop logging by the users
                    loggingDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
                    StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(loggingDaemon));  // NOTE: will not be killed below (i.e. won't get processQuit event)
                    WelmeVio.Daemons.Settings.SettingsDaemonProxy.SetInstance(new NoOpCommandInvoker(), false);
                    WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.SetInstance(new NoOpCommandInvoker(), false);

                    activity.End(Activities.ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "StartUpgradeServices: " + ex);
                    // As in the stop step, a failure is only a Warning and does not clear success.
                    activity.End(Activities.ActivityStatus.Warning);
                }
            }
        }

        /// <summary>
        /// Lists the jobs through the restored backup daemon proxy. For each job it calls
        /// SetOldEncryptedPasswordIfRequired with the job's backup engine, then records the job's
        /// name if IsEncryptionPasswordUnableToBeRead is set. Unreadable passwords are only
        /// collected; the activity still ends in Success, and only an exception fails it.
        /// </summary>
        private void ValidateBackupJobs(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                try
                {
                    //Clear before populate the list
                    jobNamesWithEmptyPassword.Clear();

                    foreach (var job in WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.Instance.Jobs.ListJobs())
                    {
                        job.Destination.SetOldEncryptedPasswordIfRequired(job.BackupEngine);
                        if (job.Destination.IsEncryptionPasswordUnableToBeRead)
                        {
                            jobNamesWithEmptyPassword.Add(job.Name);
                        }
                    }

                    activity.End(Activities.ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "ValidateBackupJobs: " + ex);
                    activity.End(Activities.ActivityStatus.Error);

                    success = false;
                }
            }
        }
        
        /// <summary>
        /// Raised only when the loaded mail settings fail validation; a handler may set Cancel.
        /// </summary>
        public event EventHandler<ValidationEventArgs> SetupEmailServer;
        /// <summary>
        /// Loads and validates the mail settings. Valid settings end in Success. Invalid settings
        /// raise SetupEmailServer: a Cancel ends in Cancelled, and otherwise the step ends in
        /// Error. The handler's PassValidation is not read here, so the result rests on the first
        /// validation alone.
        /// </summary>
        private void ValidateMailServer(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                var validationEventArgs = new ValidationEventArgs();

                EmailServerSettingsContent ctrlEmailServerSettings = null;
                try
                {
                    ctrlEmailServerSettings = new EmailServerSettingsContent();
                    ctrlEmailServerSettings.LoadMe();
                    var bIsEmailConfigValid = ctrlEmailServerSettings.ValidateMe();

                    if (!bIsEmailConfigValid)
                    {
                        SetupEmailServer?.Invoke(this, validationEventArgs);
                    }

                    if (validationEventArgs.Cancel)
                    {
                        activity.End(Activities.ActivityStatus.Cancelled);
                        success = false;
                    }
                    else
                    {
                        if (bIsEmailConfigValid)
                            activity.End(Activities.ActivityStatus.Success);
                        else
                        {
                            activity.End(Activities.ActivityStatus.Error);
                            success = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the proxy-swap steps, a Warning here still clears success.
                    EventLog.AlternateLog("SettingsMigrator", "ValidateMailServer: " + ex);
                    activity.End(Activities.ActivityStatus.Warning);
                    success = false;
                }
            }
        }
        
        /// <summary>
        /// Raised when the stored user identity fails the process test; a handler may set Cancel or
        /// clear PassValidation.
        /// </summary>
        public event EventHandler<ValidationEventArgs> SetupBUI;
        /// <summary>
        /// Raised by CheckSettingsVersion with the archive's version when it is newer than the
        /// installed one.
        /// </summary>
        public event Action<Version> IncorrectSettingVersion;

        /// <summary>
        /// Tests the user name, password and domain from the preferences that CopyFiles reloaded,
        /// using TestProcessAsUser. When the test succeeds no event is raised, and PassValidation
        /// keeps its default of true, giving Success. On failure the handler decides: Cancel gives
        /// Cancelled, PassValidation left true gives Success, and PassValidation set to false gives
        /// Error.
        /// </summary>
        private void ValidateBUI(Activities.Activity activity)
        {
            if (skipActivitiesFromNowOn)
            {
                activity.Skip();
            }
            else
            {
                activity.Start();

                var validationEventArgs = new ValidationEventArgs();
                
                // These reads happen before the try, so an exception here is not turned into a
                // Warning.
                string userName = BasicPreferences.GetInstance().UserName;
                string userPassword = BasicPreferences.GetInstance().UserPassword;
                string userDomain = BasicPreferences.GetInstance().UserDomain;
                string tempPath = BasicPreferences.GetInstance().TempPath;

                WelmeVio.UserId.TestResult result;
                try
                {
                    string errorMsg;
                    result = new WelmeVio.UserId.TestProcessAsUser().TestProcess(userName, userPassword, userDomain, tempPath, out errorMsg);
                    //To invoke validation event if the result is not successful
                    if (result!=WelmeVio.UserId.TestResult.Success)
                    {
                        SetupBUI?.Invoke(this, validationEventArgs);
                    }

                    if (validationEventArgs.Cancel)
                    {
                        activity.End(Activities.ActivityStatus.Cancelled);
                        success = false;
                    }
                    else
                    {
                        if (validationEventArgs.PassValidation)
                            activity.End(Activities.ActivityStatus.Success);
                        else
                        {
                            activity.End(Activities.ActivityStatus.Error);
                            success = false;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("SettingsMigrator", "ValidateBUI: " + ex);
                    activity.End(Activities.ActivityStatus.Warning);                // NOTE: final activity, set to warning to continue upgrade
                    success = false;
                }
            }
        }
    }
}
