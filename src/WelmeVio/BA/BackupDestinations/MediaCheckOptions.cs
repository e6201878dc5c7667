/*
 * Holds the settings for checking backup media and turns the chosen action for wrong or
 * unrecognized media into a report severity. By default, media is managed, wrong media is backed
 * up anyway, and unrecognized media stops the backup.
 */
using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable]
    [ClassSetting((ClassSectionType)6)]
    [IgnoreLocalizedSettings]
    public class MediaCheckOptions : SettingsBase
    {
        [Setting]
        public bool ManageMedia;

        [Setting]
        public MediaCheckAction WrongMediaAction;

        [Setting]
        public MediaCheckAction UnrecognizedMediaAction;

        /// <summary>
        /// The template takes two placeholders: the wrong-media action first, then the
        /// unrecognized-media action.
        /// </summary>
        [OptionallyLocalizedSetting]
        [LocalizedSettingVerification(2)]
        public static string dsToString = "Media check options: if wrong media, {0}; if unrecognized media,  {1}";

        /// <summary>
        /// DoNotBackup is ultra-critical and BackupAnywaySilently is information. Every other
        /// action, including BackupAnyway, is a major warning.
        /// </summary>
        public BackupConditionSeverity SeverityForWrongMedia {
            get
            {
                switch (WrongMediaAction)
                {
                    case MediaCheckAction.DoNotBackup:
                        return BackupConditionSeverity.UltraCritical;
                    case MediaCheckAction.BackupAnywaySilently:
                        return BackupConditionSeverity.Information;
                    default:
                        return BackupConditionSeverity.MajorWarning;
                }
            }
        }

        public BackupConditionSeverity SeverityForUnrecognizedMedia
        {
            get
            {
                // As for wrong media: ultra-critical when backup is refused, a major warning when
                // it goes ahead anyway, and information when it goes ahead silently.
                if (UnrecognizedMediaAction == MediaCheckAction.DoNotBackup)
                    return BackupConditionSeverity.UltraCritical;
                if (UnrecognizedMediaAction == MediaCheckAction.BackupAnyway)
                    return BackupConditionSeverity.MajorWarning;
                // Unlike wrong media, the fallback here is information, not a major warning.
                return BackupConditionSeverity.Information;
            }
        }

        /// <summary>
        /// Instantiate object with default values
        /// </summary>
        public MediaCheckOptions()
        {
            this.ManageMedia              = true;
            this.WrongMediaAction         = MediaCheckAction.BackupAnyway;
            this.UnrecognizedMediaAction  = MediaCheckAction.DoNotBackup;
        }

        /// <summary>
        /// Instantiate from serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public MediaCheckOptions(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
         
        }

        /// <summary>
        /// Description of object
        /// </summary>
        /// <returns>Object data as a string description</returns>
        public override string ToString()
        {
            // Fills both placeholders with the enum values' names; ManageMedia is not included.
            return String.Format(dsToString, WrongMediaAction, UnrecognizedMediaAction);
        }
    }
}
