using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using IDesign.Helpers;
using System;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// A backup execution entry.
    /// </summary>
    [Serializable]
    [SettingContext("Variables for schedule information, used in the Insert Variable popup in most areas", "JS_scripts_var.jpg")]
    [ClassSetting(ClassSectionType.Typed)]
    public class BackupInstance : JobInstance, IExecutionDictionaryProvider, IExecutionDictionaryConsumer
    {
        #region Statics and constants
        /// <summary>The string format used to convert this instance to a string. Items: backup label, backup path, backup frequency, backup method, backup mode.</summary>
        [OptionallyLocalizedSettingAttribute]
        [SettingContext("do not translate", "")]
        [LocalizedSettingVerification(5, new string[] { })]
        public static string dsToString = "BackupInstance: backup label {0}, path {1}, frequency {2}, method {3}, mode {4}";

        #region ReplaceableVariable
        /// <summary>The variable which holds the name of the backup job, which is usually a date in the future..</summary>
        [StaticSetting]
        public static string nBackupLabel = "BACKUP_LABEL";

        /// <summary>The variable which holds the path of the backup, and can be altered to allow static backup path.</summary>
        [StaticSetting]
        public static string nBackupPath = "BACKUP_PATH";

        /// <summary>The variable which holds the type of backup to be done, incremental, full or differential.</summary>
        [StaticSetting]
        public static string nBackupType = "BACKUP_TYPE";

        /// <summary>The variable which holds the mode of backup to be done, append or overwrite.</summary>
        [StaticSetting]
        public static string nBackupMode = "BACKUP_MODE";

        /// <summary>The variable which holds the method of backup to be done, full, exclude or source.</summary>
        [StaticSetting]
        public static string nBackupMethod = "BACKUP_METHOD";

        /// <summary>The variable which holds the frequency of backup to be done, hourly, daily, or yearly.</summary>
        [StaticSetting]
        public static string nFrequencyType = "FREQUENCY_TYPE";

        /// <summary>The variable which holds whether this backup requires the change of media between backups.</summary>
        [StaticSetting]
        public static string nIsMediaChange = "IS_MEDIA_CHANGE";

        /// <summary>The variable which holds whether this backup media should be ejected after the backup has completed.</summary>
        [StaticSetting]
        public static string nEjectAfterBackup = "EJECT_AFTER_BACKUP";

        /// <summary>The default label of the replaceable instance of <see cref="nBackupLabel"/></summary>
        [LocalizedSetting]
        private static string dBackupLabel = "Backup label";

        /// <summary>The default label of the replaceable instance of <see cref="nBackupPath"/></summary>
        [LocalizedSetting]
        private static string dBackupPath = "Backup path";

        /// <summary>The default label of the replaceable instance of <see cref="nBackupMode"/></summary>
        [LocalizedSetting]
        private static string dBackupMode = "Backup Mode";

        /// <summary>The default label of the replaceable instance of <see cref="nBackupMethod"/></summary>
        [LocalizedSetting]
        private static string dBackupMethod = "Backup Method";

        /// <summary>The default label of the replaceable instance of <see cref="nFrequencyType"/></summary>
        [LocalizedSetting]
        private static string dFrequencyType = "Frequency Type";

        /// <summary>The default label of the replaceable instance of <see cref="nIsMediaChange"/></summary>
        [LocalizedSetting]
        private static string dIsMediaChange = "Media Change?";

        /// <summary>The default label of the replaceable instance of <see cref="nEjectAfterBackup"/></summary>
        [LocalizedSetting]
        private static string dEjectAfterBackup = "Eject After Backup?";

        /// <summary>The default value of the replaceable instance of <see cref="nBackupLabel"/></summary>
        [LocalizedSetting]
        private static string sBackupLabel = "Monday";

        /// <summary>The default value of the replaceable instance of <see cref="nBackupPath"/></summary>
        [LocalizedSetting]
        private static string sBackupPath = "Monday.bkf";

        /// <summary>The default value of the replaceable instance of <see cref="nBackupMode"/></summary>
        [LocalizedSetting]
        private static string sBackupMode = "Overwrite";

        /// <summary>The default value of the replaceable instance of <see cref="nBackupMethod"/></summary>
        [LocalizedSetting]
        private static string sBackupMethod = "Full";

        /// <summary>The default value of the replaceable instance of <see cref="nFrequencyType"/></summary>
        [LocalizedSetting]
        private static string sFrequencyType = "Weekly";

        /// <summary>The default value of the replaceable instance of <see cref="nIsMediaChange"/></summary>
        [LocalizedSetting]
        private static string sIsMediaChange = "false";

        /// <summary>The default value of the replaceable instance of <see cref="nEjectAfterBackup"/></summary>
        [LocalizedSetting]
        private static string sEjectAfterBackup = "true";

        /// <summary>Obsolete.</summary>
        [ObsoleteStaticSetting]
        private static string dMediaLabel = "Media label";

        /// <summary>Obsolete.</summary>
        [ObsoleteStaticSetting]
        private static string dBackupType = "Backup Type";

        /// <summary>Obsolete.</summary>
        [ObsoleteStaticSetting]
        private static string sMediaLabel = "Tuesdays Backup";

        /// <summary>Obsolete.</summary>
        [ObsoleteStaticSetting]
        private static string sBackupType = "Full Backup";
        #endregion
        #endregion

        /// <summary>
        /// If this is an instance for the execution dictionary then it needs to use different validations.
        /// </summary>
        [NonSetting]
        protected bool isExecutionDictionaryInstance;

        #region Members
        /// <summary>
        /// The label may contain variables, which are expanded only when it is read through
        /// BackupLabel.
        /// </summary>
        [Setting]
        private string backupLabel;
        [Setting]
        private string backupPath;
        [Setting]
        private BackupMethod method;
        [Setting]
        private BackupMode mode;
        [Setting]
        private FrequencyType frequencyType;
        [Setting]
        private bool isMediaChange;
        [Setting]
        private bool ejectAfterBackup;
        [Setting]
        private bool mediumNeedsPreparation;

        [Setting]
        private BackupExecutionType backupExecutionType;
        [Setting]
        private BackupEngineType embeddedEngineType;
        [Setting]
        private ReportAction reportAction;

        /// <summary>
        /// The <see cref="GenericMedium"/> which has been asigned to this backup instance.
        /// </summary>
        [Setting]
        public GenericMedium LinkedGenericMedium;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a user friendly name for backups done of this instance.
        /// </summary>
        /// <value>The backup label.</value>
        public string BackupLabel
        {
            get
            {
                // The label's own variable is passed as a key to ignore, which keeps a label from
                // expanding into itself.
                string translated = this.RequestTranslate(backupLabel, new string[] { BackupInstance.nBackupLabel });

                return translated;
            }
            set
            {
                // Returns without raising the change event when the value is unchanged, so
                // listeners only hear real changes.
                if (backupLabel == value) return;

                backupLabel = value;

                this.OnBackupLabelChanged();
            }
        }

        /// <summary>Gets/sets the path, relative to the backup device/location, where this backup will be done. Must exist.</summary>
        /// <value>The path, relative to the backup device.</value>
        public string BackupPath
        {
            get
            {
                // The path's own variable is ignored while expanding, then the result is
                // sanitised, so a read can differ from what was set.
                string translated = this.RequestTranslate(backupPath, new string[] { BackupInstance.nBackupPath });

                return PathHandler.SanitizePath(translated);
            }
            set
            {
                if (backupPath == value) return;

                backupPath = value;

                this.OnBackupPathChanged();
            }
        }

        /// <summary>Gets/sets which <see cref="BackupMethod"/> to do.</summary>
        /// <value>The method of this backup.</value>
        public BackupMethod Method
        {
            get { return method; }
            set
            {
                if (method == value) return;

                method = value;

                OnBackupMethodChanged();
            }
        }

        /// <summary>Gets/sets which <see cref="BackupMode"/> to do.</summary>
        /// <value>The mode of this backup.</value>
        public BackupMode Mode
        {
            get { return mode; }
            set
            {
                if (mode == value) return;

                mode = value;

                OnBackupModeChanged();
            }
        }

        /// <summary>Gets/sets how often this backup occurs (e.g. daily, yearly, etc.)</summary>
        /// <value>The frequency which this backup occurs.</value>
        public FrequencyType FrequencyType
        {
            get { return frequencyType; }
            set
            {
                if (frequencyType == value) return;

                frequencyType = value;

                OnFrequencyTypeChanged();
            }
        }

        /// <summary>Gets/sets whether this backup occurrence requires a succesful media change. Only applies to portable media.</summary>
        /// <value><b>true</b> if this backup requires a succesful media change, <b>false</b> if not.</value>
        public bool IsMediaChange
        {
            // Reads false whenever the linked medium is not portable or is null, whatever was
            // stored.
            get { return (LinkedGenericMedium is PortableMedium) && isMediaChange; }
            set
            {
                if (isMediaChange == value) return;

                isMediaChange = value;

                OnIsMediaChangeChanged();
            }
        }

        /// <summary>Gets/sets whether the media needs to be ejected after a backup has completed. Only applies to portable media.</summary>
        /// <value><b>true</b> if this backup requires a media ejection, <b>false</b> if not.</value>
        public virtual bool EjectAfterBackup
        {
            // Like IsMediaChange, reads false unless the linked medium is portable.
            get { return (LinkedGenericMedium is PortableMedium) && ejectAfterBackup; }
            set
            {
                if (ejectAfterBackup == value) return;

                ejectAfterBackup = value;

                OnEjectAfterBackupChanged();
            }
        }

        /// <summary>
        /// Does the media need to be prepared before this backup?
        /// </summary>
        public bool MediumNeedsPreparation
        {
            get { return mediumNeedsPreparation; }
            set { mediumNeedsPreparation = value; }
        }

        /// <summary>
        /// What should happen after this backup's success/completion?
        /// </summary> 
        public ReportAction ReportAction
        {
            get { return reportAction; }
            set { reportAction = value; }
        }

        /// <summary>
        /// If the execution is done via an embedded engine, what type of embedded engine is used?
        /// </summary>
        public BackupEngineType EmbeddedEngineType
        {
            get { return embeddedEngineType; }
            set { embeddedEngineType = value; }
        }

        /// <summary>
        /// This property determines what is required to execute this, either an embedded engine, an external engine or a command line (external).
        /// </summary>
        public BackupExecutionType BackupExecutionType
        {
            get { return backupExecutionType; }
            set { backupExecutionType = value; }
        }

        /// <summary>
        /// The label of the linked portable medium, or the backup label if there is none.
        /// </summary>
        public string UI_CustomizedBackupLabel
        {
            get
            {
                // A portable medium's label takes precedence over this job's label.
                PortableMedium m = LinkedGenericMedium as PortableMedium;
                if (m != null)
                    return m.Label;

                return BackupLabel;
            }
        }
        #endregion

        /// <summary>
        /// Creates a default instance for this class.
        /// </summary>
        public BackupInstance() { }

        /// <summary>Creates an instance of this class from the values of another instance of this class.</summary>
        /// <param name="original">The instance of this class which contains the values assigned to the created instance.</param>
        public BackupInstance(BackupInstance original) :
            this(original.backupLabel,
            original.backupPath,
            original.Method,
            original.Mode,
            original.FrequencyType,
            original.IsMediaChange,
            original.EjectAfterBackup,
            original.mediumNeedsPreparation,
            original.reportAction)
        {
            // The linked medium is shared with the original, not copied.
            this.LinkedGenericMedium = original.LinkedGenericMedium;
            this.backupExecutionType = original.backupExecutionType;
            this.embeddedEngineType = original.embeddedEngineType;
        }

        /// <summary>Creates an instance of this class for use in the execution dictionary or not.</summary>
        /// <param name="isExecutionDictionaryInstance">Whether this instance is used for the execution dictionary.</param>
        protected BackupInstance(
            bool isExecutionDictionaryInstance)
        {
            this.isExecutionDictionaryInstance = isExecutionDictionaryInstance;
        }

        /// <summary>
        /// Creates an instance of this class which has values for several of the instance's member fields.
        /// </summary>
        /// <param name="backupLabel">The label of the backup. Example: Monday.</param>
        /// <param name="backupPath">The path of the backup. Example: monday.bkf.</param>
        /// <param name="method">The method of the backup. Example: <see cref="BackupMethod.Full"/>.</param>
        /// <param name="mode">The mode of the backup. Example: <see cref="BackupMode.Overwrite"/></param>
        /// <param name="frequencyType">The frequency of the backup. Example: <see cref="WelmeVio.Scheduling.FrequencyType.Daily"/>.</param>
        /// <param name="isMediaChange">Whether or not this backup requires a successful media change. Example: true.</param>
        /// <param name="ejectAfterBackup">Whether or not this backup requires a successful media ejection. Example: true.</param>
        /// <param name="mediumNeedsPreparation">Whether or not this backup requires a some preparation. Example: false.</param>
        /// <param name="reportAction">What should happen after this backup's completion.</param>
        public BackupInstance(
            string backupLabel,
            string backupPath,
            BackupMethod method,
            BackupMode mode,
            FrequencyType frequencyType,
            bool isMediaChange,
            bool ejectAfterBackup,
            bool mediumNeedsPreparation,
            ReportAction reportAction)
        {
            // Sets the fields directly, so no change events fire during construction.
            this.backupLabel = backupLabel;
            this.backupPath = backupPath;
            this.method = method;
            this.mode = mode;
            this.frequencyType = frequencyType;
            this.isMediaChange = isMediaChange;
            this.ejectAfterBackup = ejectAfterBackup;
            this.mediumNeedsPreparation = mediumNeedsPreparation;
            this.reportAction = reportAction;
        }
        /// <summary>Constructs an instance of this class from its serialized data.</summary>
        /// <param name="info">The object to fill with the data from serialisation.</param>
        /// <param name="context">The context from where the serialisation occured.</param>
        public BackupInstance(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        static BackupInstance()
        {
            // The variable names used as dictionary keys are loaded from settings before any
            // instance exists.
            StaticSettings.Load(typeof(BackupInstance));
        }

        /// <summary>Formats the backup label, path, frequency, method and mode of this instance.</summary>
        /// <returns>A description of this backup instance.</returns>
        public override string ToString()
        {
            // Uses the raw label and path fields, without translation or sanitising, unlike the
            // BackupLabel and BackupPath properties.
            return string.Format(BackupInstance.dsToString, backupLabel, backupPath, LocalizedEnums.ToString(this.FrequencyType), LocalizedEnums.ToString(this.Method), LocalizedEnums.ToString(this.Mode));
        }

        #region Event Publishers (11)
        /// <summary>
        /// Not serialised, so subscribers are lost when an instance is serialised and read back.
        /// </summary>
        [field: NonSerialized]
        private event ExecutionDictionaryChangedEventHandler InternalExecutionDictionaryChanged;

        /// <summary>
        /// Raised when this <see cref="IExecutionDictionaryProvider"/>'s dictionary entries have changed
        /// </summary>
        public event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged
        {
            add
            {
                InternalExecutionDictionaryChanged += value;
                // Subscribers also get the linked medium's changes, but only from the medium
                // linked at the moment they subscribe; a medium linked later is not wired up.
                if (this.LinkedGenericMedium != null)
                    this.LinkedGenericMedium.ExecutionDictionaryChanged += value;
            }
            remove
            {
                InternalExecutionDictionaryChanged -= value;
                if (this.LinkedGenericMedium != null)
                    this.LinkedGenericMedium.ExecutionDictionaryChanged -= value;
            }
        }

        /// <summary>
        /// Fires the OnExecutionDictionaryChanged event
        /// </summary>
        protected ReplaceableVariable OnExecutionDictionaryChanged(ReplaceableVariable dictionaryEntry)
        {
            ExecutionDictionaryChangedEventArgs e = new ExecutionDictionaryChangedEventArgs(dictionaryEntry);
            EventsHelper.UnsafeFire(InternalExecutionDictionaryChanged, this, e);

            // Returns the entry so callers can raise the event and collect the variable in one
            // step.
            return dictionaryEntry;
        }

        /// <summary>
        /// Fires when the backup label has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnBackupLabelChanged()
        {
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nBackupLabel,
                BackupInstance.dBackupLabel,
                this.isExecutionDictionaryInstance ? BackupInstance.sBackupLabel : this.BackupLabel));
        }

        /// <summary>
        /// Fires when the backup path has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnBackupPathChanged()
        {
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nBackupPath,
                BackupInstance.dBackupPath,
                this.isExecutionDictionaryInstance ? BackupInstance.sBackupPath : this.BackupPath));
        }

        /// <summary>
        /// Fires when the backup mode has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnBackupModeChanged()
        {
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nBackupMode,
                BackupInstance.dBackupMode,
                this.isExecutionDictionaryInstance ? BackupInstance.sBackupMode : LocalizedEnums.ToString(this.Mode)));
        }

        /// <summary>
        /// Fires when the backup method has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnBackupMethodChanged()
        {
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nBackupMethod,
                BackupInstance.dBackupMethod,
                this.isExecutionDictionaryInstance ? BackupInstance.sBackupMethod : LocalizedEnums.ToString(this.Method)));
        }

        /// <summary>
        /// Fires when the frequency of the backup has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnFrequencyTypeChanged()
        {
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nFrequencyType,
                BackupInstance.dFrequencyType,
                this.isExecutionDictionaryInstance ? BackupInstance.sFrequencyType : LocalizedEnums.ToString(this.FrequencyType)));
        }

        /// <summary>
        /// Fires when the value whether this backup requires a media change has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnIsMediaChangeChanged()
        {
            // Uses the property, so this is "False" whenever the medium is not portable, even if
            // the stored flag is true.
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nIsMediaChange,
                BackupInstance.dIsMediaChange,
                this.isExecutionDictionaryInstance ? BackupInstance.sIsMediaChange : this.IsMediaChange.ToString()));
        }

        /// <summary>
        /// Fires when the value whether the media is ejected after this backup has changed
        /// </summary>
        /// <returns></returns>
        private ReplaceableVariable OnEjectAfterBackupChanged()
        {
            return this.OnExecutionDictionaryChanged(new ReplaceableVariable(
                BackupInstance.nEjectAfterBackup,
                BackupInstance.dEjectAfterBackup,
                this.isExecutionDictionaryInstance ? BackupInstance.sEjectAfterBackup : this.EjectAfterBackup.ToString()));
        }

        #region Handlers
        /// <summary>
        /// Gets the replaceable variables of this instance, raising a change notification for each.
        /// </summary>
        /// <returns>The replaceable variables of this instance.</returns>
        public virtual ReplaceableVariable[] GetReplaceableVariables()
        {
            // Each entry raises a change event on the way, so subscribers are notified of all
            // seven variables.
            System.Collections.ArrayList set = new System.Collections.ArrayList();

            set.Add(this.OnBackupLabelChanged());
            set.Add(this.OnBackupModeChanged());
            set.Add(this.OnBackupMethodChanged());
            set.Add(this.OnBackupPathChanged());
            set.Add(this.OnFrequencyTypeChanged());
            set.Add(this.OnIsMediaChangeChanged());
            set.Add(this.OnEjectAfterBackupChanged());

            return (ReplaceableVariable[])set.ToArray(typeof(ReplaceableVariable));
        }

        /// <summary>
        /// When nothing subscribes, the label and path come back as whatever e.TranslatedText holds
        /// without a handler.
        /// </summary>
        [field: NonSerialized]
        public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;
        /// <summary>
        /// Asks subscribers to expand variables in the text, skipping the given keys.
        /// </summary>
        protected string RequestTranslate(string textToTranslate, string[] ignoreKeys)
        {
            ExecutionDictionaryTranslateRequestedEventArgs e = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);
            EventsHelper.UnsafeFire(this.TranslateRequested, this, e);

            return e.TranslatedText;
        }
        #endregion
        #endregion
    }
}
