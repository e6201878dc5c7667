/*
 * Provides the shared behaviour of cloud backup destinations. A derived class supplies the raw
 * provider, the error mapping and the concurrency key; this base class keeps the container name,
 * encryption password, immutability and throttle settings and the retry profile. Every container
 * lookup or creation goes through the private GetCloudProvider(bool, CloudLimiterSettings), which
 * wraps the derived provider in an optional limiter and then an optional retrier built from the
 * fields UpdateRetrierConfiguration fills, so Initialize or the Context setter must have run
 * first. Password tests and changes, backup presence checks and discovery all open the container
 * this way and then pass it to CloudBackupManagerFactory or CloudRootObject. The nested CActions
 * class runs the full destination check, an ordered chain of container, immutability, layout,
 * password and job-ownership tests whose later steps are skipped once one fails, with each problem
 * recorded as a condition in the report.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

using WelmeVio.Globalization;
using WelmeVio.Functional;
using WelmeVio.Cloud;
using WelmeVio.Settings;
using WelmeVio.Async;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupEngines;
using WelmeVio.CloudDirectories;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.FileCatalogue;
using WelmeVio.Diagnostics;
using WelmeVio.Config;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BackupEncryption.ErrorHandling;
using WelmeVio.BA.CloudCity.Schemes;
using WelmeVio.BA.Licensing;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.BA.BackupJobs;
using System.Windows.Forms;
using WelmeVio.Software;

namespace WelmeVio.BA.CloudCity.Destinations
{
    /// <summary>
    /// Base for cloud destinations, serialized with the backup settings. Derived classes must
    /// supply ConcurrencyIdentifier, the parameterless GetCloudProvider and ExtractCloudError, and
    /// may override the protected Get/Set virtuals to expose URL, region, SSL and note options
    /// through ICloudDestinationBase.
    /// </summary>
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public abstract class CloudDestinationBase : WelmeVio.BA.BackupDestinations.Fixed.FixedDestination, ICloudDestinationBase, WelmeVio.BA.BackupDestinations.IamInTheCloud, WelmeVio.Cloud.ICanGetCloudImmutabilitySettings, WelmeVio.FileCatalogue.IBackupDestinationForFileCatalogues, WelmeVio.Cloud.ICloudThrottleSettings, ISupportsEncryption, WelmeVio.BackupEncryption.Destination.ICanChangeBackupEncryptionPassword, WelmeVio.BackupEncryption.Destination.ICanTestBackupEncryptionPassword, WelmeVio.Logging.ILogCategory, WelmeVio.FileCatalogue.ICanValidateBackupPresence, WelmeVio.Cloud.ICloudImmutabilitySettings, WelmeVio.BackupEncryption.Destination.ICatalogueEncryptionDisabled, INotifyUIControlChanged
    {
        /// <summary>
        /// Default display word for the container entity, returned by ContainerEntityName unless a
        /// derived class overrides it.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting]
        static string lsContainerEntityName = "container";

        /// <summary>
        /// Format string taking the container name; used as the timeout message for every
        /// AwaitForOrThrow call in discovery.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting, WelmeVio.Globalization.LocalizedSettingVerification(LocalizedSettingVerificationMethod.ConstantString_OneParameter)]
        static string lsConnectionTimeoutError = "Error connecting to {0}. The operation timed out.";

        /// <summary>
        /// Format string taking the container name; thrown by GetExistingContainerAsync when the
        /// provider finds no container.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting, WelmeVio.Globalization.LocalizedSettingVerification(LocalizedSettingVerificationMethod.ConstantString_OneParameter)]
        static string lsContainerNotFound = "Cloud destination container {0} is not found.";

        /// <summary>
        /// Format string taking the container name; thrown by GetCloudBackupManager when the
        /// factory returns no manager for the stored password.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting, WelmeVio.Globalization.LocalizedSettingVerification(LocalizedSettingVerificationMethod.ConstantString_OneParameter)]
        static string lsIncorrectEncryptionPass = "The encryption password provided for container {0} is incorrect.";

        /// <summary>
        /// Format string taking the container name; thrown by ChangeEncryptionPassword when the
        /// asynchronous change reports false.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting, WelmeVio.Globalization.LocalizedSettingVerification(LocalizedSettingVerificationMethod.ConstantString_OneParameter)]
        static string lsEncryptionPasswordChangeFailed = "Failed to change the encryption password for the cloud destination '{0}'";

        /// <summary>
        /// Passed to each scheme built in GetBackupSchemes as its immutability note.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting]
        static string lsImmutabilityNote = "NOTE: Immutable cloud backups are only supported with Daily scheduling scheme";

        /// <summary>
        /// Limit applied separately to each awaited discovery step, so
        /// GetCloudBackupManagerForDiscovery can wait up to three of these periods, about 90
        /// seconds, before its last timeout fires.
        /// </summary>
        private const int CONNECTION_TIMEOUT_SECONDS = 30;

        /// <summary>
        /// Lazily filled by Category with the runtime type name; marked NonSetting so it is not
        /// stored with the settings.
        /// </summary>
        [WelmeVio.Settings.NonSetting] protected string logCategory;

        [WelmeVio.Settings.ObsoleteSetting]
        bool _isEncryptionEnabled;

        [WelmeVio.Settings.ObsoleteSetting]
        bool _isNonEmptyEncryptionPasswordRequired;

        [WelmeVio.Settings.ObsoleteSetting]
        bool _encryptCatalogueAtDestination;

        /// <summary>
        /// Marked as an obsolete setting but still read at run time: it picks the retry profile in
        /// UpdateRetrierConfiguration and is set through Context.
        /// </summary>
        [WelmeVio.Settings.ObsoleteSetting]
        WelmeVio.CloudDirectories.OptionsContext _context;

        /// <summary>
        /// This and the next three retry fields are refilled by UpdateRetrierConfiguration and
        /// passed to CloudFileProviderWithRetry whenever retry is enabled.
        /// </summary>
        [WelmeVio.Settings.ObsoleteSetting]
        int _retryNumTries;

        [WelmeVio.Settings.ObsoleteSetting]
        TimeSpan _retryInitialInterval;

        [WelmeVio.Settings.ObsoleteSetting]
        double _retryBackoffMultiplier;

        /// <summary>
        /// Only the Restore and Backup/Destination contexts overwrite this before the profile
        /// lookup; for any other context it keeps the value it already holds, five minutes from
        /// this initializer unless an earlier call changed it.
        /// </summary>
        [WelmeVio.Settings.ObsoleteSetting]
        TimeSpan _retryTimeout = TimeSpan.FromMinutes(5);


        /// <summary>
        /// Backing store for both the public ContainerName and the explicit
        /// ICloudDestinationBase.ContainerName; every container call sends this name to the
        /// provider.
        /// </summary>
        [WelmeVio.Settings.Setting]
        string _containerName = "";

        /// <summary>
        /// Set by the user, by Assign and also by CheckContainerOnDiscovery, which overwrites it
        /// from the container's object lock status.
        /// </summary>
        [WelmeVio.Settings.Setting]
        bool _isImmutabilityEnabled;

        /// <summary>
        /// The stored value survives turning immutability off; only the ImmutabilityRetentionDays
        /// getter hides it as null.
        /// </summary>
        [WelmeVio.Settings.Setting]
        uint? _immutabilityRetentionDays;

        /// <summary>
        /// Created from the global settings in Initialize when no value is present, so the throttle
        /// properties below can read it without a null check afterwards.
        /// </summary>
        [WelmeVio.Settings.Setting]
        CloudThrottleSettings _throttleSettings;


        /// <summary>
        /// Must be implemented by each derived destination; it is declared here with no use inside
        /// this class.
        /// </summary>
        public abstract string ConcurrencyIdentifier { get; }

        /// <summary>
        /// The raw provider for the concrete service; the private overload adds limiter and retry
        /// wrappers around it.
        /// </summary>
        protected abstract WelmeVio.Cloud.ICloudFileProviderAsync GetCloudProvider();

        /// <summary>
        /// Maps a service exception to a backup condition, or null when unknown;
        /// GetExceptionErrorEx and the destination check fall back to generic messages on null.
        /// </summary>
        public abstract WelmeVio.BA.BackupReporting.BackupConditionEnum? ExtractCloudError(Exception e);

        /// <summary>
        /// Loads the localized strings declared on this base class once per process.
        /// </summary>
        static CloudDestinationBase()
        {
            LocalizedSettings.Load(typeof(CloudDestinationBase));
        }

        /// <summary>
        /// Each instance constructor loads the localized settings for the concrete runtime type, so
        /// a derived class's own localized strings are loaded as well.
        /// </summary>
        public CloudDestinationBase(WelmeVio.BA.BackupEngines.EngineCapabilities capabilities)
            : base(capabilities)
        {
            LocalizedSettings.Load(GetType());
        }

        /// <summary>
        /// Deserialization constructor; Initialize, which fills the throttle defaults and the retry
        /// fields, is expected to be called by the base class hierarchy.
        /// </summary>
        public CloudDestinationBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            LocalizedSettings.Load(GetType());
        }

        /// <summary>
        /// Copy constructor; settings copying is left to the base FixedDestination.
        /// </summary>
        public CloudDestinationBase(CloudDestinationBase other)
            : base(other)
        {
            LocalizedSettings.Load(GetType());
        }

        #region BackupDestination reimplementations

        /// <summary>
        /// Test media for this destination is a plain CloudLocation.
        /// </summary>
        public override BackupDestinations.GenericMedium CreateTestGenericMedium()
        {
            return new CloudLocation();
        }

        /// <summary>
        /// Builds the schemes in the fixed order Daily, Basic, GFS. When Software.Instance.IsKamino
        /// is true only CloudBasic is offered, so that product gets a single-element array.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes()
        {
            var schemes = new List<BackupScheme>();

            //Kamino doesn't support Daily schedules
            if (!Software.Software.Instance.IsKamino)
            {
                schemes.Add(new CloudDaily(EngineCapabilities, UI_GetImage(16), DestinationType, UI_DescriptionShort,
                    lsImmutabilityNote));
            }

            schemes.Add(new CloudBasic(EngineCapabilities, UI_GetImage(16), DestinationType, UI_DescriptionShort,
                lsImmutabilityNote));

            //Kamino doesn't support GFS schedules
            if (!Software.Software.Instance.IsKamino)
            {
                schemes.Add(new CloudGFS(EngineCapabilities, UI_GetImage(16), DestinationType, UI_DescriptionShort,
                   lsImmutabilityNote));
            }
            

            return schemes.ToArray();
        }

        string ICloudDestinationBase.ContainerName
        {
            get { return _containerName; }
            set { _containerName = value; }
        }

        /// <summary>
        /// Setting the context recomputes the retry fields at once, so providers created afterwards
        /// use the new profile.
        /// </summary>
        public WelmeVio.CloudDirectories.OptionsContext Context
        {
            get { return _context; }
            set
            {
                _context = value;
                UpdateRetrierConfiguration();
            }
        }

        bool ICloudDestinationBase.SupportsCustomURL
        {
            get { return GetSupportsCustomURL(); }
        }

        bool ICloudDestinationBase.IsVersioningForced
        {
            get { return GetVersioningForced(); }
        }

        /// <summary>
        /// Each of the following properties forwards to a protected virtual whose base version
        /// reports the feature as unsupported or returns an empty value.
        /// </summary>
        public bool IsPeriodCharNotSupported
        {
            get { return GetPeriodCharNotSupported(); }
        }

        /// <summary>
        /// Reads and writes go through GetURL and SetURL; in this base class the getter returns ""
        /// and the setter discards the value.
        /// </summary>
        public string URL
        {
            get { return GetURL(); }
            set { SetURL(value); }
        }

        bool ICloudDestinationBase.SupportsURLTemplate
        {
            get { return GetSupportsURLTemplate(); }
        }

        string ICloudDestinationBase.URLTemplate
        {
            get { return GetURLTemplate(); }
        }

        bool ICloudDestinationBase.SupportsRegions
        {
            get { return GetSupportsRegions(); }
        }

        string ICloudDestinationBase.Region
        {
            get { return GetRegion(); }
            set { SetRegion(value); }
        }

        IEnumerable<CloudRegion> ICloudDestinationBase.Regions
        {
            get { return GetRegions(); }
        }

        bool ICloudDestinationBase.SupportsDefaultRegion
        {
            get { return GetSupportsDefaultRegion(); }
        }

        CloudRegion ICloudDestinationBase.DefaultRegion
        {
            get { return GetDefaultRegion(); }
        }

        bool ICloudDestinationBase.SupportsIgnoreSslWarnings
        {
            get { return GetSupportsIgnoreSslWarnings(); }
        }

        bool ICloudDestinationBase.IgnoreSslWarnings
        {
            get { return GetIgnoreSslWarnings(); }
            set { SetIgnoreSslWarnings(value); }
        }

        bool ICloudDestinationBase.ShowBackupDestinationNote
        {
            get { return GetShowBackupDestinationNote(); }
            set { SetShowBackupDestinationNote(value); }
        }

        string ICloudDestinationBase.BackupDestinationNote
        {
            get { return GetBackupDestinationNote(); }
            set { SetBackupDestinationNote(value); }
        }

        /// <summary>
        /// Delegates to CloudContainerNameValidator with its second argument false; derived
        /// destinations can impose their own naming rules.
        /// </summary>
        public virtual bool ValidateContainerName(string containerName, out string errorDetails)
        {
            return new CloudContainerNameValidator().Validate(containerName, false, out errorDetails);
        }

        #endregion


        /// <summary>
        /// Convenience overload with no limiter; forwards to the three-argument explicit
        /// implementation.
        /// </summary>
        Task<ICloudFileContainerAsync> ICloudDestinationBase.CreateContainer(
            bool enableRetry,
            CancellationToken cancellationToken)
        {
            return ((ICloudDestinationBase) this).CreateContainer(enableRetry, null, cancellationToken);
        }

        /// <summary>
        /// Creates the container on the provider, going through the limiter when settings are given
        /// and through the retrier when enableRetry is true. The debug line logs only whether
        /// limiter settings were passed, not their values.
        /// </summary>
        Task<ICloudFileContainerAsync> ICloudDestinationBase.CreateContainer(
            bool enableRetry,
            CloudLimiterSettings limiterSettings, 
            CancellationToken cancellationToken)
        {
            LoggingHelper.LogDebug(this, string.Format("{0}: '{1}'; {2}: {3}; {4}: {5}", "ContainerName", this.ContainerName,
                "enableRetry", enableRetry, "limiterSettings", (limiterSettings != null)));

            return GetCloudProvider(enableRetry, limiterSettings).CreateContainerAsync(ContainerName, cancellationToken);
        }

        /// <summary>
        /// Convenience overload with no limiter.
        /// </summary>
        public Task<ICloudFileContainerAsync> GetContainer(bool enableRetry, CancellationToken cancellationToken)
        {
            return GetContainer(enableRetry, null, cancellationToken);
        }

        /// <summary>
        /// Looks up the container without creating it. The destination check relies on a null
        /// result to detect a missing container, which is why it uses this call when immutability
        /// is on.
        /// </summary>
        public Task<ICloudFileContainerAsync> GetContainer(
            bool enableRetry,
            CloudLimiterSettings limiterSettings,
            CancellationToken cancellationToken)
        {
            LoggingHelper.LogDebug(this, string.Format("{0}: '{1}'; {2}: {3}; {4}: {5}", "ContainerName", this.ContainerName,
                "enableRetry", enableRetry, "limiterSettings", (limiterSettings != null)));

            return GetCloudProvider(enableRetry, limiterSettings).GetContainerAsync(ContainerName, cancellationToken);
        }

        #region INotifyUIControlChanged implementation

        /// <summary>
        /// Excluded from both serialization and settings so handlers attached by UI pages are not
        /// persisted with the destination.
        /// </summary>
        [NonSerialized, NonSetting]
        private UIControlChangedEventHandler _uiControlChanged;

        /// <summary>
        /// Raised when one settings control changes a value another control on the page shows.
        /// </summary>
        public event UIControlChangedEventHandler UIControlChanged
        {
            add { _uiControlChanged += value; }
            remove { _uiControlChanged -= value; }
        }

        /// <summary>
        /// Raises UIControlChanged with the property name and value; the null-conditional call
        /// makes it a no-op when no handler is attached.
        /// </summary>
        public void FireUIControlChanged(string propertyName, object propertyValue)
        {
            _uiControlChanged?.Invoke(this, new UIControlChangedEventArgs(propertyName, propertyValue));
        }

        #endregion

        #region IEncryptionDestination implementation

        /// <summary>
        /// Encryption is fixed on for every cloud destination; there is no setting to turn it off.
        /// </summary>
        public bool IsEncryptionEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// The password of the container's key, kept encrypted in the destination's settings.
        /// </summary>
        [EncryptedHiddenSetting]
        private string _encryptionPassword = string.Empty;

        public string EncryptionPassword
        {
            get { return _encryptionPassword; }
        }

        /// <summary>
        /// Returns "" for the unreadable (null) case instead of null.
        /// </summary>
        public string EncryptionPasswordOrEmpty
        {
            get { return _encryptionPassword ?? string.Empty; }
        }

        /// <summary>
        /// Stores the password as given; passing null makes IsEncryptionPasswordUnableToBeRead
        /// true, which the destination check reports as a wrong password.
        /// </summary>
        public void SetEncryptionPassword(string password)
        {
            _encryptionPassword = password;
        }

        public bool IsEncryptionPasswordEmpty
        {
            get { return string.IsNullOrEmpty(_encryptionPassword); }
        }

        /// <summary>
        /// A stored password that could not be decrypted on load is left null.
        /// </summary>
        public bool IsEncryptionPasswordUnableToBeRead
        {
            get { return _encryptionPassword == null; }
        }

        /// <summary>
        /// Blocks the caller while the async test runs on the thread pool; retry is disabled and
        /// the call cannot be cancelled. The machine/job key argument is not used.
        /// </summary>
        public bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey)
        {
            var cancellationToken = CancellationToken.None;
            return Task.Run(() => TestCloudPasswordAsync(passwordToTest, false, cancellationToken)).Result;
        }

        /// <summary>
        /// Returns true when there is nothing to test against: no container yet, or a container
        /// whose key is not initialized. Only an initialized container makes the factory test the
        /// password, so a missing container never rejects a new password.
        /// </summary>
        private async Task<bool> TestCloudPasswordAsync(string passwordToTest, bool enableRetry, CancellationToken cancellationToken)
        {
            var returnValue = false;

            var container = await GetContainer(enableRetry, cancellationToken);
            if(container == null)
            {
                returnValue = true;
            }
            else
            {
                CloudBackupManagerFactory cloudFactory = new CloudBackupManagerFactory();
                var cloudArgs = new CloudRootObjectArgs(container, cancellationToken, this);
                var isContainerInitalized = await cloudFactory.IsContainerInitialized(cloudArgs);
                if(isContainerInitalized == false)
                {
                    returnValue = true; // Skip to let the backup create.
                }
                else
                {
                    returnValue = await cloudFactory.TestPassword(cloudArgs, passwordToTest);
                }
            }
            return returnValue;
        }

        #endregion


        #region ICloudThrottleSettings

        /// <summary>
        /// The four throttle properties read and write the shared CloudThrottleSettings object
        /// directly, which Initialize guarantees is non-null.
        /// </summary>
        public bool UploadSpeedLimitEnabled
        {
            get { return _throttleSettings.UploadSpeedLimitEnabled; }
            set { _throttleSettings.UploadSpeedLimitEnabled = value; }
        }

        public bool DownloadSpeedLimitEnabled
        {
            get { return _throttleSettings.DownloadSpeedLimitEnabled; }
            set { _throttleSettings.DownloadSpeedLimitEnabled = value; }
        }

        public int UploadSpeedLimit_BytesPerSecond
        {
            get { return _throttleSettings.UploadSpeedLimit_BytesPerSecond; }
            set { _throttleSettings.UploadSpeedLimit_BytesPerSecond = value; }
        }

        public int DownloadSpeedLimit_BytesPerSecond
        {
            get { return _throttleSettings.DownloadSpeedLimit_BytesPerSecond; }
            set { _throttleSettings.DownloadSpeedLimit_BytesPerSecond = value; }
        }

        /// <summary>
        /// Copies throttle values from another source into this destination's throttle object.
        /// </summary>
        public void Assign(ICanGetCloudThrottleSettings otherSettings)
        {
            _throttleSettings.Assign(otherSettings);
        }

        #endregion


        #region ICanChangeBackupEncryptionPassword implementation

        /// <summary>
        /// Runs the change synchronously with no cancellation. An incorrect old password surfaces
        /// as an exception from the async method, while a false result is turned into an
        /// ApplicationException naming the container.
        /// </summary>
        public void ChangeEncryptionPassword(IProgress<int> progress, string baseBackupDir, string oldPassword, string newPassword)
        {
            var cancellationToken = CancellationToken.None;

            bool succeeded = Task.Run(() => ChangeEncryptionPasswordAsync(progress, oldPassword, newPassword, cancellationToken)).Result;
            if(!succeeded)
            {
                throw new ApplicationException(lsEncryptionPasswordChangeFailed.FormatWith(ContainerName));
            }
        }

        /// <summary>
        /// Cloud destinations keep no local files for a password change, so there is nothing to
        /// remove.
        /// </summary>
        public void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir_notUsed)
        {
            //nothing to do here
        }

        /// <summary>
        /// Reports progress 1, then 10 and 20 on the path that actually changes the key, and 100 at
        /// the end; progress must be non-null. A missing or uninitialized container counts as
        /// success, since the first backup will create the key with the new password.
        /// </summary>
        private async Task<bool> ChangeEncryptionPasswordAsync(IProgress<int> progress, string oldPassword, string newPassword, CancellationToken cancellationToken)
        {
            var returnValue = false;
            progress.Report(1);

            var container = await GetContainer(enableRetry: true, cancellationToken: cancellationToken);
            if(container == null)
            {
                returnValue = true;
            }
            else
            {
                CloudBackupManagerFactory cloudFactory = new CloudBackupManagerFactory();
                var cloudArgs = new CloudRootObjectArgs(container, cancellationToken, this);
                var isContainerInitalized = await cloudFactory.IsContainerInitialized(cloudArgs);
                if(isContainerInitalized == false)
                {
                    returnValue = true;// Skip to let the backup create.
                }
                else
                {
                    progress.Report(10);
                    // The old password is verified first so that a wrong one fails with
                    // EncryptionAesInvalidPasswordException before any change is attempted.
                    var testOldPassword = await cloudFactory.TestPassword(cloudArgs, oldPassword);
                    if(!testOldPassword)
                    {
                        throw new EncryptionAesInvalidPasswordException();
                    }

                    progress.Report(20);
                    returnValue = await cloudFactory.ChangePassword(cloudArgs, oldPassword, newPassword);
                }
            }
            progress.Report(100);

            return returnValue;
        }

        /// <summary>
        /// The change is done directly against the container by this destination, not by a separate
        /// executor.
        /// </summary>
        public bool RequiresExecutorToChangeEncryptionPassword
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region BackupDestination overrides

        /// <summary>The destination's picture at the size asked for (up to 32, or larger).</summary>
        public override System.Drawing.Image UI_GetImage(int size)
        {
            // Any size up to 32 gets the 32-pixel settings image; anything larger gets the
            // 48-pixel image.
            return size <= 32 ? WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType32.CloudSettings) : WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType48.CloudCity);
        }

        /// <summary>
        /// Copies only throttle and immutability settings; each Assign receives null when the other
        /// destination lacks the interface, and the immutability Assign ignores null.
        /// </summary>
        public virtual void AssignDestination(BackupDestination anotherDestination)
        {
            Assign(anotherDestination as ICanGetCloudThrottleSettings);

            Assign(anotherDestination as ICanGetCloudImmutabilitySettings);
        }

        #endregion

        #region IBackupDestinationForFileCatalogues

        /// <summary>
        /// The name is computed on first use and cached in logCategory, so each derived destination
        /// logs under its own class name.
        /// </summary>
        public string Category
        {
            get { return logCategory ?? (logCategory = GetType().Name); }
        }

        /// <summary>
        /// Checks that the backup in the summary exists in the container. No container gives
        /// LocationNotPresentOrInaccessible, an uninitialized root gives BackupNotFound, and
        /// otherwise the listed backups are searched for a match. Exceptions from either stage are
        /// logged and reported as LocationNotPresentOrInaccessible with the translated message, so
        /// the method does not throw.
        /// </summary>
        public async Task<BackupPresenceCheckResult> ValidateBackupPresence(WelmeVio.FileCatalogue.BackupManagement.BackupSummary backupSummary)
        {
            BackupPresenceCheckResult result;
            try
            {
                var container = await GetContainer(enableRetry: true, cancellationToken: CancellationToken.None);
                if(container == null)
                {
                    result = BackupPresenceCheckResult.WithCode(BackupPresenceCheckCode.LocationNotPresentOrInaccessible);
                }
                else
                {
                    var containerArgs = new CloudRootObjectArgs(container, CancellationToken.None, this);
                    var isInitalizedRoot = await CloudRootObject.IsInitialized(containerArgs);
                    if(isInitalizedRoot == false)
                    {
                        result = BackupPresenceCheckResult.WithCode(BackupPresenceCheckCode.BackupNotFound);
                    }
                    else
                    {
                        try
                        {
                            var bm = await GetCloudBackupManager(container);
                            var backupIdentifiers = await bm.ListBackups(CancellationToken.None, disableLog: false);
                            // The job sequence comes from the summary's execution key; together
                            // with the summary it builds the identifier compared against each
                            // listed backup using Equals.
                            var machineEx = new ExecutionKey(backupSummary.ExecutionKey);
                            var requiredBi = BackupIdentifierFactory.Create(backupSummary, DateTime.MinValue,
                                machineEx.JobSequence);
                            if(backupIdentifiers.Any(bi => requiredBi.Equals(bi)))
                            {
                                result = BackupPresenceCheckResult.WithCode(BackupPresenceCheckCode.OK);
                            }
                            else
                            {
                                result = BackupPresenceCheckResult.WithCode(BackupPresenceCheckCode.BackupNotFound);
                            }
                        }
                        catch(System.Exception e)
                        {
                            var msg = GetExceptionError(e, ContainerName);

                            LoggingHelper.LogError(e, msg);
                            result = new BackupPresenceCheckResult(BackupPresenceCheckCode.LocationNotPresentOrInaccessible, msg);
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
                var msg = GetExceptionError(e, ContainerName);
                LoggingHelper.LogError(e, msg);
                result = new BackupPresenceCheckResult(BackupPresenceCheckCode.LocationNotPresentOrInaccessible, msg);
            }

            // Logs the outcome of every path, including the error text when there is one.
            LogDebug( $"{result.Code} : '{result.ErrorMessage}'" );

            return result;
        }

        #endregion

        #region ICanGetCloudImmutabilitySettings implementation

        public bool IsImmutabilityEnabled
        {
            get { return _isImmutabilityEnabled; }
            set { _isImmutabilityEnabled = value; }
        }

        /// <summary>
        /// Returns null while immutability is off even if a value is stored. For example, with the
        /// flag false and 30 stored, callers see null; turning the flag back on shows 30 again.
        /// </summary>
        public uint? ImmutabilityRetentionDays
        {
            get
            {
                if (!IsImmutabilityEnabled)
                {
                    return null;
                }

                return _immutabilityRetentionDays;
            }
            set
            {
                _immutabilityRetentionDays = value;
            }
        }

        /// <summary>
        /// Copies through the other side's getters, so a source with immutability off passes null
        /// days and clears the stored value here. A null source leaves both settings unchanged.
        /// </summary>
        public void Assign(ICanGetCloudImmutabilitySettings otherSetting)
        {
            if (otherSetting == null)
            {
                return;
            }

            IsImmutabilityEnabled = otherSetting.IsImmutabilityEnabled;
            ImmutabilityRetentionDays = otherSetting.ImmutabilityRetentionDays;
        }

        #endregion

        /// <summary>
        /// Builds the provider chain inside out: the raw provider, then the limiter when settings
        /// are given, then the retrier when enabled. Retry is therefore outermost, and each retried
        /// attempt passes through the limiter again.
        /// </summary>
        private ICloudFileProviderAsync GetCloudProvider(bool enableRetry, CloudLimiterSettings limiterSettings)
        {
            //Use decorator pattern to wrap the CloudProvider with CloudFileProviderWithRetry 
            var basicCloudProvider = GetCloudProvider();

            //Handle null limiters correctly
            if(limiterSettings != null)
            {
                basicCloudProvider = new CloudFileProviderWithLimiter(basicCloudProvider, limiterSettings);
            }

            //Disable CloudProviderWithRetry and return a base one
            if(!enableRetry)
                return basicCloudProvider;

            // The retry parameters come from the fields last filled by UpdateRetrierConfiguration.
            var cloudProviderWithRetry = new CloudFileProviderWithRetry(
                basicCloudProvider,
                _retryNumTries,
                _retryInitialInterval,
                _retryBackoffMultiplier,
                _retryTimeout);

            return cloudProviderWithRetry;
        }

        /// <summary>
        /// Reset at the start of each destination check and set when reading the lifecycle
        /// configuration throws; the check itself still continues in that case.
        /// </summary>
        public bool IsCheckingLifecycleConfigurationFailed { get; private set; }

        /// <summary>
        /// Visual name of the entity, which differs in implementations
        /// for example "bucket" in case of Amazon, "container" in case of Azure etc.
        /// </summary>
        public virtual string ContainerEntityName
        {
            get { return lsContainerEntityName; }
        }

        /// <summary>
        /// Static translation of an exception into a user message with the destination name; it
        /// does not consult the derived ExtractCloudError.
        /// </summary>
        public static string GetExceptionError(Exception e, string destinationName)
        {
            return CloudException.GetExceptionError(e, destinationName);
        }

        /// <summary>
        /// Can't override GetExceptionError, because it implements an interface's method
        /// </summary>
        public string GetExceptionErrorEx(Exception e, string destinationName)
        {
            // Prefers the derived destination's mapped condition, shown as its localized enum
            // text, and falls back to the generic cloud message when no condition is recognised.
            var conditionFromException = ExtractCloudError(e);
            if (conditionFromException != null)
            {
                return LocalizedEnums.ToString(conditionFromException.Value);
            }
            else
            {
                return GetExceptionError(e, destinationName);
            }
        }

        /// <summary>
        /// Exposes the live throttle object, not a copy, so changes through it affect this
        /// destination.
        /// </summary>
        public ICloudThrottleSettings CloudThrottleSettings
        {
            get { return _throttleSettings; }
        }

        public bool SupportsCloudImmutabilitySettings
        {
            get
            {
                // Cloud daily scheduling schema allows to edit immutability checkbox
                // Any other scheduling schema shouldn't allow it, unless feature is already enabled
                return BackupScheme is CloudDaily || IsImmutabilityEnabled;
            }
        }

        /// <summary>
        /// Public wrapper that goes through the explicit interface implementation, so both names
        /// read and write the same _containerName field.
        /// </summary>
        public string ContainerName
        {
            get { return ThisCloudDestinationBase.ContainerName; }
            set { ThisCloudDestinationBase.ContainerName = value; }
        }

        protected ICloudDestinationBase ThisCloudDestinationBase
        {
            get { return this; }
        }

        /// <summary>
        /// Runs after construction or deserialization. Throttle settings are taken from the global
        /// defaults only when none are present, the actions object is recreated, and the retry
        /// fields are recomputed for the current context.
        /// </summary>
        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);

            if (_throttleSettings == null)
            {
                _throttleSettings = WelmeVio.BA.CloudCity.Destinations.CloudThrottleSettings.CreateFromGlobalSettings();
            }

            myActions = new CActions(this);
            UpdateRetrierConfiguration();
        }

        /// <summary>
        /// Resets the retry fields to 10 tries, 500 ms initial interval and multiplier 2, then
        /// chooses a profile name by context. For Restore the name becomes
        /// CloudDestinationBaseRetryForRestore with a 10-minute timeout; for Backup or Destination
        /// it becomes CloudDestinationBaseRetryForBackup with a zero timeout.
        /// </summary>
        protected void UpdateRetrierConfiguration()
        {
            // default settings
            _retryNumTries = 10;
            _retryInitialInterval = TimeSpan.FromMilliseconds(500);
            _retryBackoffMultiplier = 2;

            string configProfileName = "CloudDestinationBaseRetry";

            switch (_context)
            {
                case WelmeVio.CloudDirectories.OptionsContext.Restore:
                    configProfileName += "ForRestore";
                    _retryTimeout = TimeSpan.FromMinutes(10);
                    break;

                case WelmeVio.CloudDirectories.OptionsContext.Backup:
                case WelmeVio.CloudDirectories.OptionsContext.Destination:
                    configProfileName += "ForBackup";
                    _retryTimeout = TimeSpan.FromMinutes(0);
                    break;
            }

            // The four fields are passed by ref so the named configuration profile can replace any
            // of the defaults just set.
            Retrier.GetRetrierConfiguration(
                configProfileName,
                ref _retryNumTries,
                ref _retryInitialInterval,
                ref _retryBackoffMultiplier,
                ref _retryTimeout);
        }


        #region virtual functions

        /// <summary>
        /// The base versions below describe a destination with no custom URL, no versioning rule,
        /// no regions, no SSL option and no note; setters discard their values until a derived
        /// class overrides them.
        /// </summary>
        protected virtual bool GetSupportsCustomURL()
        {
            return false;
        }

        protected virtual bool GetVersioningForced()
        {
            return false;
        }

        protected virtual bool GetPeriodCharNotSupported()
        {
            return false;
        }

        protected virtual string GetURL()
        {
            return "";
        }

        protected virtual void SetURL(string value)
        {
        }

        protected virtual bool GetSupportsURLTemplate()
        {
            return false;
        }

        protected virtual string GetURLTemplate()
        {
            return "";
        }

        protected virtual void SetURLTemplate(string value)
        {
        }

        protected virtual bool GetSupportsRegions()
        {
            return false;
        }

        protected virtual string GetRegion()
        {
            return "";
        }

        protected virtual void SetRegion(string value)
        {
        }

        /// <summary>
        /// No regions by default; the explicit ICloudDestinationBase.Regions property returns this
        /// empty sequence.
        /// </summary>
        protected virtual IEnumerable<CloudRegion> GetRegions()
        {
            return Enumerable.Empty<CloudRegion>();
        }

        protected virtual bool GetSupportsDefaultRegion()
        {
            return false;
        }

        /// <summary>
        /// CloudRegion.Empty stands for no default region.
        /// </summary>
        protected virtual CloudRegion GetDefaultRegion()
        {
            return CloudRegion.Empty;
        }

        protected virtual bool GetSupportsIgnoreSslWarnings()
        {
            return false;
        }

        protected virtual bool GetIgnoreSslWarnings()
        {
            return false;
        }

        protected virtual void SetIgnoreSslWarnings(bool value)
        {
        }

        protected virtual bool GetShowBackupDestinationNote()
        {
            return false;
        }

        protected virtual void SetShowBackupDestinationNote(bool value)
        {
        }
        protected virtual string GetBackupDestinationNote()
        {
            return "";
        }

        protected virtual void SetBackupDestinationNote(string value)
        {
        }

        /// <summary>
        /// Rebuilds the URL from the template by substituting the region for {0}; for example a
        /// template "{0}.storage" with region "west" gives "west.storage". Nothing happens when
        /// templates are not supported.
        /// </summary>
        protected virtual void UpdateURL()
        {
            if (ThisCloudDestinationBase.SupportsURLTemplate)
            {
                ThisCloudDestinationBase.URL =
                    ThisCloudDestinationBase.URLTemplate.FormatWith(ThisCloudDestinationBase.Region);
            }
        }

        #endregion

        /// <summary>
        /// Finds an existing container for discovery without creating one. Each step is limited to
        /// CONNECTION_TIMEOUT_SECONDS, a null container is turned into the not-found exception, and
        /// CheckContainerOnDiscovery must pass before the container is returned.
        /// </summary>
        public async Task<ICloudFileContainerAsync> GetExistingContainerAsync(bool enableRetry, CancellationToken cancellationToken)
        {
            var container = await GetContainer(enableRetry, cancellationToken)
                .AwaitForOrThrow(TimeSpan.FromSeconds(CONNECTION_TIMEOUT_SECONDS), string.Format(lsConnectionTimeoutError, ContainerName));
            if (container == null)
            {
                throw new Exception(lsContainerNotFound.FormatWith(ContainerName));
            }

            await CheckContainerOnDiscovery(container, cancellationToken).AwaitForOrThrow(TimeSpan.FromSeconds(CONNECTION_TIMEOUT_SECONDS), string.Format(lsConnectionTimeoutError, ContainerName));

            return container;
        }

        /// <summary>
        /// Discovery entry point: opens the existing container with retry enabled and then builds a
        /// backup manager for it, each step under its own timeout.
        /// </summary>
        public async Task<ICloudBackupManager> GetCloudBackupManagerForDiscovery()
        {
            var container = await GetExistingContainerAsync(true, CancellationToken.None);
            return await GetCloudBackupManager(container)
                .AwaitForOrThrow(TimeSpan.FromSeconds(CONNECTION_TIMEOUT_SECONDS), string.Format(lsConnectionTimeoutError, ContainerName));
        }

        /// <summary>
        /// Reads the object lock status without changing it and sets IsImmutabilityEnabled from it
        /// as a side effect, then requires an initialized root object. Any failure during these
        /// calls is rethrown with the translated message, and a missing root gives the key-file
        /// error.
        /// </summary>
        private async Task<Unit> CheckContainerOnDiscovery(ICloudFileContainerAsync container, CancellationToken cancellationToken)
        {
            var found = false;
            try
            {
                // For some reasons container reads state of backup container Azure immutability (retention) policy. 
                // If State is unlocked - it reports, that Immutability (ObjectLock) is NOT supported by backup destination, but in fact it actually configured
                // Because immutability policy (retention policy) can be activated but not locked - https://docs.microsoft.com/en-us/rest/api/storageservices/set-blob-immutability-policy#Request_Body
                var status = await container.CheckObjectLockConfiguration(cancellationToken, null, readOnly: true);

                IsImmutabilityEnabled = !status.IsNotConfigured(); // Should not be obsolete like CloudContainerMigrationSession.AssertObjectLockSupport

                var isInitalized = await CloudRootObject.IsInitialized(new CloudRootObjectArgs(container, cancellationToken, this));

                found = isInitalized;
            }
            catch(Exception e)
            {
                throw new Exception(GetExceptionErrorEx(e, ContainerName), e);
            }

            if (!found)
            {
                throw new Exception(CloudBackupManagerFactory.lsErrorLocatingKeyFileAtDestination);
            }

            return Unit.Instance;
        }

        /// <summary>
        /// Opens the container with the stored password in the Backup context. An empty Maybe is
        /// reported as an incorrect password naming the container, so callers either get a manager
        /// or an exception.
        /// </summary>
        public async Task<ICloudBackupManager> GetCloudBackupManager(ICloudFileContainerAsync container)
        {
            var mayBeCloudBackupManager = await new CloudBackupManagerFactory()
                .CreateBackupManager(container, EncryptionPassword, new Options(OptionsContext.Backup, false, false), null, false, CancellationToken.None, new CloudSettings(), this);

            if(mayBeCloudBackupManager.HasValue == false)
            {
                throw new Exception(string.Format(lsIncorrectEncryptionPass, ContainerName));
            }

            return mayBeCloudBackupManager.FromMaybe(null);
        }

        /// <summary>
        /// Two destinations are equal only when they have the same runtime type, container name,
        /// region, URL and SSL-warning support; password, throttle and immutability settings do not
        /// take part.
        /// </summary>
        public virtual bool DestinationEquals(object obj)
        {
            if(obj == null || obj.GetType() != GetType())
                return false;
            if(!(obj is CloudDestinationBase other))
                return false;

            if(ContainerName != other.ContainerName)
                return false;
            if(GetRegion() != other.GetRegion())
                return false;
            if(GetURL() != other.GetURL())
                return false;
            if(GetSupportsIgnoreSslWarnings() != other.GetSupportsIgnoreSslWarnings())
                return false;

            return true;
        }

        #region CActions

        /// <summary>
        /// Destination actions for cloud destinations; it keeps a reference to the owning
        /// destination so the check can read and update its state.
        /// </summary>
        [Serializable]
        internal class CActions : WelmeVio.BA.BackupDestinations.DestinationActions
        {
            CloudDestinationBase dest;

            internal CActions(CloudDestinationBase dest) : base(dest)
            {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage
            {
                get { return true; }
            }

            /// <summary>
            /// Media usage is always shown as a restore-points section; the medium, byte count and
            /// engine arguments are not used.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine, BackupEngine engine)
            {
                return new CloudRestorePointsSection();
            }

            public override bool SupportsDestinationCheck
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Blocks until the async check completes on the thread pool. The check's token is also
            /// given to Task.Run, so a token already cancelled stops the check before it starts and
            /// Wait throws.
            /// </summary>
            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                if (checkArgs == null)
                {
                    throw new ArgumentNullException("checkArgs");
                }

                // Cleared before every run so the flag reflects only the lifecycle read in this
                // check.
                dest.IsCheckingLifecycleConfigurationFailed = false;

                DestinationCheckSection report = null;

                Task.Run(async () =>
                {
                    report = await DestinationCheckAsync(checkArgs, checkArgs.CancellationToken);
                }, checkArgs.CancellationToken).Wait();

                return report;
            }

            /// <summary>
            /// Records a problem at UltraCritical severity under this action's category; errors
            /// defaults to no detail text.
            /// </summary>
            void AddUltraCriticalBackupCondition(DestinationCheckSection report, BackupConditionEnum backupCondition, string errors = "")
            {
                report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, backupCondition, errors, this.Category));
            }

            /// <summary>
            /// Picks the condition in order: the one passed in, then the destination's mapping of
            /// the exception, then CLOUD_CITY_UNEXPECTED_CONTAINER_VALIDATION_EXCEPTION. The
            /// message always comes from the static GetExceptionError.
            /// </summary>
            void AddCloudDestinationExceptionError(
                DestinationCheckSection report, 
                Exception e, 
                BackupConditionEnum? cloudCondition = null)
            {
                if (!cloudCondition.HasValue)
                {
                    cloudCondition = dest.ExtractCloudError(e);
                }
                
                var msg = GetExceptionError(e, dest.ContainerName);
                AddUltraCriticalBackupCondition(report, cloudCondition != null 
                    ? cloudCondition.Value 
                    : BackupConditionEnum.CLOUD_CITY_UNEXPECTED_CONTAINER_VALIDATION_EXCEPTION, msg);
            }

            /// <summary>
            /// Each stage below runs only while ok is still true; once it turns false, later stages
            /// are skipped and the report ends as unsuccessful.
            /// </summary>
            async Task<DestinationCheckSection> DestinationCheckAsync(DestinationCheckArgs checkArgs, CancellationToken cancellationToken)
            {
                //Get one of the containers that match the destination description. The name appearing in the dest description is not the actual name of the container. 
                //The actual name of the container is stored as a property in the mBaseDir.  This name is a string that is windows compatible DNS compatible.  
                //Azure (currently) prohibits the underscore ('_') as a valid container name character despite its length being < 64.  As a result, we need to handle all this the cloud city backup destination. 
                UpdateProgressForPAN(20, lsCheckingDestination, checkArgs.CheckMode);

                var report = new DestinationCheckSection()
                {
                    Status = BackupReporting.BackupReportStatus.Success
                };

                // A stored password that could not be read fails the check at once as a wrong
                // password.
                var ok = !dest.IsEncryptionPasswordUnableToBeRead;
                if(!ok)
                    AddUltraCriticalBackupCondition(report, BackupConditionEnum.CLOUD_CITY_WRONG_PASSWORD);

                #region Immutability

                if (ok)
                {
                    if (dest.IsImmutabilityEnabled)
                    {
                        // The license requirement for immutability is skipped when the file
                        // catalogue check flag is set in CheckMode; otherwise a missing trial,
                        // beta or subscription adds a Critical condition and stops the check.
                        if (((checkArgs.CheckMode & DestinationCheckMode.FileCatalogueChecks) != DestinationCheckMode.FileCatalogueChecks)
                            && !BAProductManager.GetInstance().HasBackupCareTrialOrBetaOrSubscription(false))
                        {
                            report.AddCondition(new BackupCondition(
                                BackupConditionSeverity.Critical,
                                BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_UNLICENSED,
                                string.Empty, Category));
                            ok = false;
                        }
                    }
                }
                #endregion

                // Container access uses enableRetry false, so a check fails fast instead of
                // waiting through the retry profile.
                ICloudFileContainerAsync container = null;
                if (ok)
                {
                    try
                    {
                        // GetContainer doesn't find containers that do not exist.  We use this to deduce when a container does not exist.  
                        // We have to use this for now until we have lazily cached CloudStorageAccounts or potentially move this into a delayed instantiation when the ITextReaderWriter is created and we try to read the encrytpion password from the container 

                        if (dest.IsImmutabilityEnabled)
                        {
                            // If the immutability is enabled, we are not allowed to create the container by ourselves.
                        
                            container = await dest.GetContainer(
                                enableRetry: false, 
                                cancellationToken: cancellationToken);

                            // With immutability on, a null container means the container does not
                            // exist, and this check will not create it.
                            if (container == null)
                            {
                                ok = false;
                                AddUltraCriticalBackupCondition(report, BackupConditionEnum.CLOUD_CITY_COULD_NOT_GET_IMMUTABLE_CONTAINER);
                            }
                        }
                        else
                        {
                            // With immutability off the container is created when missing, so a
                            // new destination passes this step.
                            container = await ((ICloudDestinationBase)dest).CreateContainer(
                                enableRetry: false, 
                                cancellationToken: cancellationToken);
                        }
                    }
                    catch(Exception e)
                    {
                        ok = false;
                        AddCloudDestinationExceptionError(report, e);
                    }
                }

                #region ObjectLock check

                // CAUTION: For S3 this check is performed via bucket configuration according to documentation: https://docs.aws.amazon.com/AmazonS3/latest/dev/object-lock-managing.html#object-lock-managing-permissions
                //          And this check should succeeds even if bucket has no objects in it.
                //          Azure returns NOT_CONFIGURED. It means that blob is NOT configurered for immutable store or doesn't contain immutable blob yet
                //          GCP re-uses this method for bucket retentionPeriod analysis, not more.

                var checkStatus = ObjectLockCheckStatus.NotConfigured;
                // This runs only when a container was obtained; when ok is false here, container
                // may still be null and checkStatus stays NotConfigured.
                if(ok)
                {
                    try
                    {
                        // The retention days sent are null when immutability is off, because the
                        // ImmutabilityRetentionDays getter hides the stored value.
                        checkStatus = await container.CheckObjectLockConfiguration(cancellationToken, dest?.ImmutabilityRetentionDays, readOnly: true);
                        if(checkStatus == ObjectLockCheckStatus.ConfiguredWithoutRetention)
                        {
                            report.AddCondition(new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_IS_CONFIGURED_WITHOUT_RETENTION_DAYS, string.Empty, Category ));
                        }
                        else if(checkStatus == ObjectLockCheckStatus.ConfiguredContainerLevel)
                        {
                            report.AddCondition(new BackupCondition( BackupConditionSeverity.Critical, BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATION_CANT_BE_DETERMINED, string.Empty, Category ));
                        }

                        // Any condition added so far at Warning level or above stops the later
                        // steps; the report starts as Success and AddCondition raises its Status.
                        ok = report.Status < BackupReporting.BackupReportStatus.MajorWarnings;
                    }
                    catch(Exception e)
                    {
                        // The log message is the condition name itself.
                        LoggingHelper.LogError(e, "CLOUD_CITY_IMMUTABILITY_CONFIGURATION_CANT_BE_DETERMINED");
                        // By default a failed object-lock query fails the check; the
                        // CCIgnoreCheckObjectLockConfigurationError registry value lets the check
                        // go on with checkStatus still NotConfigured.
                        if(!ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCIgnoreCheckObjectLockConfigurationError", false))
                        {
                            ok = false;
                            var condition = dest.ExtractCloudError(e);
                            if(condition == null)
                                condition = BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATION_CANT_BE_DETERMINED;
                            AddCloudDestinationExceptionError(report, e, condition);

                        }
                    }

                    // A lifecycle rule that does not match only adds Information, and a failure to
                    // read it is logged and recorded in IsCheckingLifecycleConfigurationFailed
                    // without stopping the check.
                    try
                    {
                        var isApplied = await container.CheckLifecycleConfiguration(cancellationToken);
                        if(isApplied == false)
                            report.AddCondition(new BackupCondition(
                                BackupConditionSeverity.Information, 
                                BackupConditionEnum.CLOUD_CITY_INCOMPATIBLE_CONTAINER_LIFECYCLE_CONFIGURATION, 
                                string.Empty, Category));
                    }
                    catch(Exception e)
                    {
                        LoggingHelper.LogError(e, "");
                        dest.IsCheckingLifecycleConfigurationFailed = true;
                    }
                }
                // !!! For now we are checking cloud immutability settings only during backup process.
                // File Catalogue doesn't really validates, if immutability is turned on - it only validates, that containers exist
                // That's why - if immutability is enabled for destination, but Filecatalogue has never
                // previously backed up data - then - it will be seen as migration case.
                #endregion

                //Don't give this constructor just the location, because it might attempt to initialize the BackupManager without
                //creating the mob and rtDirs.
                var cloudArgs = new CloudRootObjectArgs(container, cancellationToken, dest);

                // Whether the container already holds encryption key data; it decides later
                // whether the password and job-ownership tests run.
                var containerInitialized = false;
                if (ok)
                {
                    try
                    {
                        containerInitialized = await new CloudBackupManagerFactory()
                            .IsContainerInitialized(cloudArgs);
                    }
                    catch (Exception e)
                    {
                        ok = false;
                        AddCloudDestinationExceptionError(report, e);
                    }
                }

                var rootFound = false;
                if(ok)
                {
                    try
                    {
                        // Whether the container has the root object that marks earlier backups.
                        rootFound = await CloudRootObject.HasRootObject(cloudArgs);
                    }
                    catch(Exception e)
                    {
                        LoggingHelper.LogError(e, "");
                        ok = false;
                        AddCloudDestinationExceptionError(report, e);
                    }
                }

                var chunksFolderFound = false;
                if(ok)
                {
                    try
                    {
                        // The chunks prefix counts as found when it is not empty. With
                        // immutability on, object versions are listed as well when the service has
                        // them, so chunks kept only as older versions still count.
                        chunksFolderFound = !await CloudHelper.IsFolderEmptyAsync(CloudProperties.ChunksPrefix, container, cancellationToken, ICanGetCloudImmutabilitySettingsExtensions.IsImmutabilityEnabled(dest) ? ListObjectsAsyncKind.ListVersionsIfPresent : ListObjectsAsyncKind.Default);
                    }
                    catch(Exception e)
                    {
                        LoggingHelper.LogError(e, "");
                        ok = false;
                        AddCloudDestinationExceptionError(report, e);
                    }
                }

                #region Invalid container state

                if(ok)
                {
                    // Worked cases: root present with no chunks is invalid but only logged; chunks
                    // with no root, or a root without initialized key data, add the invalid-state
                    // condition unless CCAllowContainersWithInvalidState is set in the registry.
                    var rootWithoutChunks = rootFound && !chunksFolderFound;
                    var invalidContainerState = rootWithoutChunks
                         || (!rootFound && chunksFolderFound)
                         || (rootFound && !containerInitialized);

                    if(invalidContainerState)
                    {
                        LogDebug( $"Invalid container state - ROOT: {rootFound}; CHUNKS: {chunksFolderFound}; CRYPT: {containerInitialized}" );

                        if(!rootWithoutChunks && !ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCAllowContainersWithInvalidState", false))
                        {
                            ok = false;
                            AddUltraCriticalBackupCondition(report, BackupConditionEnum.CLOUD_CITY_CONTAINER_IS_IN_INVALID_STATE);
                        }
                    }
                }

                // Read only when a root exists; a root in the new format requires immutability to
                // be on locally, otherwise the local settings are reported as mismatched.
                var rootNewFormat = false;
                if(ok && rootFound)
                {
                    try
                    {
                        rootNewFormat = await CloudRootObject.IsRootNewFormat(cloudArgs);
                        if(rootNewFormat && !dest.IsImmutabilityEnabled)
                        {
                            ok = false;
                            AddUltraCriticalBackupCondition(report, BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_LOCAL);
                        }
                    }
                    catch(Exception e)
                    {
                        LoggingHelper.LogError(e, "");
                        ok = false;
                        AddCloudDestinationExceptionError(report, e);
                    }
                }
                #endregion

                #region Immutability related warnings

                // Here we have to validate different immutability-related errors and provide feedback, if something is broken with immutability settings for this destination
                if(ok)
                {
                    // NotConfigured variants with immutability on are Critical:
                    // NotConfiguredAccessDenied is reported as an unsupported old-format upgrade
                    // and any other variant as a cloud-side mismatch. With immutability off no
                    // condition is added in this branch.
                    if(checkStatus.IsNotConfigured())
                    {
                        if(dest.IsImmutabilityEnabled)
                        {
                            report.AddCondition(new BackupCondition(
                                BackupConditionSeverity.Critical,
                                checkStatus == ObjectLockCheckStatus.NotConfiguredAccessDenied
                                    ? BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_OLD_FORMAT_UPGRADE_NOT_SUPPORTED
                                    : BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_CLOUD,
                                string.Empty, Category));
                        }
                    }
                    else
                    {
                        // Object lock is configured on the container. With immutability on, an
                        // old-format root cannot be upgraded; with no root, a default retention
                        // rule or Compliance mode is reported as a configuration mismatch.
                        if(dest.IsImmutabilityEnabled)
                        {
                            if(rootFound)
                            {
                                if(!rootNewFormat)
                                {
                                    report.AddCondition(new BackupCondition(
                                        BackupConditionSeverity.Critical,
                                        BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_OLD_FORMAT_UPGRADE_NOT_SUPPORTED,
                                        string.Empty, Category));

                                }
                            }
                            else
                            {
                                if(checkStatus == ObjectLockCheckStatus.ConfiguredWithDefault || container.GetObjectLockMode() == ObjectLockMode.Compliance)
                                {
                                    report.AddCondition(new BackupCondition(
                                        BackupConditionSeverity.Critical,
                                        BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATION_MISMATCH,
                                        string.Empty, Category));
                                }
                            }
                        }
                        else
                        {
                            // Lock configured but immutability off locally: an old-format root
                            // only earns a MajorWarning that the container is not fully protected,
                            // while any other layout is a Critical local mismatch.
                            if(rootFound && !rootNewFormat)
                            {
                                report.AddCondition(new BackupCondition(
                                    BackupConditionSeverity.MajorWarning,
                                    BackupConditionEnum.CLOUD_CITY_CONTAINER_IS_NOT_FULLY_PROTECTED,
                                    string.Empty, Category));
                            }
                            else
                            {
                                report.AddCondition(new BackupCondition(
                                    BackupConditionSeverity.Critical,
                                    BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_LOCAL,
                                    string.Empty, Category));
                            }
                        }
                    }

                    // Immutability conditions at Critical or Warning level stop the following
                    // steps, since the status reaches MajorWarnings or worse.
                    ok = report.Status < BackupReporting.BackupReportStatus.MajorWarnings;
                }


                if(ok)
                {
                    // A container-wide default retention rule is reported as not fully protected
                    // whatever the local setting.
                    if(checkStatus == ObjectLockCheckStatus.ConfiguredWithDefault)
                    {
                        report.AddCondition(new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.CLOUD_CITY_CONTAINER_IS_NOT_FULLY_PROTECTED,
                            string.Empty, Category));
                    }
                    // The condition is that of a job with immutability on; with it off a container without object lock is the plain case.
                    else if(dest.IsImmutabilityEnabled && checkStatus == ObjectLockCheckStatus.NotConfigured)
                    {
                        report.AddCondition(new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_CLOUD,
                            string.Empty, Category));
                    }

                    ok = report.Status < BackupReporting.BackupReportStatus.MajorWarnings;
                }
                #endregion

                // A container without key data is new, so there is no password to test and no
                // backups from other jobs to find.
                if(containerInitialized)
                {
                    if(ok)
                    {
                        try
                        {
                            // A false result is reported as a wrong password, and so is an
                            // exception, which also carries all its messages as detail.
                            ok = await new CloudBackupManagerFactory().TestPassword(cloudArgs, dest.EncryptionPassword);
                            if(!ok)
                            {
                                AddUltraCriticalBackupCondition(report, BackupConditionEnum.CLOUD_CITY_WRONG_PASSWORD);
                            }
                        }
                        catch(Exception e)
                        {
                            ok = false;
                            AddUltraCriticalBackupCondition(report, BackupConditionEnum.CLOUD_CITY_WRONG_PASSWORD, e.GetAllMessages());
                        }
                    }

                    if(ok)
                    {
                        //If we are doing a check ahead of time for a backup, we don't want to log anything as before this step,
                        //nothing has ever logged before.
                        try
                        {
                            // When the file catalogue check flag is set, listing the backups is
                            // done with logging turned off.
                            var disableLog = (checkArgs.CheckMode & DestinationCheckMode.FileCatalogueChecks) == DestinationCheckMode.FileCatalogueChecks;
                            ok = await ValidateNoBackupsFromOtherJobsInContainer(
                                checkArgs.MachineNameJobKey?.JobKey,
                                container,
                                report,
                                disableLog);
                        }
                        catch(Exception e)
                        {
                            ok = false;
                            AddCloudDestinationExceptionError(report, e);
                        }
                    }
                }


                // The destination's text is added to the successful or unsuccessful list according
                // to the final ok value.
                if(ok)
                    report.AddSuccessful(dest.ToString());
                else
                    report.AddUnsuccessful(dest.ToString());

                // Progress goes from 20 at the start to 100 here, and only in the modes
                // UpdateProgressForPAN handles.
                UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
                return report;
            }

            /// <summary>
            /// Returns true at once when any of the three registry switches is set. Otherwise it
            /// lists the backups and fails on the first whose JobId differs from jobKey; a null
            /// jobKey therefore matches only backups whose JobId is also null. An empty container
            /// passes.
            /// </summary>
            async Task<bool> ValidateNoBackupsFromOtherJobsInContainer(string jobKey, ICloudFileContainerAsync container, DestinationCheckSection report, bool disableLog = false)
            {
                if (ConfigHelper.RegistryOnly.GetPropertyAsBool( "", "CCIgnoreROOTOnce", false ))
                {
                    return true;
                }

                // If we don't want to validate destinations (not same MobID or JobID)...
                if(ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCDisableContainerValidation", false))
                {
                    return true;
                }

                if (ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCAllowReuseOfContainers", false))
                {
                    return true;
                }

                // Opening the manager uses the stored password and throws on a wrong one; the
                // caller turns such exceptions into a report condition.
                var backupManager = await dest.GetCloudBackupManager(container);
                var backupIdentifiers = await backupManager.ListBackups(CancellationToken.None, disableLog: disableLog);
                foreach(var backupIdentifier in backupIdentifiers)
                {
                    if(backupIdentifier.JobId != jobKey)
                    {
                        // Only the first backup from another job is reported, since the method
                        // returns immediately after adding the condition.
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.CLOUD_CITY_CAN_NOT_REUSE_CONTAINER, string.Empty, this.Category));
                        return false;
                    }
                }

                return true;
            }
        }

        #endregion
    }
}
