/*
 * Default English texts for the invalid space-dot path warning: a header, an explanation and a
 * checkbox label, each marked as a localized setting.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Controls
{
    public static class CommonLocalizedSettings
    {
        [LocalizedSetting]
        public static string lsInvalidSpaceDotSyntaxHeaderLabel = "Invalid space-dot paths";
        [LocalizedSetting]
        public static string lsInvalidSpaceDotSyntaxLabel = "Windows does not fully support file and folder names with invalid space-dot syntax paths, where there is a space at the start or end of a file or folder name, or a dot at the end of a name. We highly recommend you rename these files and folders to prevent issues with restoring. By default, PrineRex will back-up these files and folders, however a warning is shown to ensure the client knows these paths exist and can regularly verify they are recoverable.";
        [LocalizedSetting]
        public static string lsInvalidSpaceDotSyntaxCheckBox = "Do not show space-dot path syntax warnings";

        /// <summary>
        /// An explicit static constructor runs before any of these fields is first read, so the
        /// Load call on this type always comes before the strings are used.
        /// </summary>
        static CommonLocalizedSettings()
        {
            LocalizedSettings.Load(typeof(CommonLocalizedSettings));
        }
    }
}
