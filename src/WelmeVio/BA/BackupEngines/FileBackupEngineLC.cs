using System;
using WelmeVio.Logging;

namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// The logging category of the file based backup engines and their status objects.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable] public class FileBackupEngineLC : ILogCategory
    {
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "File backup engine";

        /// <summary>
        /// Message ID for reporting that NTFS encryption could not be set on a backed up file.
        /// </summary>
        public const string NTFSUnableToSetEncryption = "1";

        /// <summary>
        /// Message ID for reporting that NTFS compression could not be set on a backed up file.
        /// </summary>
        public const string NTFSUnableToSetCompression = "2";

        public string Category { get { return category; } }

        static FileBackupEngineLC() { WelmeVio.Globalization.LocalizedSettings.Load(typeof(FileBackupEngineLC)); }
    }
}
