/*
 * Policy for files already present at the restore target; each member's Description is the
 * localizable text shown for it.
 */
using WelmeVio.Globalization;

namespace WelmeVio.Restore
{
    [LocalizedSetting]
    public enum OverwriteFileType
    {
        [Description("Do not overwrite existing files")]
        noOverwrite,
        [Description("Overwrite existing files")]
        overwriteExisting,
        [Description("Only overwrite older files")]
        overwriteNewer
    }

}
