/*
 * Abstract base for directory-based custom daily schemes on portable media. It holds the backup
 * cache, the daily directory and the weekly, monthly, quarterly and yearly backup names as
 * settings. Properties expose them, passing the stored text through RequestTranslate. An empty or
 * null directory switches the scheme into mirror mode, where the cache is withheld and every
 * periodic name reads as empty. CustomiseScheduleInstance then picks one of these paths for each
 * schedule instance according to its frequency type.
 */
using System;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]

    public abstract class PortableDirectoryBasedCustomDailyScheme : PortableCustomDailyScheme, IDirectoryBasedCustomScheme, INamedBackupCustomScheme
    {
        #region Setting ********************
        /// <summary>
        /// Created only by the engine-capabilities constructor. GetBackupCache hides it in mirror
        /// mode, but the destination control receives the field directly.
        /// </summary>
        [Setting]
        protected BackupCache cache;
        /// <summary>
        /// Stores the raw, untranslated text; its emptiness alone decides IsMirrorMode.
        /// </summary>
        [Setting]
        protected string backupDirectory;
        [Setting]
        protected string weeklyBackupName;
        [Setting]
        protected string monthlyBackupName;
        [Setting]
        protected string quarterlyBackupName;
        [Setting]
        protected string yearlyBackupName;
        /// <summary>
        /// Instance field initializers run in both constructors before the base call, so true is
        /// the starting value even when deserializing.
        /// </summary>
        [Setting]
        private bool useHardLinks = true;
        #endregion

        public PortableDirectoryBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            cache = new BackupCache();
            cache.Type = BackupCacheType.DeleteAsNecessary;
            // Goes through the setter, which stores the token untranslated; the getter applies
            // RequestTranslate on each read.
            this.BackupDirectory = "%WEEKDAYLONG%";
        }
        /// <summary>
        /// Neither creates a cache nor sets the default directory, so those fields depend on the
        /// base constructor.
        /// </summary>
        public PortableDirectoryBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region IDirectoryBasedScheme ***************
        public virtual BackupCache GetBackupCache()
        {
            // Callers receive null in mirror mode even though the cache field still exists.
            if (IsMirrorMode)
            {
                return null;
            }
            return this.cache;
        }
        public bool UseHardLinks
        {
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }
        public string BackupDirectory
        {
            get
            {
                return base.RequestTranslate(backupDirectory);
            }
            set
            {
                backupDirectory = value;
            }
        }
        public bool IsMirrorMode
        {
            get
            {
                // Checks the stored value, not the translated one. Null or "" means mirror mode,
                // while "%WEEKDAYLONG%" does not.
                return string.IsNullOrEmpty(backupDirectory);
            }
        }
        public string WeeklyBackupName
        {
            get
            {
                // In mirror mode this returns string.Empty without translating; the monthly,
                // quarterly and yearly getters follow the same rule.
                return IsMirrorMode ? string.Empty : base.RequestTranslate(weeklyBackupName);
            }
            set
            {
                weeklyBackupName = value;
            }
        }
        public string MonthlyBackupName
        {
            get
            {
                return IsMirrorMode ? string.Empty : base.RequestTranslate(monthlyBackupName);
            }
            set
            {
                monthlyBackupName = value;
            }
        }
        public string QuarterlyBackupName
        {
            get
            {
                return IsMirrorMode ? string.Empty : base.RequestTranslate(quarterlyBackupName);
            }
            set
            {
                quarterlyBackupName = value;
            }
        }
        public string YearlyBackupName
        {
            get
            {
                return IsMirrorMode ? string.Empty : base.RequestTranslate(yearlyBackupName);
            }
            set
            {
                yearlyBackupName = value;
            }
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // Passes the cache field itself rather than GetBackupCache(), so the control gets the
            // cache object even in mirror mode.
            return new ExpandableSettingControl[] { new ReplicationModeControl(this.cache, this) };
        }

        public override SettingContainer UI_GetWizardControl()
        {
            return new WelmeVio.BA.BackupSchemes.Controls.ReplicationModeControlForWizard(this);
        }
        #endregion

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Example: a Weekly instance with weeklyBackupName set and a non-empty directory gets
            // the translated weekly name; with an empty directory it gets string.Empty.
            switch (si.FrequencyType)
            {
                case FrequencyType.Daily:
                    si.BackupPath = this.BackupDirectory;
                    break;
                case FrequencyType.Weekly:
                    si.BackupPath = this.WeeklyBackupName;
                    break;
                case FrequencyType.Monthly:
                    si.BackupPath = this.MonthlyBackupName;
                    break;
                case FrequencyType.Quarterly:
                    si.BackupPath = this.QuarterlyBackupName;
                    break;
                case FrequencyType.Yearly:
                    si.BackupPath = this.YearlyBackupName;
                    break;
                // Other frequency types leave BackupPath as the instance already has it.
                default:
                    break;
            }

        }
    }
}
