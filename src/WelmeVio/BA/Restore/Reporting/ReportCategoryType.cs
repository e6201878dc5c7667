/*
 * Holds the restore report's category names as static strings. The static constructor gives them
 * English defaults and then hands the type to LocalizedSettings.Load.
 */
using WelmeVio.Globalization;
namespace WelmeVio.BA.Restore.Reporting
{
    public class ReportCategoryType
    {
        [LocalizedSetting]
        public static string ErrorsWarnings;
        [LocalizedSetting]
        public static string Summary;
        [LocalizedSetting]
        public static string Connection;
        [LocalizedSetting]
        public static string Snapshot;
        [LocalizedSetting]
        public static string Restore;
        [LocalizedSetting]
        public static string Process;
        static ReportCategoryType()
        {
            ErrorsWarnings = "Errors and warnings";
            Summary = "Restore summary";
            Connection = "Connections";
            Snapshot = "Snapshot";
            Restore = "Restore";
            Process = "System snapshot";
            // Runs after the defaults are assigned, so any value it sets for a LocalizedSetting
            // field replaces the English text.
            LocalizedSettings.Load(typeof(ReportCategoryType));

        }
    }
}
