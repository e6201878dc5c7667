using System;

using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    /// <summary>
    /// Titles of the image engine's activities.
    /// </summary>
    [Serializable]
    public class WinImageEngineSteps
    {
        [LocalizedSetting]
        public static string CheckingDestination = "Check destination";

        [LocalizedSetting]
        public static string PerformBackup = "Perform image backup";

        [LocalizedSetting]
        public static string DeleteOldBackups = "Delete old image backups";

        [LocalizedSetting]
        public static string CreateFileCatalogue = "Create file catalogue";

        static WinImageEngineSteps()
        {
            LocalizedSettings.Load(typeof(WinImageEngineSteps));
        }
    }
}
