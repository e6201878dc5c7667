/*
 * The three kinds of restore destination; each Description is the localizable label for that
 * option.
 */
using WelmeVio.Globalization;

namespace WelmeVio.Restore.RestoreDestination
{
    [LocalizedSetting]
    public enum RestoreDestinationType
    {
        [Description("Original location:")]
        OriginalLocation,
        [Description("Alternate path:")]
        AlternatePath,
        [Description("Alternate server:")]
        AlternateServer
    }
}
