/*
 * Configures the manual backup scheme for tape. Two public static [LocalizedSetting] strings
 * supply the labels returned by MediaLabelDescription and BackupPathDescription. The static
 * constructor seeds them with English defaults and then passes the type to LocalizedSettings.Load.
 * Each backup instance is linked to a new Tape medium, and unlike the scheduled tape schemes this
 * one reports the backup path as customisable.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Tape;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Tape
{
    /// <summary>
    /// Manual tape backup.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    [SettingContext("Defaults for running a manual tape backup", "")]
    public class TapeManualScheme : ManualBackupScheme, ITapeScheme
    {
        /// <summary>
        /// Public and static, so one value serves every instance and is readable outside the class;
        /// MediaLabelDescription returns it.
        /// </summary>
        [LocalizedSetting]
        public static string lsMediaLabel;

        /// <summary>
        /// Public and static; BackupPathDescription returns it.
        /// </summary>
        [LocalizedSetting]
        public static string lsBackupPath;

        public TapeManualScheme(EngineCapabilities engineCapabilities) : base(true, engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TapeManualScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static TapeManualScheme()
        {
            // Defaults are written before Load, so any value Load stores into these fields
            // replaces them.
            lsMediaLabel = "Tape label";
            lsBackupPath = "Backup name";

            // Runs once per type, after both defaults are set.
            LocalizedSettings.Load(typeof(TapeManualScheme));
        }

        /// <summary>
        /// Overrides the backup-instance hook rather than the schedule-instance hook used by the
        /// scheduled tape schemes.
        /// </summary>
        protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
        {
            // Fully qualified, since inside this namespace a bare Tape names the
            // WelmeVio.BA.BackupSchemes.Portable.Tape namespace.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override string BackupPathDescription
        {
            get
            {
                return lsBackupPath;
            }
        }

        public override string MediaLabelDescription
        {
            get 
            {
                return lsMediaLabel;
            }
        }

        /// <summary>
        /// True here, while every scheduled tape scheme returns false; the label for this path
        /// comes from BackupPathDescription.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get 
            {
                return true;
            }
        }

    }
}
