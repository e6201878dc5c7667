using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Notifications;
using WelmeVio.Collections;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Where a job writes its backups. A destination names its type and describes itself to the
    /// user; what it can do (check, prepare, report media usage, eject...) is on its Actions.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public abstract class BackupDestination : SettingsBase, IExecutionDictionaryConsumer, ITestConnection, IBackupDestinationForFileCatalogues
    {
        /// <summary>
        /// The capabilities of the engine the destination serves; the schemes it offers are built on them.
        /// </summary>
        [Setting]
        protected EngineCapabilities engineCapabilities;

        /// <summary>
        /// True after GoSmall: the copy kept beside a catalogue holds its place only, not the engine's capabilities.
        /// </summary>
        [Setting]
        private bool isSmall;

        [NonSetting]
        protected DestinationActions myActions;

        [NonSetting]
        private IHowExecuteOptions howToTestOptions;

        /// <summary>
        /// How tests run, kept from HowToTestOptions so a destination read back from its settings still knows.
        /// </summary>
        [Setting]
        private bool isExecuteHidden;
        [Setting]
        private bool isElevatedRightsRequired;
        [Setting]
        private bool isFullUserEnvironmentRequired;

        #region Constructors
        protected BackupDestination(EngineCapabilities engineCapabilities)
            : base()
        {
            this.engineCapabilities = engineCapabilities;
            Initialize(false);
        }

        protected BackupDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Copy: same engine capabilities and test options as the other one, actions of its own.
        /// </summary>
        protected BackupDestination(BackupDestination other)
            : base()
        {
            this.engineCapabilities = other.engineCapabilities;
            this.howToTestOptions = other.howToTestOptions;
            this.isExecuteHidden = other.isExecuteHidden;
            this.isElevatedRightsRequired = other.isElevatedRightsRequired;
            this.isFullUserEnvironmentRequired = other.isFullUserEnvironmentRequired;
            Initialize(false);
        }
        #endregion

        /// <summary>
        /// Runs after construction (false) and after the settings are read back (true); sets the
        /// actions, which subclasses replace with their own.
        /// </summary>
        protected virtual void Initialize(bool deserializing)
        {
            myActions = new DestinationActions(this);
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            Initialize(true);
        }

        #region Properties
        public virtual EngineCapabilities EngineCapabilities
        {
            get { return engineCapabilities; }
            set { engineCapabilities = value; }
        }

        public DestinationActions Actions
        {
            get { return myActions; }
        }

        /// <summary>
        /// How the destination's tests (connection, destination check) are run, e.g. in or out of the service.
        /// </summary>
        public IHowExecuteOptions HowToTestOptions
        {
            get { return howToTestOptions; }
            set
            {
                howToTestOptions = value;
                if (value != null)
                {
                    isExecuteHidden = value.IsExecuteHidden;
                    isElevatedRightsRequired = value.IsElevatedRightsRequired;
                    isFullUserEnvironmentRequired = value.IsFullUserEnvironmentRequired;
                }
            }
        }

        /// <summary>
        /// Per cent of the medium used above which the media usage report warns.
        /// </summary>
        public const uint DefaultMediaUsageWarningThreshold = 90;

        [Setting]
        private uint mediaUsageWarningThreshold = DefaultMediaUsageWarningThreshold;

        public uint MediaUsageWarningThreshold
        {
            get { return mediaUsageWarningThreshold; }
            set { mediaUsageWarningThreshold = value; }
        }

        [Setting]
        private BackupScheme backupScheme;

        /// <summary>
        /// The scheme the job uses on this destination.
        /// </summary>
        public virtual BackupScheme BackupScheme
        {
            get { return backupScheme; }
            set { backupScheme = value; }
        }

        /// <summary>
        /// The folder under a destination's path that image backups (and the instant boot tool
        /// beside them) are kept in.
        /// </summary>
        public const string BackupSubFolder = "PrineRexBackups";

        /// <summary>
        /// A copy of the destination whose path is its BackupSubFolder, where image backups keep
        /// their machine and job folders; the destination itself is left as it is.
        /// </summary>
        public static IBackupDestinationWithDestinationPath GetDestinationWithBackupSubFolder(IBackupDestinationWithDestinationPath destination)
        {
            IBackupDestinationWithDestinationPath withSubFolder = CloneLocal(destination);
            withSubFolder.DestinationPath = System.IO.Path.Combine(destination.DestinationPath, BackupSubFolder);
            return withSubFolder;
        }

        [Setting]
        private Guid destinationId;

        /// <summary>
        /// Names this destination in the backup database; made the first time it is asked for
        /// and kept with the destination's settings from then on.
        /// </summary>
        public Guid DestinationId
        {
            get
            {
                if (destinationId == Guid.Empty)
                    destinationId = Guid.NewGuid();
                return destinationId;
            }
        }

        public abstract DestinationType DestinationType { get; }

        /// <summary>
        /// What the UI tells the destination's kind by: its type, unless a kind of it says more.
        /// </summary>
        public virtual string GetUIId()
        {
            return DestinationType.ToString();
        }

        public virtual string UI_Name
        {
            get { return UI_DescriptionShort; }
        }

        public abstract string UI_DescriptionLong { get; }

        /// <summary>
        /// The detail a backup report shows for the destination: where it holds a path, the path
        /// as shown to the user; else none.
        /// </summary>
        public virtual string UI_Detail
        {
            get { return (this as IBackupDestinationWithDestinationPath)?.DisplayPath ?? string.Empty; }
        }

        public abstract string UI_DescriptionShort { get; }

        /// <summary>
        /// Where the backups go, as shown to the user.
        /// </summary>
        public virtual string UI_BackupLocation
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Jobs that write to the same ConcurrencyPath do not run at once.
        /// </summary>
        public virtual string ConcurrencyPath
        {
            get { return ToString(); }
        }

        /// <summary>
        /// True where the destination needs an add-on bought before it can be used.
        /// </summary>
        public virtual bool UI_RequiresAddonPurchase
        {
            get { return false; }
        }

        /// <summary>
        /// The reminder a portable destination sends to change its medium; none for the others.
        /// </summary>
        public virtual NotificationDefault ReminderTextDefault
        {
            get { return null; }
        }
        #endregion

        #region Media and schemes
        /// <summary>
        /// A medium for testing the destination before any backup has run.
        /// </summary>
        public abstract GenericMedium CreateTestGenericMedium();

        /// <summary>
        /// The schemes this destination supports, the preferred one first.
        /// </summary>
        public virtual BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[0];
        }
        #endregion

        #region Testing
        public bool IsExecuteHidden
        {
            get { return isExecuteHidden; }
        }

        public bool IsElevatedRightsRequired
        {
            get { return isElevatedRightsRequired; }
        }

        public bool IsFullUserEnvironmentRequired
        {
            get { return isFullUserEnvironmentRequired; }
        }

        /// <summary>
        /// Checks the destination as an analysis (progress goes to the saved DestinationAnalyser)
        /// on the medium given, or a test medium; details gets the report as text.
        /// </summary>
        public virtual DestinationCheckSection TestConnection(ref string details, GenericMedium medium, ICanRequestProtectorAccess protectorAccess, IMachineNameJobKey machineNameJobKey)
        {
            if (medium == null)
                medium = CreateTestGenericMedium();
            // A test runs outside any backup, so the mode is the default one.
            DestinationCheckSection result = Actions.DestinationCheck(new DestinationCheckArgs(medium, default(BackupMode), DestinationCheckMode.Analyse, machineNameJobKey));
            details = result.ToPlainText();
            return result;
        }
        #endregion

        /// <summary>
        /// Lets the programs a backup or a destination check runs write to this destination's
        /// folder while the returned accessor lives (dispose it to take the access back). What
        /// went wrong granting it is reported as conditions of the requester's scan section.
        /// </summary>
        public CryptoSafeGuard.ProtectedDestinationAccessor GrantProtectorAccess(ICanRequestProtectorAccess requester, CryptoSafeGuard.ProtectorFilterHandlingPolicy policy)
        {
            List<string> protectedPaths = new List<string>();
            IBackupDestinationWithDestinationPath withPath = this as IBackupDestinationWithDestinationPath;
            if (withPath != null && !string.IsNullOrEmpty(withPath.DestinationPath))
            {
                protectedPaths.Add(withPath.DestinationPath);
            }
            CryptoSafeGuard.ProtectedDestinationAccessor accessor = new CryptoSafeGuard.ProtectedDestinationAccessor(protectedPaths, CryptoSafeGuard.ProtectorAllowedApps.BackupOrDestinationCheck, policy);
            CryptoSafeGuard.ProtectedDestinationAccessorResult result = accessor.GrantAccess();
            if (requester != null && requester.CryptoSafeGuardSection != null)
            {
                foreach (BackupConditionEnum condition in result.Conditions)
                {
                    requester.CryptoSafeGuardSection.AddCachedBackupCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, condition));
                }
            }
            return accessor;
        }

        /// <summary>
        /// Raised when a property an options control shows changes under it.
        /// </summary>
        [field: NonSerialized()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region Variables
        [field: NonSerialized()]
        public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;

        /// <summary>
        /// Asks the job's execution dictionary to replace the variables in the text; with nobody
        /// listening the text stays as it is.
        /// </summary>
        protected string RequestTranslate(string textToTranslate)
        {
            if (TranslateRequested == null)
                return textToTranslate;
            ExecutionDictionaryTranslateRequestedEventArgs e = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, null);
            TranslateRequested(this, e);
            return e.TranslatedText;
        }

        /// <summary>
        /// Replaces the variables in the destination's settings; subclasses set their translated values.
        /// </summary>
        public virtual void DoReplaceVariables()
        {
        }
        #endregion

        #region File catalogues
        public bool AmISmall
        {
            get { return isSmall; }
        }

        public void GoSmall()
        {
            engineCapabilities = null;
            isSmall = true;
        }

        public void GoBig()
        {
            if (engineCapabilities == null)
                engineCapabilities = new EngineCapabilities();
            isSmall = false;
        }

        /// <summary>
        /// The destination that holds the files: this one, unless it decorates another.
        /// </summary>
        /// <summary>
        /// Whether a capability is registered for this destination or for the one it wraps.
        /// </summary>
        public bool ThisOrInnerSupportsCapability<TCapability>() where TCapability : WelmeVio.Core.CapabilitiesManagement.CapabilityBase
        {
            object inner = InnerDestination;
            return WelmeVio.Core.CapabilitiesManagement.CapabilityExtensions.SupportsCapability<TCapability>(this)
                || (inner != null && !ReferenceEquals(inner, this) && WelmeVio.Core.CapabilitiesManagement.CapabilityExtensions.SupportsCapability<TCapability>(inner));
        }

        /// <summary>
        /// Whether the destination is encrypted with a password that can no longer be read here
        /// (false for a destination without encryption).
        /// </summary>
        public bool IsEncryptionPasswordUnableToBeRead
        {
            get
            {
                ISupportsEncryption encryption = this as ISupportsEncryption;
                return encryption != null && encryption.IsEncryptionPasswordUnableToBeRead;
            }
        }

        public virtual IBackupDestinationForFileCatalogues InnerDestination
        {
            get { return this; }
        }

        /// <summary>
        /// The picture of the destination's medium (its scheme's), size pixels high.
        /// </summary>
        public virtual System.Drawing.Image UI_GetImage(int size)
        {
            return WelmeVio.BA.Images.MediaImages.GetImage(BackupScheme.UI_MediaIconEnum, size);
        }

        /// <summary>
        /// Whether the medium can be given another drive letter while it is prepared.
        /// </summary>
        public bool HasChangeableDriveLetter()
        {
            return InnerDestination is IHaveChangeableDriveLetter;
        }

        /// <summary>
        /// True while a restore reaches the backup through this destination: what it changes to
        /// get there (a path, a password) is not saved to the job's settings.
        /// </summary>
        [NonSetting]
        [NonSerialized]
        private bool doNotSaveSettings;

        public bool DoNotSaveSettings
        {
            get { return doNotSaveSettings; }
            set { doNotSaveSettings = value; }
        }

        /// <summary>
        /// The key of the job a Web API request built this destination for (0 for none).
        /// </summary>
        [NonSetting]
        [NonSerialized]
        private int jobId;

        public int JobId
        {
            get { return jobId; }
            set { jobId = value; }
        }

        public override void SaveSettings()
        {
            if (!doNotSaveSettings)
                base.SaveSettings();
        }

        /// <summary>
        /// Sets the password of a destination that encrypts with one; others have none.
        /// </summary>
        public void SetEncryptionPassword(string password)
        {
            ISupportsEncryption encryption = this as ISupportsEncryption;
            if (encryption != null)
                encryption.SetEncryptionPassword(password);
        }

        /// <summary>
        /// A destination whose backups are encrypted takes the password a restore was given and,
        /// where its encrypted files lie in a directory of their own, the backup's directory (read
        /// only then).
        /// </summary>
        public void UpdateEncryptionPasswordAndBackupDirectory(string password, Func<string> backupDirectory)
        {
            WelmeVio.BackupEncryption.Destination.ISupportsBackupEncryption encrypted = this as WelmeVio.BackupEncryption.Destination.ISupportsBackupEncryption;
            if (encrypted == null || !encrypted.IsEncryptionEnabled)
                return;
            encrypted.EncryptionPassword = password;
            WelmeVio.BackupEncryption.Destination.ICanAccessBackupEncryption withDirectory = this as WelmeVio.BackupEncryption.Destination.ICanAccessBackupEncryption;
            if (withDirectory != null)
                withDirectory.UpdateEncryptionBackupDirectory(backupDirectory());
        }

        /// <summary>
        /// Takes from the other destination what this one's kinds take over from another (each
        /// IAssignable&lt;T&gt; it implements, where the other is a T: its password, say).
        /// </summary>
        public void Assign(BackupDestination other)
        {
            foreach (Type assignable in GetType().GetInterfaces())
            {
                if (assignable.IsGenericType && assignable.GetGenericTypeDefinition() == typeof(WelmeVio.Core.IAssignable<>)
                    && assignable.GetGenericArguments()[0].IsInstanceOfType(other))
                    assignable.GetMethod("Assign").Invoke(this, new object[] { other });
            }
        }

        /// <summary>
        /// Before the job is exported to another machine: a password kept under this machine's
        /// key, which no other machine can read, is dropped.
        /// </summary>
        public virtual void PreExportCleanup()
        {
            ISupportsEncryption encryption = this as ISupportsEncryption;
            if (encryption != null && !encryption.IsEncryptionPasswordEmpty)
                encryption.SetEncryptionPassword(string.Empty);
        }

        /// <summary>
        /// A plain destination is replaced whole by the inner destination given.
        /// </summary>
        public virtual IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination)
        {
            return innerDestination;
        }

        /// <summary>
        /// True where the destination's path lies under the temporary folder, as for a share mounted there.
        /// </summary>
        public virtual bool IsMountInTempFolder
        {
            get
            {
                IBackupDestinationWithDestinationPath withPath = this as IBackupDestinationWithDestinationPath;
                if (withPath == null || string.IsNullOrEmpty(withPath.DestinationPath))
                    return false;
                string tempPath = System.IO.Path.GetTempPath().TrimEnd('\\', '/');
                return withPath.DestinationPath.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase);
            }
        }
        #endregion

        #region Reference counting
        [NonSetting]
        [NonSerialized]
        private int refCount;

        /// <summary>
        /// Users of each destination (by MountingPath) over all its instances in this process.
        /// </summary>
        private static readonly Dictionary<string, int> refCountTotals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Names what a mount makes available; mounts of the same thing are counted together.
        /// </summary>
        protected virtual string MountingPath
        {
            get { return ConcurrencyPath; }
        }

        private string RefCountKey
        {
            get { return MountingPath ?? string.Empty; }
        }

        /// <summary>
        /// Counts one more user of this instance (and of the destination it stands for).
        /// </summary>
        public void IncrementRefCount(out int newCount)
        {
            lock (refCountTotals)
            {
                newCount = ++refCount;
                int total;
                refCountTotals.TryGetValue(RefCountKey, out total);
                refCountTotals[RefCountKey] = total + 1;
            }
        }

        /// <summary>
        /// Counts one user less; false where this instance had none.
        /// </summary>
        public bool DecrementRefCount(out int newCount)
        {
            lock (refCountTotals)
            {
                if (refCount == 0)
                {
                    newCount = 0;
                    return false;
                }
                newCount = --refCount;
                int total;
                refCountTotals.TryGetValue(RefCountKey, out total);
                if (total <= 1)
                    refCountTotals.Remove(RefCountKey);
                else
                    refCountTotals[RefCountKey] = total - 1;
                return true;
            }
        }

        /// <summary>
        /// Users of the destination over all instances.
        /// </summary>
        public int GetRefCountTotal()
        {
            lock (refCountTotals)
            {
                int total;
                refCountTotals.TryGetValue(RefCountKey, out total);
                return total;
            }
        }
        #endregion

        #region UI
        protected internal virtual SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            return null;
        }

        protected internal virtual ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            return new ExpandableSettingControl[0];
        }

        /// <summary>
        /// The destination's settings as name and value, for reports and lists.
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
        {
            yield break;
        }
        #endregion
    }
}
