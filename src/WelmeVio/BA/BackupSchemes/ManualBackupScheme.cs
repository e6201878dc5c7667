using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// A scheme with no regular runs: every backup is started by hand, from the template
    /// instance (path, method, mode) the user keeps as the defaults of a manual backup.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public abstract class ManualBackupScheme : BackupScheme
    {
        [LocalizedSetting]
        public static string lsDefaultBackupPath = "Backup path";
        [LocalizedSetting]
        public static string lsDefaultMediaLabel = "Media label";
        [LocalizedSetting]
        private static string lsManualBackup = "Manual backup";
        [LocalizedSetting]
        private static string lsName = "Manual";
        [LocalizedSetting]
        private static string lsDescription = "Backups run only when started by hand";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Backups that are run on demand";

        [Setting]
        private bool isPortableScheme;

        [Setting]
        private BackupInstance templateInstance;

        static ManualBackupScheme()
        {
            LocalizedSettings.Load(typeof(ManualBackupScheme));
        }

        /// <summary>
        /// A portable scheme's manual runs offer the media change and eject options.
        /// </summary>
        public ManualBackupScheme(bool isPortableScheme, EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            this.isPortableScheme = isPortableScheme;
            templateInstance = new BackupInstance(lsManualBackup, lsManualBackup,
                engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode,
                FrequencyType.Specific, isPortableScheme, isPortableScheme, isPortableScheme,
                ReportAction.SendStandaloneReport);
        }

        public ManualBackupScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The defaults every manual run starts from.
        /// </summary>
        public BackupInstance TemplateInstance
        {
            get { return templateInstance; }
        }

        public bool IsPortableScheme
        {
            get { return isPortableScheme; }
        }

        /// <summary>Caption of the backup path box of a manual run.</summary>
        public abstract string BackupPathDescription { get; }

        /// <summary>Caption of the medium label of a manual run.</summary>
        public abstract string MediaLabelDescription { get; }

        /// <summary>
        /// Links the instance of a manual run to the medium of this scheme's destination.
        /// </summary>
        protected abstract void CustomiseBackupInstance(BackupInstance si, string mediumLabel);

        /// <summary>
        /// No regular runs: only manual runs (overrides) ever reach the schedule.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            ScheduleInstanceCollection.PurgeList();
        }

        /// <summary>
        /// A run now at once from the template; with UI the user can change this run's path,
        /// method and mode and give it a description and notes first.
        /// </summary>
        public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool allowSkipScheduledBackup, bool runPastBackupIfNoShowUI)
        {
            runNowConfiguration = null;
            BackupInstance instance = new BackupInstance(templateInstance);
            string description = lsManualBackup;
            string notes = string.Empty;

            if (showUI)
            {
                using (RunNowManualDialog dialog = new RunNowManualDialog(this, instance, description, notes))
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return false;
                    instance = dialog.BackupInstance;
                    description = dialog.OverrideDescription;
                    notes = dialog.OverrideNotes;
                }
            }

            DateTime now = DateTimeEx.Now;
            ScheduleInstance si = new ScheduleInstance(instance);
            si.MajorId = ScheduleInstanceMajorType.OnceOff;
            si.Occurrence = new OneShotDateTimeOccurrence(now);
            CustomiseBackupInstance(si, si.BackupLabel);

            ScheduleOverride runOverride = new ScheduleOverride();
            runOverride.ScheduleInstance = si;
            runOverride.Description = description;
            runOverride.Notes = notes;

            runNowConfiguration = new RunNowConfiguration(now, runOverride);
            return true;
        }

        #region UI

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[0];
        }

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[] { new ManualBackupDefaultsControl(this) };
        }

        public override Control UI_GetViewControl()
        {
            return new ViewManualBackupScheme();
        }

        /// <summary>
        /// No time to choose: the time control stays blank.
        /// </summary>
        public override ITimeControl UI_GetWizardTimeControl()
        {
            return new BlankTimeControl(SchOptDailySchedule.DEFAULT_BACKUP_TIME);
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_BriefDescription
        {
            get { return lsDescription; }
        }

        public override string UI_RecommendedFor
        {
            get { return lsRecommendedFor; }
        }

        #endregion
    }
}
