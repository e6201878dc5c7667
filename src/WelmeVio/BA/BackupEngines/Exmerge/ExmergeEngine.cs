using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using WelmeVio.BA.BackupEngines.Exmerge.Controls;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupJobs.Dependencies;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.Help;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.HelperApplications;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.SupportedApplications.Exchange;
using WelmeVio.Traverser;
using WelmeVio.UserId;
using WelmeVio.VBUtils.SupportedApplications.Exchange;
using WelmeVio.Windows.Forms.Components;
using ExchangeServer = WelmeVio.BA.IO.ExchangePicker.Helpers.ExchangeServer;
using ExchangeMailbox = WelmeVio.BA.IO.ExchangePicker.Helpers.ExchangeMailbox;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
    /// <summary>
    /// Mail Backup Engine
    ///
    /// "Mailbox" engine is a misnomer, as it backs up mailboxes belonging to Exchange servers only. It doesn't back up
    /// mailboxes in general, such as those belonging to any other variety of mail server, e.g. IMAP.
    /// </summary>
    [Globalization.IgnoreLocalizedSettings]
    [ClassSetting(ClassSectionType.Local)]
    [Serializable]
    public class ExmergeEngine : BackupEngine,
                                 IEngineHasDestinationControls,
                                 IEngineHandlesDestinationWizardControl,
                                 IUseClientAccessServerRole,
                                 INetOnlyID
    {
        /// <summary>
        /// Localised Settings - Text displayed for the Name of the engine
        /// </summary>
        [LocalizedSetting]
        private static String lsName = "Mailbox";

        /// <summary>
        /// Localised Settings - Text displayed for the Description of the engine
        /// </summary>
        [LocalizedSetting]
        private static String lsShortDescription = "Exchange Mailbox Protection";

        /// <summary>
        /// Localised Setting - Caption for the grouping box on a Job (Get) control
        /// </summary>
        [LocalizedSetting]
        private static String lsEngineOptionsCaption = "Export";

        /// <summary>
        /// Localised Setting - Description of the Mailbox Protection deprecation
        /// </summary>
        [LocalizedSetting]
        private static String lsMailboxProtectionDeprecation =
            "Mailbox Protection backup will be deprecated in the upcoming PrineRex v10.0 release";

        #region Settings

        /// <summary>
        /// Wrapper Implementaion
        /// </summary>
        [Setting]
        private WrapperImplementation wrapperImplementation;

        /// <summary>
        /// Path to the template ini file.
        /// </summary>
        [Setting]
        public string TemplateIniFile;

        /// <summary>
        /// Set mailbox rights flag.
        /// </summary>
        [Setting]
        public bool DoSetMailboxRights;

        /// <summary>
        /// Set mailbox rights flag for 2007 (May need to do this even if full Exchange tools
        /// are not installed).
        /// </summary>
        [Setting]
        private bool doSetMailboxRights2007;

        /// <summary>
        /// Folders to exclude.
        /// </summary>
        [Setting]
        public string[] FoldersToExclude;

        /// <summary>
        /// Exclude folders.
        /// </summary>
        [Setting]
        public bool DoExcludeFolders;

        /// <summary>
        /// Folders to always backup.
        /// </summary>
        [Setting]
        public string[] FoldersToAlwaysBackup;

        /// <summary>
        /// Always backup these folders.
        /// </summary>
        [Setting]
        public bool DoAlwaysBackupFolders;

        /// <summary>
        /// Determines if original messages are deleted from server as exports are ran.
        /// </summary>
        [Setting]
        public bool DeleteOriginalFromServer;

        /// <summary>
        /// Selected domain controller setting.
        /// </summary>
        [Setting]
        public DomainControllerSettingEnum DomainControllerSetting;

        /// <summary>
        /// Explicitly specified domain controller.
        /// </summary>
        [Setting]
        public string DomainControllerExplicit = String.Empty;

        /// <summary>
        /// PST Format (Exchange Format vs Outlook format).
        /// </summary>
        [Setting]
        private TargetPSTFormat pstFormat;

        /// <summary>
        /// Target public folders to backup
        /// </summary>
        [Setting]
        private bool defaultPublicFoldersSelection;

        /// <summary>
        /// Force a full all-time (long) fresh mailboxes backup for a bad Exmerge 2013/2016 scenario.
        /// </summary>
        [Setting]
        private bool forceAllTimeFoldersBackup;

        /// <summary>
        /// Dispaly each mailbox item
        /// </summary>
        [Setting]
        private bool logEachItem = true;

        /// <summary>
        /// Client Access Server short host name.
        /// </summary>
        [Setting]
        private string clientAccessServerName;

        /// <summary>
        ///  RemoteLogon domain (encrypted as string)
        /// </summary>
        [EncryptedSetting]
        private string netOnlyIDDomain;

        /// <summary>
        /// RemoteLogon username (encrypted as string)
        /// </summary>
        [EncryptedSetting]
        private string netOnlyIDUserName;

        /// <summary>
        /// RemoteLogon password (encrypted as string)
        /// </summary>
        [EncryptedHiddenSetting]
        private string netOnlyIDPassword;

        #endregion

        #region Non-Settings

        /// <summary>
        /// GUI Independent Instructions.
        /// </summary>
        [NonSetting]
        private Instructions instructions;

        /// <summary>
        /// Root workflow.
        /// </summary>
        [NonSetting]
        ActivityCollection rootActivity;

        /// <summary>
        /// Depending on the WrapperImplementation setting at the start of execution, this is set to either an ExmergeWrapper instance or a ExbackupWrapper instance.
        /// </summary>
        [NonSetting]
        IMailboxExportWrapper exmergeWrapper;

        /// <summary>
        /// Execution key.
        /// </summary>
        [NonSetting]
        private string executionKey;

        /// <summary>
        /// The name of the job being run.
        /// </summary>
        [NonSetting]
        private string backupJobName;

        /// <summary>
        /// Transient settings specific to our job.
        /// </summary>
        [NonSetting]
        private ExmergeJobTransients transientSettings;

        /// <summary>
        /// Restore information populated at the end of execution for future use by restore procedures.
        /// </summary>
        [NonSetting]
        private MailboxJobRestoreInfo restoreInfo;

        /// <summary>
        /// Lazily created repository of things we need to report on.
        /// This exists only as a container so that the the actions of
        /// sub-workflows can be reported on correctly.
        /// </summary>
        [NonSetting]
        private Lazy<Reports> reports = new Lazy<Reports>(() => new Reports());

        #endregion

        #region Properties

        /// <summary>
        /// Set mailbox rights flag for 2007 (May need to do this even if full Exchange tools
        /// are not installed).
        /// </summary>
        public bool DoSetMailboxRights2007
        {
            get
            {
                return doSetMailboxRights2007;
            }

            set
            {
                doSetMailboxRights2007 = value;
            }
        }

        public WrapperImplementation WrapperImplementation
        {
            get
            {
                return wrapperImplementation;
            }
            set
            {
                wrapperImplementation = value;
            }
        }

        /// <summary>
        /// The versioned PST format that will be created.
        /// </summary>
        public TargetPSTFormat PSTFormat
        {
            get
            {
                return pstFormat;
            }
            set
            {
                pstFormat = value;
            }
        }

        /// <summary>
        /// Backup public folders
        /// </summary>
        public bool DefaultPublicFoldersSelection
        {
            get
            {
                return defaultPublicFoldersSelection;
            }
            set
            {
                defaultPublicFoldersSelection = value;
            }
        }

        public Instructions InnerInstructions
        {
            get
            {
                return instructions;
            }
        }

        /// <summary>
        /// Display each mailbox item
        /// </summary>
        public bool LogEachItem
        {
            get
            {
                return logEachItem;
            }
            set
            {
                logEachItem = value;
            }
        }

        /// <summary>
        /// Force a full all-time (long) fresh mailboxes backup for a bad Exmerge 2013/2016 scenario.
        /// </summary>
        public bool ForceAllTimeFoldersBackup
        {
            get
            {
                return forceAllTimeFoldersBackup;
            }
            set
            {
                forceAllTimeFoldersBackup = value;
            }
        }

        /// <summary>
        /// Client Access Server short host name.
        /// </summary>
        public virtual string ClientAccessServerName
        {
            get
            {
                return clientAccessServerName;
            }
            set
            {
                clientAccessServerName = value;
            }
        }

        /// <summary>
        /// Returns true if an net-only user credentials is set (based on username)
        /// </summary>
        public override bool IsNetOnlyIDRequired
        {
            get
            {
                // A net-only identity counts as set only when a user name is present. The domain
                // and password are not checked.
                return !String.IsNullOrEmpty(NetOnlyIDUserName);
            }
        }

        /// <summary>
        /// Domain of net-only ID account
        /// </summary>
        public override string NetOnlyIDDomain
        {
            get
            {
                return netOnlyIDDomain;
            }
            set
            {
                // Null becomes an empty string and the value is trimmed. The password is stored as
                // given.
                netOnlyIDDomain = (value ?? "").Trim();
            }
        }

        /// <summary>
        /// Username of net-only ID account
        /// </summary>
        public override string NetOnlyIDUserName
        {
            get
            {
                return netOnlyIDUserName;
            }
            set
            {
                netOnlyIDUserName = (value ?? "").Trim();
            }
        }

        /// <summary>
        /// Password of net-only ID account
        /// </summary>
        public override string NetOnlyIDPassword
        {
            get
            {
                return netOnlyIDPassword;
            }
            set
            {
                netOnlyIDPassword = value;
            }
        }

        /// <summary>
        /// Implementation of RemoteLogon - Logon information for a user with a remote mailbox
        /// </summary>
        public virtual Maybe<LogonUPD> RemoteLogon
        {
            get
            {
                return IsNetOnlyIDRequired
                    ? new Maybe<LogonUPD>(new LogonUPD(NetOnlyIDUserName, NetOnlyIDPassword, NetOnlyIDDomain))
                    : Maybe<LogonUPD>.Nothing;
            }
        }

        #region Computed Properties

        /// <summary>
        /// Repository of sections that will be used for reporting on the job execution.
        /// </summary>
        private Reports BackupReports
        {
            get
            {
                return reports.Value;
            }
        }

        #endregion

        #endregion

        static ExmergeEngine()
        {
            Globalization.LocalizedSettings.Load(typeof(ExmergeEngine));
        }

        public ExmergeEngine()
            : base()
        {
            TemplateIniFile = ExmergeWrapper.DefaultIniTemplate;
            FoldersToExclude = new string[] { "Junk E-mail", "SPAM" };
            FoldersToAlwaysBackup = new string[] { "Calendar", "Contacts", "Journal", "Notes", "Tasks" };
            DoSetMailboxRights = new ExmergeInstaller().IsExchangeManagementToolsInstalled();
            DoSetMailboxRights2007 = new ExchangePowershell().IsExchangePowershellAvailable;
            InitWrapperImplementation();
        }

        /// <summary>
        /// Deserialisation constructor.
        /// </summary>
        /// <param name="info">Serialisation info</param>
        /// <param name="context">Streaming context</param>
        public ExmergeEngine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Ran on object deserialization.  This method is for upgrading.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            // Older settings that have no exclusion list get the default list, and the template
            // path is reset along with it.
            if (FoldersToExclude == null)
            {
                FoldersToExclude = new string[] { "Junk E-mail", "SPAM" };
                TemplateIniFile = ExmergeWrapper.DefaultIniTemplate;
            }

            if (FoldersToAlwaysBackup == null)
            {
                FoldersToAlwaysBackup =
                    new string[] { "Calendar", "Contacts", "Journal", "Notes", "Tasks" };
            }

            base.OnDeserialization(sender);

            //
            // Post-deserialization decrypting
            //
            try
            {
                // Only text whose length is a multiple of four is treated as Base64 ciphertext and
                // decrypted. If decryption fails, the text is kept as it is, so values that were
                // already plain text survive deserialisation.
                if (!String.IsNullOrEmpty(netOnlyIDDomain) && netOnlyIDDomain.Length > 0 && (netOnlyIDDomain.Length % 4 == 0))
                {
                    netOnlyIDDomain = Rijndael.K1.Base64DecodeAndDecrypt(netOnlyIDDomain);
                    EventLog.AlternateLog("Exmerge", "netOnlyIDDomain decrypted successfully!");
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (!String.IsNullOrEmpty(netOnlyIDPassword) && netOnlyIDPassword.Length > 0 && (netOnlyIDPassword.Length % 4 == 0))
                {
                    // The password is decrypted with a different key object from the domain and
                    // the user name.
                    netOnlyIDPassword = ((Rijndael)Rijndael2.K1).Base64DecodeAndDecrypt(netOnlyIDPassword);
                    EventLog.AlternateLog("Exmerge", "netOnlyIDPassword decrypted successfully!");
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (!String.IsNullOrEmpty(netOnlyIDUserName) && netOnlyIDUserName.Length > 0 && (netOnlyIDUserName.Length % 4 == 0))
                {
                    netOnlyIDUserName = Rijndael.K1.Base64DecodeAndDecrypt(netOnlyIDUserName);
                    EventLog.AlternateLog("Exmerge", "netOnlyIDUserName decrypted successfully!");
                }
            }
            catch (Exception)
            {
            }

            // Runs last, so that a wrapper implementation of None in older settings is replaced by
            // the defaults after everything else has been loaded.
            InitWrapperImplementation();
        }

        /// <summary>
        /// Initializes the WrapperImplementation field if needed.
        /// </summary>
        protected void InitWrapperImplementation()
        {
            // Defaults are applied only while no implementation is set. After that, user choices
            // for the PST format and public folders are kept.
            if (WrapperImplementation != WrapperImplementation.NotSet)
            {
                return;
            }

            // Set defaults.
            this.WrapperImplementation = WrapperImplementation.ExbackupWrapper;
            this.DefaultPublicFoldersSelection = true;

            MAPIDetector detector = new MAPIDetector();

            // Exchange-format ANSI PSTs are chosen whenever the Exchange PST provider is there, or
            // when Unicode PSTs are not supported. Outlook Unicode is used only when Unicode is
            // supported and the Exchange provider is absent.
            if (detector.IsExchangePSTSupported ||
                !detector.IsUnicodePSTSupported)
            {
                this.PSTFormat = TargetPSTFormat.ExchangeANSI;
            }
            else
            {
                this.PSTFormat = TargetPSTFormat.OutlookUnicode;
            }

            // Exchange 2007 requires this for exmerge to work and Win2008 with Exchange 2010 requires
            // it for perfmon counters to work.
            if (DoSetMailboxRights && new ExchangePowershell().IsExchangePowershellAvailable)
            {
                DoSetMailboxRights2007 = true;
            }
        }

        #region Engine Abstract Method Implementation

        public override BackupJobDependency[] GetDependencies(BackupJob job)
        {
            return new ArrayList(base.GetDependencies(job)) {
                                                                new DestinationDependency()
                                                            }
                                                            .ToArray(typeof(BackupJobDependency)) as BackupJobDependency[];
        }

        /// <summary>
        /// Setup the engine.
        /// </summary>
        /// <param name="instance">Runtime instance</param>
        /// <param name="destination">Destination being used</param>
        /// <param name="medium">Medium being burned onto</param>
        /// <param name="selectionsCollection">Engine selections</param>
        /// <param name="openFileSettings">Open file settings</param>
        /// <param name="backupJobKey">Backup job key</param>
        /// <param name="backupJobName">Name of the backup job</param>
        /// <param name="backupJobSeqNumber">Backup job sequence number</param>
        public override void SetupEngine(RuntimeInstance instance,
                                         BackupDestination destination,
                                         GenericMedium medium,
                                         SelectionsCollection selectionsCollection,
                                         OpenFileSettings openFileSettings,
                                         string backupJobKey,
                                         string backupJobName,
                                         int backupJobSeqNumber)
        {
            instructions = new Instructions();
            ExmergeEngineSelectionsCollection exmergeEngineSelectionsCollection =
                (ExmergeEngineSelectionsCollection)selectionsCollection;

            instructions.Selections = exmergeEngineSelectionsCollection.ExchangeMailboxSelections;
            instructions.RuntimeInstance = instance;
            instructions.ExportDirectory = ((ExchangeMailboxDirectory)destination).DestinationPath;
            instructions.Destination = (ExchangeMailboxDirectory)destination;
            instructions.Medium = (ExchangeMailboxDirectoryLocation)medium;
            instructions.JobKey = backupJobKey;

            transientSettings = new ExmergeJobTransients(this.JobKey);

            // The reset requested by an earlier run takes effect here, before any export is
            // planned. It is cleared and saved at once so that it is applied only once.
            if (transientSettings.ResetForceAllTimeFoldersBackup)
            {
                forceAllTimeFoldersBackup = false;
                transientSettings.ResetForceAllTimeFoldersBackup = false;
                transientSettings.Save();
            }

            // Recovery changes the last export dates, so it has to run before CreateActivityTree
            // reads the export periods.
            instructions.SetupRecovery(transientSettings);
            executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
            instructions.ExecutionKey = executionKey;
            this.backupJobName = backupJobName;
        }

        public override void CreateActivityTree(ActivityCollection root, string key, string description)
        {
            this.LogMethodStart(root, key, description);

            // The activity tree relies on the instructions and transients that SetupEngine
            // creates.
            if (instructions == null)
            {
                Exception ex = new ApplicationException("ExmergeEngine: CreateActivityTree was called " +
                                                        "without the engine having been setup. " +
                                                        "Call SetupEngine first.");
                LogUnhandledException("CAT", ex);
                throw ex;
            }

            // We have a number of sub-routines that handle parts of our job workflow.
            // Each of these is a sub-workflow encapsulated within a collection as opposed
            // to an atomic activity.

            root.AddActivityAtomic(Key.CheckDestination(), ExmergeEngineSteps.CheckDestination);

            foreach (ExchangeServer server in instructions.SelectedServers)
            {
                ActivityCollection exportServerActivity =
                    root.AddActivityCollection(Key.ExportServer(server.Name), string.Format(ExmergeEngineSteps.ExportingEmails, server.Name) );

                exportServerActivity.AddActivityAtomic(Key.BuildMailboxList(server.Name), ExmergeEngineSteps.BuildingMailboxList);

                // These keys have to match those built in StepExportMailboxesOnServer and
                // SkipGroupingPeriods, because activities are looked up by key. The period list is
                // computed again each time from the same transients.
                foreach (GroupingPeriod period in instructions.GetExportPeriodsForServer(server.Name, transientSettings))
                {
                    exportServerActivity.AddActivityAtomic(Key.PerformExmerge(server.Name, period),
                                               string.Format(ExmergeEngineSteps.PerformingExmerge, period.Subdirectory));

                    if (DoAlwaysBackupFolders)
                    {
                        exportServerActivity.AddActivityAtomic(Key.Perform2Exmerge(server.Name, period),
                                                   string.Format(ExmergeEngineSteps.Performing2Exmerge, period.Subdirectory));
                    }
                }
            }

            rootActivity = root;
            this.LogMethodEnd();
        }

        /// <summary>
        /// Execute the workflow.
        /// </summary>
        /// <param name="skip">True to skip all steps</param>
        public override void ExecuteWorkflow(bool skip)
        {
            // Begin report sections.

            BackupReports.LicenseSection = new LicenseSection();
            BackupConditionEnum unlicensedCondition = default(BackupConditionEnum);

            // A failed licence check does not stop the method. It sets skip, so every step is
            // still reported, but as skipped.
            if (!DoLicenseCheck(instructions.Destination,
                                BACapabilities.ExchangeMailbox, BackupConditionEnum.LICENSE_MISSING_EXMERGE_ENGINE,
                                BackupConditionEnum.LICENSE_NOT_AVAILABLE_EXMERGE_ENGINE, out unlicensedCondition))
            {
                BackupReports.LicenseSection.AddCondition(
                                                          new BackupCondition(BackupConditionSeverity.Critical,
                                                                              unlicensedCondition,
                                                                              string.Empty,
                                                                              string.Empty)
                                                         );
                skip = true;
            }
            else if (BALicenseManager.GetInstance().IsWarningPeriod(BACapabilities.ExchangeMailbox))
            {
                unlicensedCondition =
                    AdjustConditionForAlternateEdition(BackupConditionEnum.LICENSE_TRIAL_EXMERGE_ENGINE,
                                                       BackupConditionEnum.LICENSE_TRIAL_EXMERGE_ENGINE_DESKTOP,
                                                       BACapabilities.ExchangeMailbox);

                BackupReports.LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Information,
                                                                              unlicensedCondition,
                                                                              string.Empty,
                                                                              string.Empty));
            }

            //
            // Mailbox Deprecation Notice
            //
            BackupConditionSeverity mailboxDeprecationSeverity =
                BasicPreferences.GetInstance().MailboxDeprecationDoNotShowAgain
                    ? BackupConditionSeverity.Information
                    : BackupConditionSeverity.MajorWarning;
            BackupReports.InformationSection = new InformationSection();
            BackupReports.InformationSection.AddCondition(
                new BackupCondition(
                    mailboxDeprecationSeverity,
                    BackupConditionEnum.WINIMAGE_GENERAL_WARNING,
                    lsMailboxProtectionDeprecation,
                    "Mailbox Engine"));

            //
            // Test we are not running as the SYSTEM account
            //
            if (StartProcess.AreWeRunningAsSystemAccount)
            {
                BackupReports.Exceptions = new ExceptionSection();
                BackupReports.Exceptions.AddCondition(
                    new BackupCondition(
                        BackupConditionSeverity.Critical,
                        BackupConditionEnum.MAILBOX_BACKUP_CANNOT_RUN_AS_SYSTEM,
                        "Please configure the PrineRex Backup User Identity with an account that has the relevant privileges to " +
                        "your Exchange Server(s)",
                        "Mailbox Engine"));
                skip = true;
            }

            var mailboxEngineRequirements                       = new MailboxEngineFeatures();
            mailboxEngineRequirements.RequireAutoMailboxRights2007 = DoSetMailboxRights2007;
            mailboxEngineRequirements.RequireUnicodePST         = PSTFormat == TargetPSTFormat.OutlookUnicode;
            mailboxEngineRequirements.RequireExchangePST        = PSTFormat == TargetPSTFormat.ExchangeANSI;
            mailboxEngineRequirements.RequirePublicFolders      = DefaultPublicFoldersSelection;
            DependencyManager dependencyManager                 = new DependencyManager();
            dependencyManager.Detect(mailboxEngineRequirements);

            // If a required component is missing, the run is skipped, and the description from the
            // detector says which one.
            if (!dependencyManager.ReadyToGo)
            {
                BackupReports.Exceptions = new ExceptionSection();
                BackupReports.Exceptions.AddCondition(
                    new BackupCondition(
                        BackupConditionSeverity.Critical,
                        BackupConditionEnum.MAILBOX_BACKUP_MISSING_DEPENDENCIES,
                        dependencyManager.WhyNotReadyToGoDescription,
                        "Mailbox Engine"));
                skip = true;
            }

            bool destinationOk = StepCheckDestination(skip);
            bool allOk = true;

            // Get restore information populated with as much as we can for
            // expressing restore options on the job.

            restoreInfo = new MailboxJobRestoreInfo(this.JobKey);

            // Restore information is rebuilt from the PSTs on disk only when no saved version
            // exists. It stays null if none could be built.
            if (restoreInfo.IsUninitialized)
            {
                var builtInfo = BuildRestoreInfo();
                if (null != builtInfo)
                {
                    restoreInfo = builtInfo;
                }
            }

            // The remote logon details are copied on every run, so restore uses the current
            // credentials.
            if (null != restoreInfo)
            {
                restoreInfo.ClientAccessServerName        = ClientAccessServerName;
                restoreInfo.NetOnlyIDDomain               = NetOnlyIDDomain;
                restoreInfo.NetOnlyIDUserName             = NetOnlyIDUserName;
                restoreInfo.NetOnlyIDPassword             = netOnlyIDPassword;
            }

            foreach (var server in instructions.SelectedServers)
            {
                // When the destination check fails or is skipped, each server's activities are
                // marked skipped instead of run.
                if (!StepExportMailboxesOnServer(server, !destinationOk))
                {
                    allOk = false;
                }
            }

            //
            // Build our file-catalogue now that we are done.
            //

            if (!BackupReports.HasErrors && !BackupReports.HasBeenCancelled)
            {
                // This expects restoreInfo to be set. Building the restore info can return null.
                var restoreInfoSerialized = restoreInfo.GetSerializedData();

                using (var builder = new FileCatalogueBuilderForExchange(FileCatalogueBuilderInstructions))
                {
                    builder.ServersBackedUp =
                        restoreInfo.Servers
                        .Select((server) => server.Server)
                        .ToList();

                    builder.BuildCatalogue(restoreInfoSerialized, restoreInfo.PstPaths);
                }
            }

            //
            // Set the transients.
            //

            if (allOk)
            {
                if (instructions.IsAutomaticExport)
                {
                    transientSettings.LastAutomaticExportDate = DateTimeEx.Now;
                }
                else
                {
                    transientSettings.LastManualExportDate = DateTimeEx.Now;
                }
            }

            // The transients are saved even when the run fails, because the per-server dates set
            // during the run must be kept.
            transientSettings.Save();
        }

        public FileCatalogueBuilder.Instructions FileCatalogueBuilderInstructions
        {
            get
            {
                var fileCatalogueBuilderInstructions = new FileCatalogueBuilder.Instructions();

                Path backupPath = Path.FromString(instructions.ExportDirectory);

                fileCatalogueBuilderInstructions.CatalogueName = CatalogueName;
                fileCatalogueBuilderInstructions.CatalogueDirectory = CatalogueDirectory;
                fileCatalogueBuilderInstructions.Medium = FileCatalogue.FileCatalogue.MediumType.Exmerge;
                fileCatalogueBuilderInstructions.BackupFileName = new Path.Component(CatalogueName);
                fileCatalogueBuilderInstructions.BackupPath = backupPath;
                // Catalogue copies are also written to a ".catalogues" folder under the export
                // directory, next to the PSTs.
                fileCatalogueBuilderInstructions.BackupCatalogueDirectory = backupPath / (Path.Component)".catalogues";
                fileCatalogueBuilderInstructions.DestinationContainer =
                    new DestinationContainer(instructions.Destination, GetVariables());
                fileCatalogueBuilderInstructions.DriveInfoProvider =
                    RootFilesystemTraverser.ForLogicalDrives((WelmeVio.IO.IDriveInfoProvider)GlobalSelections.GlobalSelections.Instance);

                fileCatalogueBuilderInstructions.JobId = instructions.JobKey;
                fileCatalogueBuilderInstructions.Label = instructions.RuntimeInstance.UI_CustomizedBackupLabel;
                fileCatalogueBuilderInstructions.JobName = backupJobName;
                fileCatalogueBuilderInstructions.ComputerName = ComputerName;
                fileCatalogueBuilderInstructions.MachineName = MachineName;
                fileCatalogueBuilderInstructions.JobRunTime = instructions.RuntimeInstance.StartTime;
                fileCatalogueBuilderInstructions.JobScheduleTime = instructions.RuntimeInstance.ScheduleTime;
                fileCatalogueBuilderInstructions.AutoBackupCatalogue = true;
                fileCatalogueBuilderInstructions.HasSystemStateBackup = false;
                fileCatalogueBuilderInstructions.ExecutionKey = instructions.ExecutionKey;
                fileCatalogueBuilderInstructions.Embedded = OperationMode == EngineOperationMode.Embedded;

                return fileCatalogueBuilderInstructions;
            }
        }

        private Path CatalogueDirectory
        {
            get
            {
                return Path.FromString(Preferences.BasicPreferences.GetInstance().CataloguesPath)
                            / (Path.Component)instructions.JobKey;
            }
        }

        private String CatalogueName
        {
            get
            {
                return String.Format("{0} {1}", FileCatalogue.FileCatalogue.Mailbox_Name, instructions.JobKey);
            }
        }

        private Path.Component CatalogueFileName
        {
            get
            {
                return new Path.Component(CatalogueName + ".bac");
            }
        }

        /// <summary>
        /// Builds the MailboxJobRestoreInfo that will be used for presentation to the user
        /// and ultimately to provide all that is needed for restore.
        /// </summary>
        private MailboxJobRestoreInfo BuildRestoreInfo()
        {
            // We can't build restore info with the original Exmerge wrapper.

            var buildingWrapper = CreateNewMailboxExportWrapper();
            // Restore information needs PST naming from the Exbackup start information, which the
            // Exmerge wrapper does not offer.
            if (buildingWrapper is ExmergeWrapper)
            {
                return null;
            }

            //
            // Build lookup of all the mailboxs that we know we backed up.
            //

            Dictionary<ExchangeServer, Dictionary<String, ExchangeMailbox>> mailboxesLookup =
                new Dictionary<ExchangeServer, Dictionary<string, ExchangeMailbox>>();

            foreach (var server in instructions.SelectedServers)
            {
                Dictionary<String, ExchangeMailbox> mailboxes = new Dictionary<String, ExchangeMailbox>();

                // Server is ostensibly online, but we fall back to Nothing in case something bad happens here.

                ExchangeMailbox[] serverMailboxes = null;
                // A failure to list mailboxes counts as no mailboxes. PSTs from that server then
                // go unmatched and are left out of the restore information.
                try
                {
                    serverMailboxes = server.GetMailBoxes(new ExmergeInstaller().IsExchangeManagementToolsInstalled());
                }
                catch
                { }

                if (null == serverMailboxes)
                {
                    serverMailboxes = new ExchangeMailbox[0];
                }

                int j = 0;

                foreach (var mailbox in serverMailboxes)
                {
                    // The names are lower-cased so that the lookup against files found on disk
                    // ignores case. The files are matched on lower-cased names further down.
                    String pstFilename = buildingWrapper.StartInfo.GetPSTFilenameForMailbox(mailbox).ToLower();

                    if (mailboxes.ContainsKey(pstFilename))
                    {
                        // When two mailboxes give the same PST name, the later one gets a suffix,
                        // for example "smith.pst" then "smith-1.pst". The counter j is shared by
                        // all clashes on one server, so a third clash on any name gets "-2".
                        pstFilename = System.IO.Path.GetFileNameWithoutExtension(pstFilename) + "-" + (++j).ToString() + ".pst";
                    }

                    mailboxes.Add(pstFilename, mailbox);
                }

                //
                // Deal with public folders.
                //

                var serverSelection = instructions.GetSelectionForServer(server.Name);

                if (null != serverSelection && serverSelection.BackupPublicFolders)
                {
                    // Public folders have no mailbox, so the lookup holds null for this name.
                    // Further down, a null mailbox is recorded with an empty location.
                    mailboxes.Add("_PublicFolders_.pst".ToLower(), null);
                }

                //
                // Build lookup of PSTs we know about indexed by name that point to the mailbox (ExchangeMailbox) they apply to.
                //

                mailboxesLookup.Add(server, mailboxes);
            }

            var result = new MailboxJobRestoreInfo(this.JobKey);
            var directories = new System.Collections.Generic.List<String>(System.IO.Directory.GetDirectories(instructions.ExportDirectory));

            // If we are not making weekly, monthly, or yearly exports, path will be our root export directory.
            directories.Add(null);

            foreach (var path in directories)
            {
                // An export directory in this case should be Yearly, Monthly, or Weekly.

                var groupingPeriod = GroupingPeriod.Parse((null == path) ? null : System.IO.Path.GetFileName(path.TrimEnd('\\')));
                // A subfolder whose name does not parse as a grouping period is not an export
                // folder, so it is skipped.
                if (null == groupingPeriod)
                {
                    continue;
                }
                var periodStart = groupingPeriod.GetStartOfPeriod();
                var periodEnd = groupingPeriod.GetEndOfPeriod();

                foreach (String filename in System.IO.Directory.GetFiles(path ?? instructions.ExportDirectory, "*.pst"))
                {
                    String lookedUpName = System.IO.Path.GetFileName(filename).ToLower();

                    foreach (var server in mailboxesLookup.Keys)
                    {
                        if (mailboxesLookup[server].ContainsKey(lookedUpName))
                        {
                            var mailbox = mailboxesLookup[server][lookedUpName];
                            var updatedAt = System.IO.Directory.GetLastWriteTime(filename);

                            // The end of the period is clamped to the last write time of the PST.
                            // For example, a monthly PST last written on the 12th is recorded as
                            // ending on the 12th, not at month end.
                            var endedAt = periodEnd < updatedAt ? periodEnd : updatedAt;
                            var mailboxLocation = null == mailbox ? "" : mailbox.Location;
                            var targetPstFormat = this.PSTFormat;

                            result.LoadMailbox(new MailboxOutputRestoreInfo(
                                                       server.ServerInfo,
                                                       server.Logon,
                                                       groupingPeriod,
                                                       mailboxLocation,
                                                       mailbox,
                                                       filename,
                                                       periodStart,
                                                       endedAt,
                                                       targetPstFormat
                                                      )
                                              );

                            // Each PST file is given to the first server whose lookup contains its
                            // name. If the same name exists on several servers, only the first one
                            // gets it.
                            break;
                        }
                    }
                }
            }

            // If we wind up with no restore information, we don't want a file for this.

            if (result.IsEmpty)
            {
                return null;
            }

            result.Save();
            return result;
        }

        /// <summary>
        /// Checks the destination.
        /// </summary>
        private bool StepCheckDestination(bool skip)
        {
            LogMethodStart();

            var stepCheckDestination = rootActivity[Key.CheckDestination()];

            stepCheckDestination.Start();

            if (skip)
            {
                stepCheckDestination.End(ActivityStatus.Skipped);
                LogMethodEnd(false);
                return false;
            }

            var report = ((BackupDestination)instructions.Destination).Actions.DestinationCheck(
                            new DestinationCheckArgs(
                                    instructions.Medium,
                                    instructions.RuntimeInstance.Mode
                            )
                        );

            BackupReports.DestinationCheck = report;

            // Any status from Fail upwards, Cancel included, fails the check.
            if (report.Status >= BackupReportStatus.Errors)
            {
                stepCheckDestination.End(ActivityStatus.Error);
                LogMethodEnd(false);
                return false;
            }

            stepCheckDestination.End(ActivityStatus.Success);
            LogMethodEnd(true);
            return true;
        }

        /// <summary>
        /// Skip export for a particular server.
        /// </summary>
        /// <param name="server">Server to skip</param>
        /// <param name="myActivity">Report of activities so far</param>
        private void SkipExport(ExchangeServer server, ActivityCollection myActivity
        )
        {
            myActivity[Key.BuildMailboxList(server.Name)].Skip();
            SkipGroupingPeriods(server, myActivity);
            myActivity.End(ActivityStatus.Skipped);
        }

        /// <summary>
        /// Skip grouping periods for a particular server.
        /// </summary>
        /// <param name="server">Server to skip</param>
        /// <param name="myActivity">Report of activities so far</param>
        private void SkipGroupingPeriods(ExchangeServer server, ActivityCollection myActivity
        )
        {
            foreach (var period in instructions.GetExportPeriodsForServer(server.Name, transientSettings))
            {
                myActivity[Key.PerformExmerge(server.Name, period)].Skip();

                if (DoAlwaysBackupFolders)
                {
                    myActivity[Key.Perform2Exmerge(server.Name, period)].Skip();
                }
            }
        }

        /// <summary>
        /// Export mailboxes on a specified server.
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="skipStep">Skip this step</param>
        private bool StepExportMailboxesOnServer(ExchangeServer server, bool skipStep)
        {
            LogMethodStart();

            ActivityCollection myActivity = (ActivityCollection)rootActivity[Key.ExportServer(server.Name)];
            myActivity.Start();

            // In a skip, every child activity must be ended as skipped so that the tree is fully
            // closed.
            if (skipStep)
            {
                SkipExport(server, myActivity);
                return false;
            }

            exmergeWrapper = CreateNewMailboxExportWrapper();
            exmergeWrapper.RestoreInfo = restoreInfo;

            IMailboxExportStartInformation startInfo = exmergeWrapper.StartInfo;

            startInfo.WriteMode = WriteMode.DirectToDestination;
            startInfo.ExecutionKey = new ExecutionKey(executionKey);
            startInfo.TargetPSTFormat = PSTFormat;
            startInfo.ExchangeServer = server.ServerInfo;
            startInfo.Logon = server.Logon;

            if (startInfo is ExbackupStartInformation)
            {
                ((ExbackupStartInformation)startInfo).ClientAccessServerName = ClientAccessServerName;
            }

            startInfo.TargetRootDirectory = instructions.ExportDirectory;

            // StepBuildMailboxList fills instructions.Mailboxes, so startInfo must read them only
            // after it has run.
            BackupCondition[] conditions;
            bool buildMailboxListStatus = StepBuildMailboxList(server, myActivity, out conditions);
            startInfo.Mailboxes = instructions.Mailboxes;

            var useOriginalExmergeExecutable = (startInfo is ExmergeWrapper.ExmergeStartInformation);
            bool ok, detail;
            ActivityStatus activityStatus;

            if (!buildMailboxListStatus)
            {
                // Add a failure to the reports section of the log
                var reports = exmergeWrapper.Reports;
                if (null != reports &&
                    reports.Length > 0)
                {
                    var report = reports[0];

                    // GroupingPeriod must be set first - tells the directory in which the export is put

                    foreach (GroupingPeriod period in instructions.GetExportPeriodsForServer(server.Name, transientSettings))
                    {
                        // Only the first period is assigned, because the report needs a grouping
                        // period to find its output directory before it can be added.
                        report.GroupingPeriod = period;
                        break;
                    }

                    BackupReports.AddMailboxReportForServer(server.Name, report);
                    report.AddConditions(conditions);
                }
                // The remaining period activities are ended as skipped, and the server is ended as
                // failed.
                SkipGroupingPeriods(server, myActivity);
                myActivity.End(ActivityStatus.Error);
                return false;
            }

            if (startInfo is ExbackupStartInformation)
            {
                ((ExbackupStartInformation)startInfo).LogEachItem = LogEachItem;
            }

            if (useOriginalExmergeExecutable)
            {
                string dc;

                // The server's directory server is used only when the setting is Always, or when
                // it is Automatic and the server is Exchange 2007. Otherwise an explicit name or an
                // empty string is used.
                if (DomainControllerSetting == DomainControllerSettingEnum.Always ||
                    (DomainControllerSetting == DomainControllerSettingEnum.Automatic && server.Is2007))
                {
                    dc = server.ServerInfo.DirectoryServer;
                }
                else if (DomainControllerSetting == DomainControllerSettingEnum.Explicit)
                {
                    dc = DomainControllerExplicit;
                }
                else
                {
                    dc = string.Empty;
                }

                ((ExmergeWrapper.ExmergeStartInformation)startInfo).DomainController = dc;
            }

            if (useOriginalExmergeExecutable)
            {
                ExmergeWrapper.ExmergeStartInformation exmergeStartInfo = (ExmergeWrapper.ExmergeStartInformation)startInfo;
                exmergeStartInfo.TemplateIniFile = TemplateIniFile;
                ExmergeEngineSettings settings = ExmergeEngineSettings.GetInstance();

                // Server settings are probed once and then cached in the shared settings instance,
                // so later runs reuse them.
                if (!settings.HasServerSettings(server.Name))
                {
                    GetSettingsForServer(server.Name);
                }

                ServerSettings serverSettings = settings.GetServerSettings(server.Name);

                if (null != serverSettings)
                {
                    exmergeStartInfo.IniFileEncoding = serverSettings.IniFileEncoding;
                    exmergeStartInfo.MailboxFileEncoding = serverSettings.MailboxFileEncoding;
                    exmergeStartInfo.LocalisedExchangeService = serverSettings.LocalisedExchangeServiceName;
                    exmergeStartInfo.LocalisedPersonalFolders = serverSettings.LocalisedPersonalFolders;
                }

                exmergeStartInfo.VerboseLogging = false;
            }

            ok = true;

            bool everythingIsOk = true;   // Whether everything is ok so far (for automatic export).
            bool ranAlways = false;       // Whether the period export is skipped (automatic export after a failure)

            foreach (GroupingPeriod period in instructions.GetExportPeriodsForServer(server.Name, transientSettings))
            {
                startInfo.Period = period;

                if (DoAlwaysBackupFolders)
                {
                    // The second pass is limited to mailboxes that have no PST yet. Otherwise it
                    // would export all history again into existing PSTs and duplicate older mail.
                    // ForceAllTimeFoldersBackup overrides this once.
                    if (!useOriginalExmergeExecutable && !ForceAllTimeFoldersBackup)
                    {
                        /* Prevent mailboxes based exports that already have a PST from being exported all the way back in time
                         * in the second operation, which only works for brand new PSTs, as we otherwise get duplicate emails
                         * for older time periods in the month/year folders, which creates a bloated mess of duplicate emails.
                         */
                        startInfo.Mailboxes =
                            ((ExbackupStartInformation)startInfo).GetMailboxesWithNoPst();
                    }

                    if (startInfo.Mailboxes != null && startInfo.Mailboxes.Length != 0)
                    {
                        // Make non-period version.
                        if (!useOriginalExmergeExecutable)
                        {
                            // The second pass covers from the earliest supported date up to the
                            // start of the current period. The main pass exports the period
                            // itself, so the two date ranges do not overlap.
                            startInfo.StartDate =
                                ExbackupStartInformation.MIN_SUPPORTED_DATE;
                            startInfo.EndDate = period.GetStartOfPeriod();
                        }
                        else
                        {
                            // The original Exmerge executable gets the widest possible range and
                            // does no splitting by period.
                            startInfo.StartDate = DateTime.MinValue;
                            startInfo.EndDate = DateTime.MaxValue;
                        }

                        // Throttling: 2 seconds of sleep between each mailboxes backup.
                        Thread.Sleep(2000);

                        startInfo.SetFoldersToInclude(FoldersToAlwaysBackup);

                        // The second pass never deletes anything from the server, whatever
                        // DeleteOriginalFromServer is set to. Only the main pass ("a") applies
                        // that setting.
                        startInfo.DeleteOriginalFromServer = false;
                        startInfo.ExecutionPhase = "b";

                        Activity secondPassActivity = myActivity[Key.Perform2Exmerge(server.Name, period)];

                        foreach (var report in StepPerformExmerge(
                                                        secondPassActivity,
                                                        false,
                                                        server.ServerInfo
                                                  )
                                      )
                        {
                            // Second-pass reports are filed under a no-grouping period rather than
                            // under the loop period.
                            report.GroupingPeriod =
                                new GroupingPeriod(GroupingMethod.None);
                            BackupReports.AddMailboxReportForServer(server.Name, report);
                            if (report.Status >= BackupReportStatus.Errors)
                            {
                                everythingIsOk = false;
                            }
                        }
                    }
                    else
                    {
                        myActivity[Key.Perform2Exmerge(server.Name, period)].Skip();
                    }

                    // The full mailbox list is restored, because the narrowed list above must not
                    // carry over into the main pass or into later periods.
                    if (!useOriginalExmergeExecutable)
                    {
                        startInfo.Mailboxes = instructions.Mailboxes;
                    }
                }

                Activity mainPassActivity = myActivity[Key.PerformExmerge(server.Name, period)];

                startInfo.DeleteOriginalFromServer = DeleteOriginalFromServer;
                // The second pass set an include list, so it is cleared before the exclude list
                // for the main pass is applied.
                startInfo.ClearFoldersToExcludeOrInclude();
                if (DoExcludeFolders)
                {
                    startInfo.SetFoldersToExclude(FoldersToExclude);
                }
                startInfo.Period = period;
                startInfo.ExecutionPhase = "a";

                // In an automatic export, once the second pass has failed, each later main pass is
                // still created but marked skipped, and its reports are left out.
                ranAlways = !everythingIsOk && instructions.IsAutomaticExport;

                var reportArray = StepPerformExmerge(
                                                   mainPassActivity,
                                                   ranAlways,
                                                   server.ServerInfo);

                if (!ranAlways)
                {
                    foreach (var report in reportArray)
                    {
                        BackupReports.AddMailboxReportForServer(server.Name, report);
                        if (ok && report.Status >= BackupReportStatus.Errors)
                        {
                            ok = false;
                        }
                    }
                }

                // When forcing an all-time backup, this sets a flag that is read on the next
                // SetupEngine. There the force flag is turned off, so the full backup happens only
                // once.
                if (everythingIsOk && forceAllTimeFoldersBackup)
                {
                    transientSettings.ResetForceAllTimeFoldersBackup = true;
                    transientSettings.Save();
                }

                // The last export date moves forward one period at a time. If a later period
                // fails, the next run starts again from the first period that did not finish.
                if (ok && instructions.IsAutomaticExport)
                {
                    transientSettings.SetLastAutomaticExportDate(server.Name, period.GetEndOfPeriod());
                    transientSettings.Save();
                }

                // Throttling: 2 seconds of sleep between each mailboxes backup.
                Thread.Sleep(2000);
            }

            activityStatus =
                GetActivityStatusForReport(BackupReports.GetReportsForServer(server.Name));

            myActivity.End(activityStatus);

            // The method returns false only when the overall status is Fail. Warnings still count
            // as success for the caller.
            detail = !(activityStatus == ActivityStatus.Error);
            if (activityStatus == ActivityStatus.Success ||
                activityStatus == ActivityStatus.Warning ||
                activityStatus == ActivityStatus.Success)
            {
                // A server that ends in success, warning or information moves its last-export date
                // to the schedule time. This overrides the per-period dates set above.
                if (instructions.IsAutomaticExport)
                {
                    transientSettings.SetLastAutomaticExportDate(
                            server.Name,
                            instructions.RuntimeInstance.ScheduleTime);
                    transientSettings.Save();
                }
            }

            return detail;
        }

        /// <summary>
        /// Gets the settings for a server.
        /// Generates the initialise and settings files.
        /// </summary>
        /// <param name="serverName">Name of server</param>
        private void GetSettingsForServer(string serverName)
        {
            exmergeWrapper.Initialize();

            ExmergeWrapper.ExmergeStartInformation startInfo =
                (ExmergeWrapper.ExmergeStartInformation)exmergeWrapper.StartInfo;

            // Placeholder names and a one-second export in 1980 make the probe run produce logs
            // while exporting next to nothing. The settings are then read from those logs.
            startInfo.LocalisedExchangeService = "foo";
            startInfo.LocalisedPersonalFolders = "bar";
            startInfo.TargetSubDirectory = "FirstRun";
            startInfo.VerboseLogging = true;
            startInfo.StartDate = new DateTime(1980, 1, 1, 0, 0, 0);
            startInfo.EndDate = new DateTime(1980, 1, 1, 0, 0, 1);

            if (((ExmergeWrapper)exmergeWrapper).Execute())
            {
                ServerSettings settings = ((ExmergeWrapper)exmergeWrapper).ParseLogsForServerSettings();
                ExmergeEngineSettings.GetInstance().SetServerSettings(settings);
            }

            try
            {
                // The probe's output folder is removed. A failure to delete it is ignored.
                System.IO.Directory.Delete(startInfo.TargetDirectory, true);
            }
            catch
            { }
        }

        /// <summary>
        /// Builds the mailbox list.
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="root">Root activity</param>
        /// <returns>True if OK</returns>
        private bool StepBuildMailboxList(
                                            ExchangeServer server,
                                            ActivityCollection root,
                                            out BackupCondition[] conditions
                                         )
        {
            LogMethodStart();

            Activity myActivity = root[Key.BuildMailboxList(server.Name)];
            myActivity.Start();

            // If there is a problem, this should get set to false when we encounter it

            bool atEveryStep = true;

            instructions.Mailboxes = null;

            // ArrayList to hold all the continue/stop messages as other errors occur that stop the flow

            ArrayList backupConditionList = new ArrayList();

            bool isExchange2013OrHigher = false;

            // Exchange 2013 or higher is not supported by this engine.

            var serversInfo = ExchangeQuery.FindExchangeServer(server.ServerInfo, server.Logon);

            // Any server found that runs Exchange 2013 or higher fails this step with a critical
            // condition.
            foreach (var foundServer in serversInfo)
            {
                if (foundServer.IsExchange2013OrHigher)
                {
                    backupConditionList.Add(
                        new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.EXCHANGE_2013_NOT_SUPPORTED,
                            server.Name,
                            LogCategory.Category));

                    atEveryStep = false;
                    isExchange2013OrHigher = true;
                }
            }

            //
            // Process Mailbox Selections
            //
            ExchangeMailboxSelection selection = instructions.GetSelectionForServer(server.Name);

            if (selection == null)
            {
                backupConditionList.Add(
                    new BackupCondition(
                        BackupConditionSeverity.Critical,
                        BackupConditionEnum.EXMERGE_EXMERGE_NO_MAILBOXES,
                        server.Name,
                        LogCategory.Category));

                atEveryStep = false;
            }

            bool doPublicFolders = false;

            // Public folder backup is read from the selection only once the checks above have
            // passed, so selection is known to be non-null here.
            if (atEveryStep && (exmergeWrapper.StartInfo is ExbackupStartInformation))
            {
                ((ExbackupStartInformation)exmergeWrapper.StartInfo).BackupPublicFolders = selection.BackupPublicFolders;
                doPublicFolders = selection.BackupPublicFolders;
            }

            ArrayList fullMailboxList = null;

            if (atEveryStep &&
                selection.IsActive)
            {
                // There are some mailboxes in there that have been chosen

                // 1) Start by generating the full list of mailboxes on the server that we are going to be able to process
                try
                {
                    fullMailboxList = GetMailboxesOnServer(server);

                    if (null == fullMailboxList)
                    {
                        backupConditionList.Add(
                            new BackupCondition(
                                BackupConditionSeverity.Critical,
                                BackupConditionEnum.EXMERGE_CANNOT_GET_MAILBOX_LIST,
                                "No mailbox list returned.",
                                LogCategory.Category)
                        );
                        atEveryStep = false;
                    }
                }
                catch(Exception ex)
                {
                    backupConditionList.Add(new BackupCondition(
                        BackupConditionSeverity.Critical,
                        BackupConditionEnum.EXMERGE_CANNOT_GET_MAILBOX_LIST,
                        ex.Message,
                        LogCategory.Category)
                    );
                    atEveryStep = false;
                }

                if (atEveryStep)
                {
                    // 2) Generate a merged list based on what is there vs what is in the selection file.
                    ArrayList useThisList = new ArrayList();
                    ArrayList missingList = new ArrayList();
                    MergeMailboxLists(fullMailboxList, selection, out useThisList, out missingList);

                    // If we can't fin some of the users chosen in the list on the server, then notify with a warning
                    if (missingList.Count > 0)
                    {
                        backupConditionList.Add(
                            new BackupCondition(
                                BackupConditionSeverity.Information,
                                BackupConditionEnum.EXMERGE_SELECTED_MAILBOX_DOES_NOT_EXIST,
                                string.Join(", ", (string[]) missingList.ToArray(typeof(string))),
                                LogCategory.Category));
                    }

                    if (useThisList.Count > 0)
                    {
                        // If set mailbox rights is on and s2003, or if set mailbox rights is on
                        // and it is 2007 and the programs are available to do it, then set the rights.
                        // Set mailbox rights flag.

                        if ((DoSetMailboxRights && !server.Is2007) ||
                            (DoSetMailboxRights2007 && server.Is2007))
                        {
                            SetMailboxRights(server, useThisList, backupConditionList);
                        }

                        instructions.Mailboxes = (ExchangeMailbox[])useThisList.ToArray(typeof(ExchangeMailbox));
                    }
                }
            }

            if (instructions.Mailboxes == null ||
                instructions.Mailboxes.Length == 0)
            {
                // An empty mailbox list is a problem only when there are no public folders to
                // export. Exchange 2013 or higher has already been reported as a failure above.
                if (!doPublicFolders && !isExchange2013OrHigher)
                {
                    // No mailboxes and no public folders mean nothing to do, which is a problem.

                    backupConditionList.Add(
                        new BackupCondition(
                            BackupConditionSeverity.MajorWarning,
                            BackupConditionEnum.EXMERGE_EXMERGE_NO_MAILBOXES,
                            server.Name,
                            LogCategory.Category));

                     atEveryStep = false;
                }
            }

            myActivity.End(atEveryStep ? ActivityStatus.Success : ActivityStatus.Error);
            conditions = (BackupCondition[])backupConditionList.ToArray(typeof(BackupCondition));

            LogMethodEnd(atEveryStep);
            return atEveryStep;
        }

        /// <summary>
        /// Sets mailbox rights.
        /// </summary>
        /// <param name="server">Exchange server</param>
        /// <param name="mailboxes">Mailboxes</param>
        /// <param name="backupConditionList">Report list</param>
        private void SetMailboxRights(ExchangeServer server,
                                      ArrayList mailboxes,
                                      ArrayList backupConditionList
                                     )
        {
            bool mustWarnSetMailboxRightsFailed = false;
            bool mayHaveAffectedUser = false;
            bool mustWarnSetMailboxRightsPermissionError = false;
            ArrayList noRightsSetForMailboxesList = new ArrayList();
            string names = string.Empty;
            bool is2007 = server.Is2007;
            bool ps2007IsAvailable = new ExchangePowershell().IsExchangePowershellAvailable;
            bool toolsAreAvailable = new ExmergeInstaller().IsExchangeManagementToolsInstalled();

            // Without either PowerShell or the management tools, rights are not attempted and no
            // condition is added.
            if ((is2007 && !ps2007IsAvailable && !toolsAreAvailable) ||
                (!is2007 && !toolsAreAvailable))
            {
                return;
            }

            foreach (ExchangeMailbox mailbox in mailboxes)
            {
                bool tryOldWay = true;

                if (is2007)
                {
                    try
                    {
                        new ExchangePowershell().AddMailboxExportPrivileges(mailbox.ADSPath, server.ServerInfo.DirectoryServer,
                                                   WindowsInfo.Instance.FullUserName);
                        // On Exchange 2007 the older MailboxRights method is used only when the
                        // PowerShell call throws.
                        tryOldWay = false;
                    }
                    catch
                    { }
                }

                if (!is2007 || tryOldWay)
                {
                    MailboxRights.Result retval =
                        new MailboxRights().SetPermissions(mailbox.ADSPath, WindowsInfo.Instance.FullUserName);

                    // One of these is the setting to go ahead
                    if (retval > MailboxRights.Result.alreadySet)
                    {
                        noRightsSetForMailboxesList.Add(mailbox.Name);
                    }
                    else if (retval == MailboxRights.Result.alreadySet)
                    {
                        mayHaveAffectedUser = true;
                    }
                }
            }

            // We could not set the mailbox export rights on one or more mailboxes - change this to a warning rather than an error as BA will go ahead on it's own
            if (noRightsSetForMailboxesList.Count > 0)
            {
                string[] results = (string[])noRightsSetForMailboxesList.ToArray(typeof(string));

                names = string.Join("\n", results);

                LogDebug("Could not set mailbox rights", names);

                // We use export user unless we are 2007 and the PS is available
                if (toolsAreAvailable || (is2007 && ps2007IsAvailable))
                {
                    // If got to here, we must issue a warning.  We won't issue that warning if
                    // we could not set 2003 rights because the setup is not there.  Instead we
                    // only issue it if we are notifying to start with.
                    if (noRightsSetForMailboxesList.Count > (.4 * mailboxes.Count))
                    {
                        mustWarnSetMailboxRightsPermissionError = true;
                    }
                }
                else
                {
                    // We could not set mailbox rights for 2003 EXMERGE
                    mustWarnSetMailboxRightsFailed = true;
                }
            }

            if (mayHaveAffectedUser)
            {
                // User already has these rights. Will not be changing them.
                backupConditionList.Add(
                        new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.EXMERGE_MAILBOX_RIGHTS,
                            string.Empty,
                            LogCategory.Category));
            }

            if (mustWarnSetMailboxRightsFailed)
            {
                if (is2007)
                {
                    backupConditionList.Add(
                            new BackupCondition(
                                BackupConditionSeverity.Critical,
                                BackupConditionEnum.EXMERGE_CANNOT_SET_MAILBOX_RIGHTS_2007,
                                string.Empty,
                                LogCategory.Category));
                }
                else
                {
                    backupConditionList.Add(
                            new BackupCondition(
                                BackupConditionSeverity.Critical,
                                BackupConditionEnum.EXMERGE_CANNOT_SET_MAILBOX_RIGHTS,
                                string.Empty,
                                LogCategory.Category));
                }
            }

            if (mustWarnSetMailboxRightsPermissionError)
            {
                backupConditionList.Add(
                        new BackupCondition(
                            BackupConditionSeverity.Information,
                            BackupConditionEnum.EXMERGE_CANNOT_SET_MAILBOX_RIGHTS,
                            names,
                            LogCategory.Category));
            }
        }

        /// <summary>
        /// Gets the mailboxes on the server.
        /// </summary>
        /// <param name="server">server</param>
        /// <returns>ArrayList of mailboxes</returns>
        private ArrayList GetMailboxesOnServer(ExchangeServer server)
        {
            ExchangeMailboxSelection selection = instructions.GetSelectionForServer(server.Name);
            bool backupDisabled = selection.IncludeDisabledUsers;
            bool backupHidden = selection.IncludeHiddenUsers;

            // This returns null when the mailbox listing gave none. The caller reports that as a
            // failure to retrieve the list.
            ExchangeMailbox[] mailboxes = server.GetMailBoxes(new ExmergeInstaller().IsExchangeManagementToolsInstalled());

            ArrayList allowed = null;

            if (mailboxes != null)
            {
                allowed = new ArrayList();
                foreach (ExchangeMailbox mb in mailboxes)
                {
                    // Mailbox needs to appear as user, and can have disabled
                    // or hidden attributes depending on whether user checkbox
                    // was checked
                    if (mb.IsUser &&
                        (!(mb.IsHidden) || backupHidden) &&
                        (!(mb.IsDisabled) || backupDisabled))

                    {
                        allowed.Add(mb);
                    }
                }

                // Sort it so it's in alphabetical order
                allowed.Sort(new MailboxComparer());
            }

            return allowed;
        }

        /// <summary>
        /// Merges the two lists taking into account the type of selection required
        /// </summary>
        /// <param name="actualList">Actual list of ExchangeMailbox objects</param>
        /// <param name="selection">exchangeMailboxSelection into organize by</param>
        /// <param name="useThisList">ExchangeMailboxes to use</param>
        /// <param name="missingList">Names of mailboxes that do not exist on the server</param>
        public void MergeMailboxLists(ArrayList actualList, ExchangeMailboxSelection selection, out ArrayList useThisList, out ArrayList missingList)
        {
            // Example with an include list of "ann, zed" and a server holding "ann, bob": ann
            // matches and is kept, bob sorts before zed and is dropped, and zed stays in
            // missingList only if the walk reaches it before the server list runs out.
            useThisList = new ArrayList();
            missingList = new ArrayList();

            ArrayList selectedMailboxes = new ArrayList(selection.SelectedMailboxes);
            selectedMailboxes.Sort();

            int selectedIndex = 0;
            MailboxComparer comparer = new MailboxComparer();
            for (int currentIndex = 0; currentIndex < actualList.Count; currentIndex++)
            {
                // If we are to the point where the selected mailbox is greater than the last element, then we can check all the rest of the users
                if (selectedIndex == selectedMailboxes.Count ||
                    comparer.CompareToString(actualList[currentIndex], (string)selectedMailboxes[selectedIndex]) < 0)
                {
                    // look for users
                    if (selection.SelectionType == ExchangeMailboxSelection.MailboxSelectionType.ExcludeFromList ||
                        selection.SelectionType == ExchangeMailboxSelection.MailboxSelectionType.None)
                    {
                        // We aren't interested in looking past the last element in the selected to match the actual
                        useThisList.Add(actualList[currentIndex]);
                    }
                }
                else if (comparer.CompareToString(actualList[currentIndex], (string)selectedMailboxes[selectedIndex]) == 0)
                {
                    // We've matched to the full list
                    if (selection.SelectionType == ExchangeMailboxSelection.MailboxSelectionType.IncludeFromList ||
                        selection.SelectionType == ExchangeMailboxSelection.MailboxSelectionType.None)
                        useThisList.Add(actualList[currentIndex]);

                    // Move the current item down one as we have just found the user we are currently looking at
                    selectedIndex++;
                }
                else
                {
                    // If we get to here, then we must have a mismatch where selected mailbox is less than actual mailbox
                    missingList.Add(selectedMailboxes[selectedIndex]);

                    // ADD and decrement in order to handle duplicates and not infinite loop
                    selectedIndex++;
                    // Stepping currentIndex back makes the next pass compare the same server
                    // mailbox with the next selected name, so one unmatched selection never skips
                    // a server mailbox. Both lists must be sorted in the same order for this walk
                    // to work; selectedMailboxes is sorted here, and the caller sorts actualList
                    // with MailboxComparer.
                    currentIndex--;
                }
            }
        }

        /// <summary>
        /// Run the exmerge program.
        /// </summary>
        /// <param name="performActivity">Perform Activity in main root activity</param>
        /// <param name="skipStep">Skip this step</param>
        /// <param name="exchangeServerInfo">Exchange server</param>
        /// <returns>MailboxExportSection[]</returns>
        private MailboxExportSection[] StepPerformExmerge(
                                    Activity performActivity,
                                    bool skipStep,
                                    ServerInfo exchangeServerInfo
                         )
        {
            LogMethodStart();

            performActivity.Start();

            // The wrapper is initialised even when the step is skipped, so the reports returned
            // are in a known state.
            exmergeWrapper.Initialize();

            if (skipStep)
            {
                performActivity.End(ActivityStatus.Skipped);
                LogMethodEnd();
                return exmergeWrapper.Reports;
            }

            exmergeWrapper.Execute(performActivity, exchangeServerInfo);

            // Allow system a rest for log reports.
            Thread.Sleep(2000);

            exmergeWrapper.ParseLogs();      // parse our Exmerge results into MailboxReport

            MailboxExportSection[] result = exmergeWrapper.Reports;

            performActivity.End(GetActivityStatusForReport(result));

            LogMethodEnd();

            return result;
        }

        /// <summary>
        /// Create and return a new IMailboxExportWrapper subclass.
        /// </summary>
        /// <returns>new IMailboxExportWrapper subclass</returns>
        public virtual IMailboxExportWrapper CreateNewMailboxExportWrapper()
        {
            return CreateNewMailboxExportWrapper(WrapperImplementation);
        }

        /// <summary>
        /// Create and return a new IMailboxExportWrapper subclass based on the specified mailbox ExecutableWrapper implementation.
        /// </summary>
        /// <param name="wrapperImplementation">Implementation to return wrapper for</param>
        /// <returns>New IMailboxExportWrapper subclass</returns>
        public static IMailboxExportWrapper CreateNewMailboxExportWrapper(WrapperImplementation wrapperImplementation)
        {
            // Always gives an Exbackup wrapper, whatever implementation is passed in.
            return new ExbackupWrapper();
        }

        #endregion

        #region Outer Report Classes

        [Serializable]
        protected class Reports
        {
            public LicenseSection LicenseSection;
            public DestinationCheckSection DestinationCheck;
            public ReplicationSection Replication;
            public MediaUsageSection MediaUsage;
            public ExceptionSection Exceptions;

            /// <summary>
            /// Holds informational conditions
            /// </summary>
            public InformationSection InformationSection;

            private Hashtable mailboxes; // Server name to ArrayList of report objects

            public Reports()
            {
                mailboxes = new Hashtable();
            }

            public void AddMailboxReportForServer(string serverName, MailboxExportSection report)
            {
                if (!(mailboxes.ContainsKey(serverName)))
                {
                    mailboxes[serverName] = new ArrayList();
                }

                ((ArrayList)mailboxes[serverName]).Add(report);
            }

            public MailboxExportSection[] GetReportsForServer(string serverName)
            {
                var serverReports = ((ArrayList)mailboxes[serverName]);

                if (serverReports == null)
                {
                    return new MailboxExportSection[0];
                }
                else
                {
                    return (MailboxExportSection[])serverReports.ToArray(typeof(MailboxExportSection));
                }
            }

            public BackupReportSection[] BackupReportSections
            {
                get
                {
                    ArrayList ret = new ArrayList();

                    if (LicenseSection != null)
                        ret.Add(LicenseSection);

                    if (DestinationCheck != null)
                        ret.Add(DestinationCheck);

                    // The information section is listed only when it holds conditions.
                    if (InformationSection != null && InformationSection.Conditions.Count > 0)
                        ret.Add(InformationSection);

                    foreach (ArrayList serverReports in mailboxes.Values)
                    {
                        foreach (MailboxExportSection item in serverReports)
                        {
                            ret.Add(item);
                        }
                    }

                    if (Replication != null)
                        ret.Add(Replication);

                    if (MediaUsage != null)
                        ret.Add(MediaUsage);

                    if (Exceptions != null)
                        ret.Add(Exceptions);

                    return (BackupReportSection[])ret.ToArray(typeof(BackupReportSection));
                }
            }

            public bool HasErrors
            {
                get
                {
                    foreach (BackupReportSection section in BackupReportSections)
                    {
                        // Only an exact Fail status counts here, unlike the checks elsewhere that
                        // use Fail or higher.
                        if (section.Status == BackupReportStatus.Errors)
                            return true;
                    }

                    return false;
                }
            }

            public bool HasBeenCancelled
            {
                get
                {
                    foreach (BackupReportSection section in BackupReportSections)
                    {
                        if (section.Status == BackupReportStatus.Cancelled)
                            return true;
                    }

                    return false;
                }
            }
        }

        #endregion

        #region Keys

        /// <summary>
        /// Common key objects.
        /// </summary>
        [Serializable]
        private class Key
        {
            /// <summary>
            /// Key to check destination.
            /// </summary>
            /// <returns>Key</returns>
            public static string CheckDestination()
            {
                return "CheckDestination";
            }

            /// <summary>
            /// Key to do whole export on a server.
            /// </summary>
            /// <param name="serverName">Server name</param>
            /// <returns>Key</returns>
            public static string ExportServer(string serverName)
            {
                return "ExportServer_" + serverName;
            }

            /// <summary>
            /// Key to build mailbox list.
            /// </summary>
            /// <param name="serverName">Server name</param>
            /// <returns>Key</returns>
            public static string BuildMailboxList(string serverName)
            {
                return "BuildMailbox_" + serverName;
            }

            /// <summary>
            /// Key to perform an export.
            /// </summary>
            /// <param name="serverName">Server name</param>
            /// <param name="period">Grouping Period of the pst exes</param>
            /// <returns>Key</returns>
            public static string PerformExmerge(
                                                    string serverName,
                                                    GroupingPeriod period
                    )
            {
                return "Exmerge_" + serverName + "_" + period.Subdirectory;
            }

            /// <summary>
            /// Key to perform an export.
            /// </summary>
            /// <param name="serverName">Server name</param>
            /// <param name="period">Grouping Period of the pst exes</param>
            /// <returns>Key</returns>
            public static string Perform2Exmerge(
                                                    string serverName,
                                                    GroupingPeriod period
                    )
            {
                return "Exmerge2_" + serverName + "_" + period.Subdirectory;
            }
        }

        /// <summary>
        /// Instructions given by the GUI for operation.
        /// </summary>
        [Serializable]
        public class Instructions
        {
            /// <summary>
            /// Mailboxes to export.
            /// </summary>
            public ExchangeMailboxSelections Selections;

            /// <summary>
            /// Destination
            /// </summary>
            public ExchangeMailboxDirectory Destination;

            /// <summary>
            /// Medium
            /// </summary>
            public ExchangeMailboxDirectoryLocation Medium;

            /// <summary>
            /// RuntimeInstance
            /// </summary>
            public RuntimeInstance RuntimeInstance;

            /// <summary>
            /// Export directory.
            /// </summary>
            public string ExportDirectory;

            /// <summary>
            /// Job key
            /// </summary>
            public string JobKey;

            /// <summary>
            /// Mailboxes used for display (subset of selections)
            /// </summary>
            public ExchangeMailbox[] Mailboxes;

            /// <summary>
            /// ExecutionKey
            /// </summary>
            public string ExecutionKey;

            /// <summary>
            /// Returns the selection that matches the given server.
            /// </summary>
            /// <param name="serverName">Server name</param>
            /// <returns>ExchangeMailboxSelection</returns>
            public ExchangeMailboxSelection GetSelectionForServer(string serverName)
            {
                foreach (ExchangeMailboxSelection sel in
                    Selections.ValidRuntimeSelections)
                {
                    // Server names are compared without regard to case, using ToLower.
                    if (sel.ServerName.ToLower() == serverName.ToLower())
                        return sel;
                }

                return null;
            }

            /// <summary>
            /// Tweaks the state in preparation for recovery actions.
            /// </summary>
            /// <remarks>
            /// In order to make a sane recovery, tweak the last successful export date to the point in
            /// time immediately before the failure, so the next run of the backup doesn't bail out
            /// due to having no work to do.
            /// </remarks>
            public void SetupRecovery(ExmergeJobTransients transientSettings)
            {
                if (!Medium.ExportCurrentPeriod)
                {
                    return;
                }

                DateTime? recoveryDate = transientSettings.GetRecoveryDate();

                if (null == recoveryDate)
                {
                    return;
                }

                DateTime lastControlFileGenerated = recoveryDate.Value;

                // One could make an argument for this being dependent on which groups will need
                // exporting, but sadly that's not possible as the exports themselves are what's
                // taken into account in making the choice.
                //
                // This is not too evil; the consequence is a few minutes of delay in exporting
                // email in the otherwise unlikely case of a job failing and being manually recovered.
                //
                foreach (var server in SelectedServers)
                {
                    DateTime LastExported = GetLastExported(server.Name, transientSettings);

                    // A server with no export after the recovery point needs no adjustment.
                    if (LastExported < lastControlFileGenerated)
                    {
                        // No exports performed after the point of the control file, so nothing to do.
                        continue;
                    }

                    DateTime newLastExported = RuntimeInstance.ScheduleTime;

                    // Determine time of most recent export that existed prior to the creation
                    // of the control file, as the most sane point to tweak the last export
                    // date to.

                    do
                    {
                        var offsetPeriod = new GroupingPeriod(Destination.GroupingMethod, newLastExported.AddDays(-1));

                        // Periods that ended at or before the recovery point are taken as complete
                        // and are not inspected.
                        if (offsetPeriod.GetEndOfPeriod() <= lastControlFileGenerated)
                        {
                            break;
                        }

                        string path = System.IO.Path.Combine(ExportDirectory, offsetPeriod.Subdirectory);
                        bool bak = false;
                        // If the folder is missing or cannot be read, it counts as having no PSTs,
                        // and the walk stops.
                        try
                        {
                            bak = System.IO.Directory.GetFiles(path, "*.pst").Length != 0;
                        }
                        catch
                        {
                        }
                        if (!bak)
                        {
                            break;
                        }
                        newLastExported = offsetPeriod.GetStartOfPeriod();
                    }
                    while (newLastExported != DateTime.MinValue);

                    // The date is only ever moved backwards, never forwards.
                    if (LastExported > newLastExported)
                    {
                        transientSettings.SetLastAutomaticExportDate(server.Name, newLastExported);
                    }
                }

                // The recovery action is marked as done, so the same adjustment does not run again
                // on the next run.
                transientSettings.Sep09RecoveryAction = MailboxRecoveryAction.NoneRequired;
                transientSettings.Save();
            }

            private DateTime GetLastExported(string serverName, ExmergeJobTransients transientSettings)
            {
                DateTime result = transientSettings.GetLastAutomaticExportDate(serverName);

                // A server with no recorded export date, or a future one, is pinned to the
                // schedule time. A first run therefore exports only the current period.
                if (result == DateTime.MinValue)
                {
                    result = RuntimeInstance.ScheduleTime;
                }

                if (result > RuntimeInstance.ScheduleTime)
                {
                    result = RuntimeInstance.ScheduleTime;
                }

                return result;
            }

            /// <summary>
            /// Get the GroupingPeriods for the selected server, allowing for the potential catching up
            /// to the current period.
            /// </summary>
            public GroupingPeriod[] GetExportPeriodsForServer(string serverName, ExmergeJobTransients transientSettings)
            {
                if (Medium.ExportCurrentPeriod)
                {
                    DateTime LastExported = GetLastExported(serverName, transientSettings);

                    ArrayList periods = new ArrayList();

                    GroupingPeriod exportPeriod = new GroupingPeriod(Destination.GroupingMethod, LastExported);

                    // The list always holds the period that contains the last export, and then
                    // each following period up to the one that contains the schedule time. For
                    // example, with monthly grouping, a last export in March and a schedule time
                    // in May give March, April and May.
                    while (true)
                    {
                        // A clone is stored because exportPeriod is changed in place by
                        // MoveForwardOnePeriod.
                        periods.Add(exportPeriod.Clone());

                        // With no grouping, there is only a single period. A start of
                        // DateTime.MinValue ends the loop so that it cannot run on without end.
                        if (exportPeriod.GroupingMethod == GroupingMethod.None ||
                            exportPeriod.GetStartOfPeriod() == DateTime.MinValue) // edge case where LastExported gives a large (but valid) date
                        {
                            break;
                        }

                        exportPeriod.MoveForwardOnePeriod();

                        if (RuntimeInstance.ScheduleTime < exportPeriod.GetStartOfPeriod())
                        {
                            break;
                        }
                    }

                    // but if CurrentPeriod, LastExported could be some time in the past
                    return (GroupingPeriod[])periods.ToArray(typeof(GroupingPeriod));
                }
                else
                {
                    return Medium.ExportPeriods;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this is an automatic export.
            /// </summary>
            public bool IsAutomaticExport
            {
                get
                {
                    return Medium.ExportCurrentPeriod;
                }
            }

            /// <summary>
            /// Gets the selected servers
            /// </summary>
            public ExchangeServer[] SelectedServers
            {
                get
                {
                    List<ExchangeServer> servers = new List<ExchangeServer>();

                    foreach (ExchangeMailboxSelection selection in Selections.Selections)
                    {
                        // Servers with no active selections, or with no resolved server object,
                        // are left out of every step.
                        if (selection.HasActiveSelections() &&
                            null != selection.Server)
                        {
                            servers.Add(selection.Server);
                        }
                    }

                    return servers.ToArray();
                }
            }
        }

        #endregion

        #region Methods required for BackupEngines

        /// <summary>
        /// Report sections for the job execution.
        /// </summary>
        public override BackupReportSection[] BackupReportSections
        {
            get
            {
                return BackupReports.BackupReportSections;
            }
        }

        #endregion

        #region Methods required for IEngineHasDestinationControls

        /// <summary>
        /// Creates engine selections.
        /// </summary>
        /// <returns>EngineSelections object.</returns>
        public override SelectionsCollection CreateSelections()
        {
            return new ExmergeEngineSelectionsCollection();
        }

        /// <summary>
        /// Gets destination list compatible with Mail.
        /// </summary>
        /// <returns>Destination list</returns>
        public override BackupDestination[] GetDestinations()
        {
            return new BackupDestination[]
			{
				new ExchangeMailboxDirectory(EngineCapabilities)
			};
        }

        /// <summary>
        /// Returns the engine options control for the Mailbox engine
        /// </summary>
        public override AutosizingSettingContainer GetEngineControl()
        {
            FlowSettingContainer container = new FlowSettingContainer();

            container.Add(new ExmergeEngineOptionsControl(this));

            container.AllowAutoResize = true;

            return container;
        }

        #endregion

        #region Abstract concrete methods

        /// <summary>
        /// Returns false; user can choose.
        /// </summary>
        public override bool IsExecuteHidden
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true because it is needed for other processes.
        /// </summary>
        public override bool IsFullUserEnvironmentRequired
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns false as exmerge mailbox backup does not require elevated rights
        /// </summary>
        public override bool IsElevatedRightsRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns exmerge mailbox engine capabilities.
        /// </summary>
        public override EngineCapabilities EngineCapabilities
        {
            get
            {
                return new ExmergeEngineCapabilities();
            }
        }

        /// <summary>
        /// Returns the embedded engines for the mailbox engine
        /// </summary>
        public override IEmbeddedEngine[] EmbeddedEngines
        {
            get
            {
                return new IEmbeddedEngine[]
                {
                };
            }
        }

        #endregion

        #region User Interface (for Mailbox Engine)

        /// <summary>
        /// Short description.
        /// </summary>
        /// <returns>Engine UI description</returns>
        public override string UI_GetShortDescription()
        {
            return lsShortDescription;
        }

        /// <summary>
        /// Engine Name.
        /// </summary>
        /// <returns>Engine UI name</returns>
        public override string UI_GetName()
        {
            return lsName;
        }

        /// <summary>
        /// Returns engine options caption.
        /// </summary>
        public override string UI_GetEngineOptionsCaption()
        {
            return lsEngineOptionsCaption;
        }

        public override Image UI_GetSmallImage()
        {
            return SmallImage;
        }

        public override Image UI_GetMediumImage()
        {
            return MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType48.MailboxProtection);
        }

        public static Image SmallImage
        {
            get
            {
                return EngineImages.GetImage(WelmeVio.BA.Images.EngineImagesType.Mailbox);
            }
        }

        /// <summary>
        /// Backup Engine Type is EMAIL.
        /// </summary>
        public override BackupEngineType BackupEngineType
        {
            get
            {
                return BackupEngineType.ExmergeEngine;
            }
        }

        #endregion

        #region IEngineHasDestinationControls

        /// <summary>
        /// Returns Controls for compatible destinations.
        /// </summary>
        /// Note that the settings scanning should have already put the settings into the destination
        /// objects.  It is also parsed down into the mediums automatically if you use the SettingsManager
        /// path.
        /// <param name="destination">Destination with which the control will be used</param>
        /// <returns>Control</returns>
        public ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination destination)
        {
            if (!(destination is ExchangeMailboxDirectory))
            {
                throw new NotImplementedException("ExmergeEngine destination controls for " + destination.GetType().FullName);
            }

            return new ExpandableSettingControl[]
			{
				GetExpandableDestinationContainer(
					destination,
					HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.exchangeBackups)
				)
			};
        }

        #endregion

        #region IEngineHandlesDestinationWizardControl Members

        /// <summary>
        /// Produces destination wizard control (though destination wizard control
        /// uses the same dictionary as the normal controls).
        /// </summary>
        /// <param name="destination">The backup destination</param>
        public SettingContainer UI_GetDestinationWizardControl(BackupDestination destination)
        {
            if (!(destination is ExchangeMailboxDirectory))
            {
                throw new NotImplementedException("ExmergeEngine destination wizard control for " + destination.GetType().FullName);
            }

            return this.GetDestinationContainer(destination);
        }

        #endregion

        #region Destination Container

        /// <summary>
        /// Method used by both the wizard control and the ExpandableDestinationContainer
        /// </summary>
        /// <param name="destination">The backup destination</param>
        public FlowSettingContainer GetDestinationContainer(BackupDestination destination)
        {
            FlowSettingContainer container = new FlowSettingContainer();

            container.Add(
                new ExchangeDirectoryOptionsControl(destination as ExchangeMailboxDirectory, this),
                new MailboxEngineDependencyControl(this)
            );

            container.AllowAutoResize = true;
            container.Anchor |= AnchorStyles.Right;

            return container;
        }

        /// <summary>
        /// Wraps the destination container in an expandable control
        /// </summary>
        /// <param name="destination">The backup destination</param>
        /// <param name="helpLink">Help link</param>
        public ExpandableSettingControl GetExpandableDestinationContainer(BackupDestination destination, string helpLink)
        {
            return ExpandableSettingControl.Create(
                                                GetDestinationContainer(destination),
                                                ExchangeDirectoryOptionsControl.lsOptionsTitle,
                                                true,
                                                PositionPriority.ListItem,
                                                helpLink
                                         );
        }

        #endregion

        #region Configure by service

        /// <summary>
        /// Called by the Service before executes and job activity as part of backup execution. If an exchange mailbox transfer is required
        /// then it is executed here.
        /// </summary>
        /// <param name="preventBackup">True to prevent this backup</param>
        /// <param name="preventionSection">Error to send to user</param>
        public override void PreExecutionConfigureByService(out bool preventBackup, out BackupReportSection preventionSection)
        {
            preventBackup = false;
            preventionSection = null;

            // This only makes sense if we're using the wrapper class that uses Exbackup to export mailboxes.
            // Don't bother doing anything unless that's the case.
            if (WrapperImplementation != WrapperImplementation.ExbackupWrapper)
            {
                return;
            }

            try
            {
                preventionSection = new ExceptionSection();

                preventBackup =
                    !((ExbackupWrapper)CreateNewMailboxExportWrapper()).EnsureCanWriteToMessagingTempDir(preventionSection);

                if (preventBackup)
                {
                    EventLog.LogError(
                        ErrorLevel.Error,
                        "Exmerge engine",
                        "Problem configuring engine prior to execution",
                        preventionSection.ToPlainText());
                }
            }
            catch (Exception error)
            {
                EventLog.LogError(
                    ErrorLevel.Critical,
                    "Exmerge engine",
                    "Error configuring engine prior to execution",
                    error.ToString());

                // Any exception blocks the backup and is reported in place of the normal section.
                preventionSection = new ExceptionSection(BackupConditionEnum.EXBACKUP_UNHANDLED_EXCEPTION, error);
                preventBackup = true;
            }
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Returns whether the Mailbox engine is licensed
        /// </summary>
        public override bool IsLicensed(bool allowTrial, BackupDestination dest)
        {
            return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.ExchangeMailbox);
        }

        /// <summary>
        /// The mailboxes are read from the Exchange server, not from files: nothing for a
        /// ransomware scan or VSS, and no forensics. The report section is the first export
        /// section, or the exceptions when no mailbox was exported.
        /// </summary>
        protected override BackupReportSection CreateBackupReportSection()
        {
            foreach (BackupReportSection section in BackupReports.BackupReportSections)
            {
                if (section is MailboxExportSection)
                    return section;
            }
            if (BackupReports.Exceptions == null)
                BackupReports.Exceptions = new ExceptionSection();
            return BackupReports.Exceptions;
        }

        protected override WelmeVio.Ransomware.Common.Services.IDetectorService DetectorService => null;

        protected override WelmeVio.VSSInterop.IVssBackupSelections VssSelections => null;

        protected override string ExecutionKey => executionKey;

        protected override int SequenceNumber => executionKey == null ? 0 : new ExecutionKey(executionKey).JobSequence;

        protected override string ForensicsPathDestination => null;

        #endregion

        #region Version fix for upgrade

        /// <summary>
        /// Force a full all-time (long) fresh mailboxes backup for a bad Exmerge 2013/2016 scenario.
        /// </summary>
        public override int CurrentSettingsVersion { get { return 2; } }

        /// <summary>
        /// Handle upgraded engine.
        /// </summary>
        /// <returns>True if upgraded.</returns>
        protected override bool HandleSettingsUpgrade()
        {
            base.HandleSettingsUpgrade();

            // Settings older than version 2 force one all-time backup of the folders that are
            // always backed up.
            if (settingsVersion < 2)
            {
                forceAllTimeFoldersBackup = true;
            }

            return true;
        }

        #endregion
    }
}
