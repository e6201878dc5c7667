using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using WelmeVio;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.ServiceProcess;
using WelmeVio.BA.WebServices;
using WelmeVio.PrineRex.Diagnostics;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Data.FileSystem;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Threading;
using WelmeVio.Traverser;
using WelmeVio.WebServices;
using Path = WelmeVio.Traverser.Path;

namespace PrineRexMultisiteManagerService
{
    /// <summary>
    /// Single background thread that hosts the settings daemon, the logging daemon and the web
    /// service, prepares the data folders, and stops the service when a daemon stalls.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Instance)]
    [SettingContext("Dynamic text used be the MultsiteManager Service, used in event log messages only", "")]
    public class MultisiteManagerSettingsWorkerThread : SettingsWorkerThread, ILoggable
    {
        // what's the longest a daemon can be sleeping before the service calls it dead?
        // at most this is should be equal to the longest any daemon waits before accepting requests, but otherwise
        // it should be fairly large, because if we kill a daemon then:
        // 1. there is likely to be no useful feedback from the log
        // 2. the settings and log migh get out of sync
        private const double ALIVE_TIMEOUT_IN_SECONDS = 1 * 60 * 60 * 1.5;
        /// <summary>
        /// Marker text appended to the service description; its presence means recovery options are
        /// already set, so they are set only once per install.
        /// </summary>
        private const string serviceRecoveryOptionsWereSet = "Recovery options were set";

        private readonly static string productTypeString = InstalledProductType.MultiSiteManager.ToString();

        /// <summary>
        /// Milliseconds to wait for each daemon to answer at startup; at 500 ms per poll that is 60
        /// polls.
        /// </summary>
        [NonSetting] private static int ServiceStartTimeout = 30000;
        [NonSetting] private static MultisiteManagerSettingsWorkerThread StaticInstance = null;

        [NonSerialized]
        private StandardLoggingCommandDaemon standardLoggingCommandDaemon = null;

        [NonSerialized]
        private SettingsCommandDaemon settingsCommandDaemon = null;

        [NonSerialized]
        private IStoppableService stoppableService = null;

        [NonSerialized]
        private WebService webService = null;

        [NonSerialized]
        [NonSetting]
        private System.Timers.Timer upgradeProtectionChecker;
        /// <summary>
        /// Upgrade-protection expiry is refreshed once a day and also once at startup.
        /// </summary>
        private static readonly TimeSpan UpgradeProtectionCheckInterval = TimeSpan.FromDays(1);

        /// <summary>Gets the standard logging command daemon.</summary>
        public StandardLoggingCommandDaemon StandardLoggingCommandDaemon
        {
            get
            {
                return standardLoggingCommandDaemon;
            }
        }

        /// <summary>Gets the settings command daemon.</summary>
        public SettingsCommandDaemon SettingsCommandDaemon
        {
            get
            {
                return settingsCommandDaemon;
            }
        }

        /// <summary>Gets the current WebService</summary>
        public WebService WebService
        {
            get
            {
                return this.webService;
            }
        }

        // --------------------------------------
        // threading
        // --------------------------------------

        protected override bool FinishAllRequestsBeforeEnd
        {
            // The loop does not drain queued requests before ending, so a stalled daemon ends the
            // service straight away.
            get { return false; }
        }


        protected override int MainLoopWait
        {
            // Each pass of the loop checks daemon liveness, so a stalled daemon is noticed within
            // about 5 seconds of timing out.
            get { return 5000; } // bigger values for the sake of the shared CPU
        }

        [StaticSetting] private static TimeSpan IsAlivePeriod = TimeSpan.FromSeconds(10);
        [StaticSetting] private static bool DisableAliveChecking = false;

        private MultisiteManagerSettingsWorkerThread(IStoppableService stoppableService)
            : base("MultisiteManager Service Thread")
        {
            this.stoppableService = stoppableService;
        }

        // --------------------------------------
        // localization
        // --------------------------------------
        [LocalizedSetting]
        private static string lsErrorClosingServicePleaseRestart = "The 'MultisiteManager Service' is closing due to an internal error. Please try restarting the 'MultisiteManager Service' service, or contact support if this issue continues.";

        private const string BAMMSERVICE = "bammservice";

        private static readonly Path.Component configuration = (Path.Component)"configuration";
        private static readonly Path.Component webservices = (Path.Component)"webservices";
        private static readonly Path.Component basicPrefs = (Path.Component)"WelmeVio.Preferences.BasicPreferences.config";

        static MultisiteManagerSettingsWorkerThread()
        {
            StaticSettings.Load(typeof(MultisiteManagerSettingsWorkerThread));
        }

        // --------------------------------------
        // porcelain
        // --------------------------------------
        /// <summary>Gets the current instance</summary>
        /// <returns>the current instance, or null if there currently is none</returns>
        public static MultisiteManagerSettingsWorkerThread GetInstance()
        {
            return StaticInstance;
        }

        /// <summary>Creates and returns an instance, making sure that it only ever exists once per process
        /// <para>If one already exists, it will simply return the existing instance</para>
        /// <para>Otherwise it will create and start the thread, and you must call End to shut it down</para>
        /// </summary>
        /// <returns>the one and only instance</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static MultisiteManagerSettingsWorkerThread CreateInstance(IStoppableService stoppableService)
        {
            if (StaticInstance == null)
            {
                StaticInstance = new MultisiteManagerSettingsWorkerThread(stoppableService);
                StaticInstance.Start();
            }
            return StaticInstance;
        }

        // --------------------------------------
        // porcelain for settings
        // --------------------------------------
        /// <summary>Makes this daemon available through remoting </summary>
        public static void SetupRemotingAsServer()
        {
            // The IPC channel name must match the one clients use to reach this service.
            RemotingConfigurationEx.SetupRemotingServerIpcChannels(BAMMSERVICE);

            // sets the commandDaemon up as the service itself, that will handle invoked remoting calls
            StandardLoggingDaemonInvoker.RegisterRemotingService();
            SettingsDaemonInvoker.RegisterRemotingService();
        }

        // threading methods and functions
        bool StartDaemons()
        {
            // this is really important as if the host falls over, we don't want it to spin repeatedly
            System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

            SetupRemotingAsServer();

            StartSettingsCommandDaemon();
            StartStandardLoggingCommandDaemon();
            StartWebService();

            // make sure the settings are up and running
            int totalWait = ServiceStartTimeout;
            // Failing to answer within the timeout is not fatal: the loop only gives up waiting,
            // and StartDaemons always returns true.
            while (!SettingsDaemonProxy.Instance.CheckIsAlive())
            {
                Thread.Sleep(500);

                totalWait -= 500;
                if (totalWait <= 0)
                    break;
            }

            // and then reset and make sure the logging is up and running
            totalWait = ServiceStartTimeout;
            while (!StandardLoggingDaemonProxy.GetInstance().CheckIsAlive())
            {
                Thread.Sleep(500);

                totalWait -= 500;
                if (totalWait <= 0)
                    break;
            }

            return true;
        }

        protected override bool OnStart()
        {
            // as the service, we can afford to wait 5 extra seconds to load/save settings
            // and I believe this is where we cut down from 97MB to 32MB of working memory
            GCSettings.LatencyMode = GCLatencyMode.Batch;

            ExceptionCatchingProgram.DefaultPreInitialize();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Must run before the daemons start, because it can migrate and rewrite the preference
            // files that the daemons then serve.
            CheckInstallationSetup();

            if (!StartDaemons())
                return false;

            // the service is the one managing the configuration files, as far as I can tell

            SettingsBase.UseServer = true;  // to stop the settings locking
            StandardLoggingDaemonProxy.UseServer = true;

            BasicPreferences.GetInstance().LoadSettings();
            ProductManager.GetInstance().LoadSettings();

            // System.Timers fires on a pool thread, so queries can overlap with the one started
            // just below.
            upgradeProtectionChecker = new System.Timers.Timer(UpgradeProtectionCheckInterval.TotalMilliseconds);
            upgradeProtectionChecker.Elapsed += (s, e) => checkUpgradeProtection();
            upgradeProtectionChecker.Start();
            checkUpgradeProtection();

            EventLog.LogEvent(EventLevel.Info, "MultisiteManager Server", "Run started");
            return true;
        }

        private void checkUpgradeProtection()
        {
            var q = new UpgradeProtectionQuery();
            // When the query cannot be sent, the stored expiry is kept as it is.
            if (q.CanSendQuery)
            {
                q.Finished += OnUpgradeProtectionQueryFinished;
                q.DoQueryAsync();
            }
        }

        private void OnUpgradeProtectionQueryFinished(object sender, UpgradeProtectionQuery.ResponseEventArgs args)
        {
            var response = args.Response;

            if (response.ContentType == UpgradeProtectionQuery.QueryResponse.ContentTypeEnum.Date)
            {
                // Only a successful reply overwrites the expiry; failed or error replies leave the
                // old date in place.
                ProductManager.GetInstance().UpgradeProtectionExpiry = response.Date;
            }
        }

        // Migration:

        Maybe<Path> FindPreviousDataPath()
        {
            var currentVersion = GetType().Assembly.GetName().Version.Major;
            var earliestSupportedVersion = 8;
            var programDataDir = Path.FromString(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

            // Checks major versions from the one just below the current one down to 8 and takes
            // the newest folder that holds basic preferences. For major 11 this checks v10, v9 and
            // v8; the current version itself is never included.
            return Enumerable.Range(earliestSupportedVersion, currentVersion - earliestSupportedVersion).Reverse()
                .Select(n => programDataDir / (Path.Component)String.Format("PrineRex MultiSite Manager v{0}", n))
                .Where(dir => FilesystemTraverser.FileExists(dir / configuration / basicPrefs))
                .FirstOrNothing();
        }

        bool CheckForMigration(string dataPath)
        {
            var DataDir = Path.FromString(dataPath);
            var configDestDir = DataDir / configuration;
            var servicesDestDir = DataDir / webservices;

            try
            {
                if (!FilesystemTraverser.FileExists(configDestDir / basicPrefs))
                {
                    EventLog.AlternateLog("CheckForMigration", "No program data found, will look for an old version to migrate from.");
                    foreach (var previousVersion in FindPreviousDataPath())
                    {
                        EventLog.AlternateLog("CheckForMigration", string.Format("Will attempt to migrate program data from {0}", previousVersion));
                        // UpdateOnly with OverWrite means a destination file is replaced only when
                        // the source copy is newer.
                        var replicator = new TreeReplicator(new WelmeVio.Replicator.Options { OverWrite = true, UpdateOnly = true, UseBackupStreams = false, UseBackupWrite = false, Verbose = true});
                        replicator.Add(previousVersion / configuration, configDestDir);
                        replicator.Add(previousVersion / webservices, servicesDestDir);

                        replicator.ErrorEntryText += replicator_ErrorEntryText;
                        replicator.LogEntryText += replicator_LogEntryText;
                        replicator.Replicate();

                        ReactivateLicenseKey();

                        EventLog.AlternateLog("CheckForMigration", string.Format("Migration from {0} completed.", previousVersion));
                        // Returns after the first (newest) previous version, so older versions are
                        // never merged in.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // A failed migration is logged and startup goes on with empty folders created
                // below.
                EventLog.AlternateLog("CheckForMigration", "Migration failed: " + e.Message);
            }
            // if all goes well, we'll create these folders for user files
            DirectoryEx.CreateEntireDirectory(configDestDir.LogicalPath);
            DirectoryEx.CreateEntireDirectory(servicesDestDir.LogicalPath);

            return false;
        }

        void ReloadBasicPreferences()
        {
            var basicPrefs = BasicPreferences.GetInstance();
            basicPrefs.LoadSettings();
            // The version is stamped before activation so the activation request carries the
            // current version.
            if (basicPrefs.VersionNumber != GlobalVersion.VERSION_NUMBER)
            {
                basicPrefs.VersionNumber = GlobalVersion.VERSION_NUMBER;
                basicPrefs.SaveSettings(); // Caution: not synced with setting-daemons
            }
        }

        // Starting in BA v10 update 3 we used a different installation directory and had to migrate/obsolete any old
        // license keys, as such, we have to re-activate them.
        //
        // This will also tell the system that a license is actually valid on another machine.
        void ReactivateLicenseKey()
        {
            ReloadBasicPreferences();
            var formerLegacyProducts = new WelmeVio.BA.Licensing.LicenceControlController().LegacyProducts;
            // With no legacy products nothing is activated and only a log line is written.
            if (formerLegacyProducts.Length > 0)
            {
                var keys = formerLegacyProducts.Select(p => p.ProductKey).ToArray();

                EventLog.AlternateLog("ReactivateLicenseKeys", string.Format("Legacy keys found: {0}", string.Concat(keys.Intersperse(" "))));

                var activationProcess = new ActivationProcess(WelmeVio.BA.Licensing.BALicenseManager.CurrentBAProductSuite);
                activationProcess.SetAdditionalAttributes();
                keys.ForAll(activationProcess.AddProduct);
                // Activation errors are only logged, so a migration still counts as completed when
                // reactivation fails.
                try
                {
                    if (activationProcess.Activate())
                        EventLog.AlternateLog("ReactivateLicenseKeys", "Legacy keys successfully reactivated");
                    else
                        EventLog.AlternateLog("ReactivateLicenseKeys", "Legacy keys not successfully reactivated");
                }
                catch (Exception e)
                {
                    EventLog.AlternateLog("ReactivateLicenseKeys", "Exception: " + e.Message);
                }
            }
            else
                EventLog.AlternateLog("ReactivateLicenseKeys", "No legacy keys found");
        }

        private void replicator_LogEntryText(string message)
        {
            EventLog.AlternateLog("CheckForMigration", "Log entry: " + message);
        }

        void replicator_ErrorEntryText(string message)
        {
            EventLog.AlternateLog("CheckForMigration", "Error: " + message);
        }
        void CheckInstallationSetup()
        {
            var basicPrefs = BasicPreferences.GetInstance();

            // All three folders are created before migration, which needs DataPath to exist.
            DirectoryEx.CreateEntireDirectory(basicPrefs.DataPath);     // v6 only
            DirectoryEx.CreateEntireDirectory(basicPrefs.LogsPath);     // v6 only
            DirectoryEx.CreateEntireDirectory(basicPrefs.TempPath);     // v6 only

            if (CheckForMigration(basicPrefs.DataPath))
                basicPrefs.LoadSettings(); // Caution: not synced with setting-daemons

            bool dirty = false;
            if (basicPrefs.VersionNumber != MultisiteManagerService.VERSION_NUMBER)
            {
                basicPrefs.VersionNumber = MultisiteManagerService.VERSION_NUMBER;
                dirty = true;
            }

            // this is a tricky bit, because we have to be able to unistall, we can't just
            // look for an installation guid in the reg, as the registry (and program files directory)
            // is blown away after the first install.
            //
            // If this value is, empty check the registry, then check for an ini file with an installation guid, or just generate a new one.
            // Else if the existing setting is NOT the same as the ini file (which we always update) then update the basicpref, as things must have
            // been manually copied to the program data directory
            //
            string installationGuidFileValue = InstallInfo.GetFirstInstallationGuid();
            // The guid in preferences wins over the file once it is set; the file value is used
            // only to fill an empty setting.
            if (basicPrefs.InstallationGuid.IsNullOrEmpty())
            {
                basicPrefs.InstallationGuid = installationGuidFileValue;
                dirty = true;
            }

            // in this case it was an old installation
            if (installationGuidFileValue == String.Empty)
            {
                InstallInfo.InitializeFirstInstallationGuid(basicPrefs.InstallationGuid);
            }

            if (basicPrefs.ProductType != productTypeString)
            {
                basicPrefs.ProductType = productTypeString;
                dirty = true;
            }

            if (dirty)
            {
                // Saved once at the end so that several changes cause a single write.
                basicPrefs.SaveSettings(); // Caution: not synced with setting-daemons
            }

            var eventCopyToPath = System.IO.Path.Combine(basicPrefs.DataPath, "Events");
            var eventDistributionPath = System.IO.Path.Combine(basicPrefs.InstallationPath, "Events");
            try
            {
                new DiskFolder(eventDistributionPath).CopyTo(new DiskFolder(basicPrefs.DataPath), true);
            }
            catch (Exception e)
            {
                // Failing to copy events is logged as critical but does not stop the service from
                // starting.
                LogError(ErrorLevel.Critical, "ME00", string.Format("Failed to copy marketing events from '{0}' to '{1}'", eventDistributionPath, eventCopyToPath), e);
            }

            foreach (string subdirectory in new string[] { "imgs" })
            {
                string destinationDirectory = System.IO.Path.Combine(basicPrefs.DataPath, subdirectory);
                string sourceDirectory = System.IO.Path.Combine(basicPrefs.InstallationPath, subdirectory);
                // A missing source is only logged; the copy below is still tried and its failure
                // is also just logged.
                if (!Directory.Exists(sourceDirectory))
                {
                    LogDebug("Install Check", string.Format("Setup error: subdirectory '{0}' doesn't exist for copy", sourceDirectory));
                }

                // Skips the copy when data and install folders are the same, which would copy a
                // folder onto itself.
                if (sourceDirectory != destinationDirectory)
                {
                    try
                    {
                        DiskFolder sourceFolder = new DiskFolder(sourceDirectory);
                        DiskFolder dataFolder = new DiskFolder(basicPrefs.DataPath);
                        // The whole subfolder is copied into DataPath, not into
                        // destinationDirectory; destinationDirectory is used only for the
                        // comparison and the message.
                        sourceFolder.CopyTo(dataFolder, true);
                    }
                    catch (Exception ex)
                    {
                        LogDebug("Install Check", string.Format("Setup error: cannot copy subdirectory '{0}' to '{1}': {2}", sourceDirectory, destinationDirectory, ex));
                    }
                }
            }

            try
            {
                if (!HasMultiSiteManagerServiceRecoveryOptionsBeenSet())
                {
                    LogDebug("Install Check", "Setting service recovery options");
                    BAService.SetServiceRecoveryOptions(BAServiceType.MultiSiteManager);
                    LogDebug("Install Check", "Setting service recovery options - Success!");
                    LogDebug("Install Check", "Updating service description");
                    // The marker is written only after the recovery options succeed; a throw
                    // before this leaves no marker, so the next start tries again.
                    SetMultiSiteManagerServiceRecoveryOptionsHaveBeenSet();
                    LogDebug("Install Check", "Updating service description - Success!");
                }
            }
            catch (Exception ex)
            {
                LogDebug("Install Check", String.Format("Setup error: unable to get/set service recovery options: '{0}'", ex.Message));
            }
        }

        private bool HasMultiSiteManagerServiceRecoveryOptionsBeenSet()
        {
            bool result = false;
            string MultiSiteManagerServiceName = BAService.GetServiceName(BAServiceType.MultiSiteManager);
            string description = BAService.GetServiceDescription(MultiSiteManagerServiceName);
            // A null or empty description counts as not set.
            if (!string.IsNullOrEmpty(description) && description.Contains(serviceRecoveryOptionsWereSet))
            {
                result = true;
            }
            return result;
        }

        private void SetMultiSiteManagerServiceRecoveryOptionsHaveBeenSet()
        {
            string MultiSiteManagerServiceName = BAService.GetServiceName(BAServiceType.MultiSiteManager);
            string description = BAService.GetServiceDescription(MultiSiteManagerServiceName);
            if (string.IsNullOrEmpty(description))
            {
                description = "Service supporting PrineRex MultiSite Manager - Recovery options were set";
            }
            else
            {
                description += " - Recovery options were set";
            }
            BAService.SetServiceDescription(MultiSiteManagerServiceName, description);
        }

        void StartStandardLoggingCommandDaemon()
        {
            standardLoggingCommandDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
            // The proxy calls this daemon directly in the same process instead of going through
            // remoting.
            StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(standardLoggingCommandDaemon));
        }

        void StartSettingsCommandDaemon()
        {
            settingsCommandDaemon = SettingsCommandDaemon.CreateInstanceAndStart();
            SettingsDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(settingsCommandDaemon), false);
        }

        void StartWebService()
        {
            RuntimeInfo.IsMultiSite = true;
            // Must be set before the web service is created so that it runs in multisite mode.
            webService = WebService.CreateInstance();
            webService.ContactSupportSender = Maybe.Create<IContactSupportSender>(Diagnostics.ContactSupportSender);
            webService.Start();
        }

        void StopWebService()
        {
            if (webService != null)
            {
                webService.Stop();
            }
        }

        protected override void OnEnd()
        {
            EventLog.LogEvent(EventLevel.Info, "PrineRex Server", "Run completed");

            // Shuts down in reverse dependency order: the web service first, because it may still
            // call the daemons, then logging, then settings.
            StopWebService();
            EndStandardLoggingCommandDaemon();
            EndSettingsCommandDaemon();

            // Stops the hosting service so Windows does not keep a service running without its
            // worker.
            if (stoppableService != null)
                stoppableService.Stop();
        }

        void EndStandardLoggingCommandDaemon()
        {
            if (standardLoggingCommandDaemon != null)
            {
                standardLoggingCommandDaemon.Kill();
            }
        }

        void EndSettingsCommandDaemon()
        {
            if (settingsCommandDaemon != null)
            {
                settingsCommandDaemon.Kill();
            }
        }

        /// <summary>Checks whether the the thread should exit</summary>
        /// <param name="exitNow">whether the thread should exit</param>
        protected override void OnProcessLoop(out bool exitNow)
        {
            // only end when one or all daemons is dead, not when the others are still in the middle of finishing
            // going through the backlist of requests
            exitNow = !AreWorkersAlive();
            if (!exitNow) // if we're not actually quitting
            {
                CheckRequestQueue(out exitNow);
            }
            else if (!EndLoop) // a requested end is a normal stop, not a dead daemon
            {
                string daemonStatus = "Unable to determine";

                // Unable to tell, this could be a simple problem where we disposed of the instance while
                // this thread's accessing its property
                // So rather than risk throwing an uncaught exception here, just ignore
                try
                {
                    // Either daemon can already be disposed or null here; any exception is
                    // swallowed and the default text is kept.
                    daemonStatus = "Settings daemon: " + settingsCommandDaemon.GetStatus()
                                                + "\nLogging daemon: " + standardLoggingCommandDaemon.GetStatus();
                }
                catch
                {
                }

                LogEvent(EventLevel.Info, "Status of daemons", daemonStatus);

                // then one of the daemons died
                LogError(ErrorLevel.Critical
                    , LogCategory.ErrorInternalServiceIssue
                    , lsErrorClosingServicePleaseRestart);
            }
        }

        // returns whether the daemon's last activity was within the given duration
        static bool IsDaemonAlive(DateTime lastUpdated, TimeSpan maxAliveDuration)
        {
            bool checkIsAlive = true;

            // With the 1.5-hour limit, a daemon whose last action was 91 minutes ago counts as
            // dead.
            bool timeExceeded = (DateTimeEx.Now - lastUpdated) > maxAliveDuration;
            if (timeExceeded)
            {
                checkIsAlive = false;
            }
            return checkIsAlive;
        }

        bool IsLoggingDaemonAliveNow()
        {
            // Throws if the daemon was never started; this is reached only after StartDaemons has
            // set both fields.
            bool isAlive = IsDaemonAlive(standardLoggingCommandDaemon.LastActionTime, TimeSpan.FromSeconds(ALIVE_TIMEOUT_IN_SECONDS));
            if (!isAlive)
                EventLog.AlternateLog("MultisiteManagerSettingsWorkerThread",
                    "The Logging Daemon is not responding: says is processing '" + standardLoggingCommandDaemon.LastCommandChecked + "'");

            return isAlive;
        }

        bool IsSettingsDaemonAliveNow()
        {
            bool isAlive = IsDaemonAlive(settingsCommandDaemon.LastActionTime, TimeSpan.FromSeconds(ALIVE_TIMEOUT_IN_SECONDS));
            if (!isAlive)
                EventLog.AlternateLog("MultisiteManagerSettingsWorkerThread",
                    "The Settings Daemon is not responding: says is processing '" + settingsCommandDaemon.LastCommandChecked + "'");
            return isAlive;
        }

        // this will check if either the logging or settings daemons are alive, or if the last activity was too long ago
        bool AreWorkersAlive()
        {
            // A requested end is reported as not alive so the loop exits without doing the daemon
            // checks.
            if (EndLoop)
                return false;
            // The static setting DisableAliveChecking turns off stall detection completely, so
            // stalled daemons never stop the service.
            if (DisableAliveChecking)
                return true;
            else if (!IsLoggingDaemonAliveNow())
                return false;
            else if (!IsSettingsDaemonAliveNow())
                return false;

            // return true is either still alive, or the last action wasn't too long ago
            return true;
        }

        protected override void ProcessRequest(object request)
        {
            // Requests carry no work; processing one only throws once the thread is disposed.
            ExceptionIfDisposed();
        }



        protected override void Cleanup()
        {
            try
            {
                if (standardLoggingCommandDaemon != null)
                {
                    standardLoggingCommandDaemon.Dispose();
                }
                if (settingsCommandDaemon != null)
                {
                    settingsCommandDaemon.Dispose();
                }
            }
            finally
            {
                // In finally so base cleanup runs even if disposing a daemon throws.
                base.Cleanup();
            }
        }

        /// <summary>
        /// Deserialization constructor; the daemon, web service and timer fields are NonSerialized
        /// and stay null in a copy built this way.
        /// </summary>
        public MultisiteManagerSettingsWorkerThread(SerializationInfo info, StreamingContext context)
            : base(info,context)
        {
        }
        /// <summary>
        /// Get this instance as an ILogCategory. Can be used in situations where a generic API call is readin ILogCategory, but you wish to call an instance member of this type.
        /// </summary>
        ILogCategory ILoggable.LogCategory { get { return LogCategory; } }

        private static WelmeVio.BA.ServicesLC thisLogCategory {
        get {
            // A new category object is returned on every access.
            return new WelmeVio.BA.ServicesLC();
        }
        }
        public WelmeVio.BA.ServicesLC LogCategory {
            get {
                return thisLogCategory;
            }
        }
    }

}
