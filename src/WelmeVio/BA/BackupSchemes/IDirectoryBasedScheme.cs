/*
 * Scheme traits: whether reports are collated, and directory settings in which mirror mode is
 * read-only.
 */
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupSchemes
{
    public interface ICanCollateReports
    {
        bool IsReportCollationEnabled { get; }
    }

    public interface IDirectoryBasedScheme
    {
        bool UseHardLinks { get; set; }
        bool IsMirrorMode { get; }
        string BackupDirectory { get; set; }
    }
}
