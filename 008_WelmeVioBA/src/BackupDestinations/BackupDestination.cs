using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Notifications;
using WelmeVio.Collections;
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
    public abstract class BackupDestination : SettingsBase, IExecutionDictionaryConsumer
    {
        /// <summary>
        /// The capabilities of the engine the destination serves; the schemes it offers are built on them.
        /// </summary>
        [NonSetting]
        protected EngineCapabilities engineCapabilities;

        [NonSetting]
        protected DestinationActions myActions;

        [NonSetting]
        private IHowExecuteOptions howToTestOptions;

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
            set { howToTestOptions = value; }
        }

        public abstract DestinationType DestinationType { get; }

        public virtual string UI_Name
        {
            get { return UI_DescriptionShort; }
        }

        public abstract string UI_DescriptionLong { get; }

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
        /// The reminder a portable destination sends to change its medium.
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
