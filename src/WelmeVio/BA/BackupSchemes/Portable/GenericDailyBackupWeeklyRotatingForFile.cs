/*
 * Specialises the weekly rotating scheme for backups written to one file per run. The filename
 * setting includes the engine's extension from the start. CreateDefaultSchedule passes that
 * setting untranslated as the path of every schedule instance, while the BackupFilename property
 * translates it on read. The cache is returned with no mirror-mode check.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.IO;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes.Controls;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    [ClassSetting(ClassSectionType.Custom)]
    [Serializable]
    public abstract class GenericDailyBackupWeeklyRotatingForFile : GenericDailyBackupWeeklyRotating, IFileBasedScheme
    {
        #region Settings

        [Setting()]
        protected BackupCache cache;

        [Setting()]
        protected string backupFilename;

        #endregion




        #region Constructor and Deserializer

        public GenericDailyBackupWeeklyRotatingForFile(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            cache = new BackupCache();
            // Example: with a BackupFileExtension of ".zip", the default becomes
            // "%FILE_DATE%.zip"; neither this class nor its base appends the extension again.
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }


        public GenericDailyBackupWeeklyRotatingForFile(SerializationInfo info, StreamingContext context) : base(info, context) {}

        #endregion



        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            ExpandableSettingControl dqControl = new DiskQuantitiesControl(poolSize, this, true).ToExpandableControl(backupDestination.EngineCapabilities);
            ExpandableSettingControl storageControl = new BackupStorageControl(cache, backupDestination);
            // The scheme is passed twice, and the extension comes from the scheme's own engine
            // capabilities, not from the destination's.
            ExpandableSettingControl filenameControl = new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination);
            return new ExpandableSettingControl[] { dqControl, storageControl, filenameControl };
        }


        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }


        public override SettingContainer UI_GetWizardControl()
        {
            // Unlike the directory variant, the wizard shows only the disk quantity control.
            return new DiskQuantitiesControl(poolSize, this, true);
        }



        public BackupCache GetBackupCache()
        {
            return cache;
        }


        public string BackupFilename
        {
            get
            {
                return RequestTranslate(backupFilename);
            }
            set
            {
                backupFilename = value;
            }
        }


        public bool AllowFileNaming
        {
            get { return true; }
        }



        public override void CreateDefaultSchedule()
        {
            // Calls the base overload with the raw field, so every instance keeps the untranslated
            // name.
            CreateDefaultSchedule(backupFilename);
        }

    }
}
