/*
 * Adds file naming to a portable custom daily scheme: one filename setting for daily backups,
 * separate names for weekly, monthly, quarterly and yearly backups, and a cache.
 * CustomiseScheduleInstance picks the name by the instance's frequency and then appends the
 * engine's backup file extension, so the stored names leave the extension out. Only the daily name
 * goes through RequestTranslate; the other four are returned and used exactly as stored.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.IO;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    [ClassSetting(ClassSectionType.Custom)]
    [Serializable]
    public abstract class PortableFileBasedCustomDailyScheme : PortableCustomDailyScheme, IFileBasedCustomScheme
    {
        [Setting()]
        protected BackupCache cache;

        [Setting()]
        protected string backupFilename;

        /// <summary>
        /// This class's constructor assigns no default to the weekly, monthly, quarterly or yearly
        /// names.
        /// </summary>
        [Setting()]
        protected string weeklyBackupName;

        [Setting()]
        protected string monthlyBackupName;

        [Setting()]
        protected string quarterlyBackupName;

        [Setting()]
        protected string yearlyBackupName;


        public PortableFileBasedCustomDailyScheme(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            // The default name omits the engine extension, because CustomiseScheduleInstance
            // appends the extension to the daily path.
            BackupFilename = "%WEEKDAYLONG%";
        }


        public PortableFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) {}



        #region IBackupCachedScheme Members

        public virtual BackupCache GetBackupCache()
        {
            return cache;
        }

        #endregion




        #region IFileBasedCustomScheme Members

        public string BackupFilename
        {
            // Translated on read, and CustomiseScheduleInstance uses this translated value for
            // daily instances.
            get { return RequestTranslate(backupFilename); }
            set { backupFilename = value; }
        }



        public bool AllowFileNaming
        {
            get { return true; }
        }


        public string WeeklyBackupName
        {
            get { return weeklyBackupName; }
            set { weeklyBackupName = value; }
        }



        public string MonthlyBackupName
        {
            get { return monthlyBackupName; }
            set { monthlyBackupName = value; }
        }



        public string QuarterlyBackupName
        {
            get { return quarterlyBackupName; }
            set { quarterlyBackupName = value; }
        }



        public string YearlyBackupName
        {
            get { return yearlyBackupName; }
            set { yearlyBackupName = value; }
        }

        #endregion




        #region IScheme Members

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            ExpandableSettingControl storageControl = new WelmeVio.BA.BackupSchemes.Controls.BackupStorageControl(cache, backupDestination);
            return new ExpandableSettingControl[] { storageControl };
        }


        public override SettingContainer UI_GetWizardControl()
        {
            // The wizard offers only the storage options, bound to the cache.
            return new WelmeVio.BA.BackupSchemes.Controls.BackupStorageControlForWizard(cache);
        }

        #endregion


        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Example: a weekly instance with WeeklyBackupName "Week" gets the path "Week" plus
            // the extension; a frequency not listed here keeps its existing path.
            switch (si.FrequencyType)
            {
                case FrequencyType.Daily:
                    si.BackupPath = BackupFilename;
                    break;
                case FrequencyType.Weekly:
                    si.BackupPath = WeeklyBackupName;
                    break;
                case FrequencyType.Monthly:
                    si.BackupPath = MonthlyBackupName;
                    break;
                case FrequencyType.Quarterly:
                    si.BackupPath = QuarterlyBackupName;
                    break;
                case FrequencyType.Yearly:
                    si.BackupPath = YearlyBackupName;
                    break;
            }
            // Appended after the switch in every case, so an unlisted frequency also gets the
            // extension; a null name leaves the extension alone, because C# concatenation treats
            // null as empty.
            si.BackupPath += engineCapabilities.BackupFileExtension;
        }

    }
}
