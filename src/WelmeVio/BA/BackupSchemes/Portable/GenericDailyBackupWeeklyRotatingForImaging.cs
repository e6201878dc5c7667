/*
 * Specialises the weekly rotating scheme for imaging backups, which use no path, cache or filename
 * setting. Instances are built with an empty backup path, and only disk quantities are offered in
 * the UI. Each instance keeps the base's linked hard drive, and its mode and method are forced to
 * Automatic.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.Windows.Forms.Components;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    [ClassSetting(ClassSectionType.Custom)]
    [Serializable]
    public abstract class GenericDailyBackupWeeklyRotatingForImaging : GenericDailyBackupWeeklyRotating
    {
        public GenericDailyBackupWeeklyRotatingForImaging(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }


        public GenericDailyBackupWeeklyRotatingForImaging(SerializationInfo info, StreamingContext context) : base(info, context) {}



        public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetDestinationControls(WelmeVio.BA.BackupDestinations.BackupDestination backupDestination)
        {
            ExpandableSettingControl dqControl = new WelmeVio.BA.BackupSchemes.Controls
                .DiskQuantitiesControl(poolSize, this, true).ToExpandableControl(backupDestination.EngineCapabilities);
            return new ExpandableSettingControl[] { dqControl };
        }


        public override WelmeVio.Windows.Forms.Components.SettingContainer UI_GetWizardControl()
        {
            return new WelmeVio.BA.BackupSchemes.Controls.DiskQuantitiesControl(poolSize, this, true);
        }


        public override void CreateDefaultSchedule()
        {
            CreateDefaultSchedule(string.Empty);
        }


        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The base runs first so the HardDrive link is kept; the two assignments then replace
            // the engine defaults that the base passed to the ScheduleInstance constructor.
            base.CustomiseScheduleInstance(si, mediumLabel);
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
    }
}
