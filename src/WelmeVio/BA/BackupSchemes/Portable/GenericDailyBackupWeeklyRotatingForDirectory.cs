/*
 * Specialises the weekly rotating scheme for backups written to a directory. The directory setting
 * doubles as the mirror switch: when it is null or empty, the scheme reports mirror mode and hands
 * out no cache. CreateDefaultSchedule passes the raw directory string to the base, while the
 * BackupDirectory property translates it on every read.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes.Controls;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    [ClassSetting(ClassSectionType.Custom)]
    [Serializable]
    public abstract class GenericDailyBackupWeeklyRotatingForDirectory : GenericDailyBackupWeeklyRotating, IDirectoryBasedScheme
    {
        #region Settings

        [Setting()]
        protected string backupDirectory;

        [Setting()]
        protected BackupCache cache;

        /// <summary>
        /// Starts as true for instances built with the engine constructor, and is exposed through
        /// UseHardLinks.
        /// </summary>
        [Setting()]
        private bool useHardLinks = true;

        #endregion



        #region Constructor and Deserializer

        public GenericDailyBackupWeeklyRotatingForDirectory(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            cache = new BackupCache();
            // A non-empty default, so a newly built scheme is not in mirror mode.
            backupDirectory = "%FILE_DATE%";
        }


        public GenericDailyBackupWeeklyRotatingForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) {}

        #endregion



        public override void CreateDefaultSchedule()
        {
            // Passes the field rather than BackupDirectory, so every schedule instance keeps the
            // untranslated placeholder text.
            base.CreateDefaultSchedule(backupDirectory);
        }


        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }


        public override SettingContainer UI_GetWizardControl()
        {
            FlowSettingContainer fsc = new FlowSettingContainer();
            // The replication mode control and the disk quantity control are shown together in one
            // flow container that resizes itself.
            fsc.Add(new ReplicationModeControlForWizard(this), new DiskQuantitiesControl(poolSize, this, true));
            fsc.AllowAutoResize = true;
            return fsc;
        }



        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // The disk quantity control is converted using the destination's engine capabilities
            // rather than the scheme's own.
            ExpandableSettingControl dqControl = new DiskQuantitiesControl(poolSize, this, true).ToExpandableControl(backupDestination.EngineCapabilities);
            ExpandableSettingControl storageControl = new ReplicationModeControl(cache, this);
            return new ExpandableSettingControl[] { dqControl, storageControl };
        }



        #region ICacheScheme Members
        

        public bool UseHardLinks
        {
            get
            {
                return useHardLinks;
            }
            set
            {
                useHardLinks = value;
            }
        }
        

        #endregion



        #region IDirectoryBasedScheme Members

        public string BackupDirectory
        {
            // Placeholders are translated on every read, while the setter stores the text exactly
            // as given.
            get { return RequestTranslate(backupDirectory); }
            set { backupDirectory = value; }
        }


        public bool IsMirrorMode
        {
            // Tests the raw field, not the translated value.
            get { return string.IsNullOrEmpty(backupDirectory); }
        }

        #endregion



        #region IScheme Members


        public BackupCache GetBackupCache()
        {
            // In mirror mode, callers get null instead of the cache object.
            if(IsMirrorMode) return null;
            return cache;
        }

        #endregion
    }
}
