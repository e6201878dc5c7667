/*
 * Adapts five generic rotation schemes to tape media by subclassing each one and overriding the
 * same small set of hooks. When a schedule instance is customised, each scheme links it to a new
 * Tape medium built from the given label. Every class here turns off backup-path customisation and
 * returns an empty, non-null array of destination controls. Three of them also supply a view
 * control built with the tape image type, so the shared portable views render with tape imagery.
 */
using System;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable.Tape
{
    /// <summary>
    /// Daily backups rotated weekly on tape. It is the only class here that also overrides default
    /// schedule creation.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public class TapeDailyBackupWeeklyRotating : GenericDailyBackupWeeklyRotating, ITapeScheme
    {
        public TapeDailyBackupWeeklyRotating(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }

        public TapeDailyBackupWeeklyRotating(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // An empty array rather than null, so callers can enumerate it without a null check
            // and show no destination settings.
            return new ExpandableSettingControl[] { };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Each schedule instance gets its own Tape object for its label. The base
            // implementation is not called, so only the medium link is applied here.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override bool AllowCustomiseBackupPath
        {
            // Tape destinations have no user-chosen path, so path editing is reported as not
            // allowed.
            get { return false; }
        }

        public override void CreateDefaultSchedule()
        {
            // Forwards to the overload that takes a string, passing an empty one.
            CreateDefaultSchedule("");
        }

        public override System.Windows.Forms.Control UI_GetViewControl()
        {
            // Reuses the portable rotating view and selects tape imagery through the media image
            // type argument.
            return (new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewDailyBackupWeeklyRotating(WelmeVio.BA.Images.MediaImagesType.tape));
        }
    }

    /// <summary>
    /// Custom daily scheme on tape. It derives from the portable file-based variant, so it inherits
    /// that variant's file-related behaviour.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public class TapeFileBasedCustomDailyScheme : PortableFileBasedCustomDailyScheme, ITapeScheme
    {
        public TapeFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }

        public TapeFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The medium is linked before the base customisation runs, so the base code already
            // sees the tape medium on the instance. Swapping these two lines would change what the
            // base sees.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
            base.CustomiseScheduleInstance(si, mediumLabel);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }


        public override WelmeVio.Windows.Forms.Components.SettingContainer UI_GetWizardControl()
        {
            // Returns null, so this scheme contributes no wizard page.
            return null;
        }
    }


    /// <summary>
    /// Month-based archive on tape. Unlike the rotating, basic and daily/weekly tape schemes, it
    /// keeps the inherited view control.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public class TapeMonthBasedArchive : GenericMonthBasedArchive, ITapeScheme
    {
        public TapeMonthBasedArchive(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }

        public TapeMonthBasedArchive(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {	}

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Basic tape scheme, shown through the portable basic view with tape imagery.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public class TapeBasic : GenericBasic, ITapeScheme
    {
        public TapeBasic(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }

        public TapeBasic(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override System.Windows.Forms.Control UI_GetViewControl()
        {
            return (new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewPortableBasic(WelmeVio.BA.Images.MediaImagesType.tape));
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Declared internal, unlike the other tape schemes, so it can only be used inside its own
    /// assembly.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    internal class TapeDailyNWeekly : GenericDailyNWeekly, ITapeScheme
    {
        public TapeDailyNWeekly(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }

        public TapeDailyNWeekly(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {	}
        
        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override System.Windows.Forms.Control UI_GetViewControl()
        {
            return (new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewPortableDailyNWeekly(WelmeVio.BA.Images.MediaImagesType.tape));
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }
    }
}
