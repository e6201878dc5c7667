/*
 * Format of file notifications: Text (0) or HTML (1), with display texts.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.GlobalSelections.File
{
    [LocalizedSetting]
    public enum FileNotificationType
    {
        [Description("Text")]
        Text = 0,
        [Description("HTML")]
        HTML = 1,
    }
}
