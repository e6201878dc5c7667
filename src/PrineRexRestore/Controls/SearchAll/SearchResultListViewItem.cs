using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Text;

namespace PrineRexRestore.Controls.SearchAll
{
    /// <summary>
    /// A file found by the search, as a row of the results: its name, its number of versions (the
    /// arrow image when there are earlier ones to show), when it was changed, its size, the backup
    /// it is in and its folder. The row's name is the file's path, its tag the result.
    /// </summary>
    public class SearchResultListViewItem : ListViewItem
    {
        [LocalizedSetting]
        static string lsName = "Name";
        [LocalizedSetting]
        static string lsVersions = "Versions";
        [LocalizedSetting]
        static string lsModified = "Modified";
        [LocalizedSetting]
        static string lsSize = "Size";
        [LocalizedSetting]
        static string lsBackup = "Backup";
        [LocalizedSetting]
        static string lsBackupDate = "Backup date";
        [LocalizedSetting]
        static string lsFolder = "Folder";
        [LocalizedSetting]
        static string lsShowVersions = "Click arrow to show previous versions";

        public SearchResultListViewItem(SearchResult result)
        {
            Tag = result;
            Name = result.FilePath;
            // An earlier version (a count of 0 or below) is named as the restore will name it.
            Text = result.OtherVersionsCount > 0 ? result.FileName : result.FileVersionName;
            SubItems.Add(result.OtherVersionsCount > 0 ? result.OtherVersionsCount.ToString() : string.Empty);
            SubItems.Add(result.FileInformation == null ? string.Empty : result.FileInformation.ModificationTime.ToLocalTime().ToString("g"));
            SubItems.Add(result.FileInformation == null ? string.Empty : SimpleByteSizeFormatter.FormatSize(result.FileInformation.Size));
            SubItems.Add(result.BackupJobName);
            SubItems.Add(result.BackupJobDate.ToLocalTime().ToString("g"));
            SubItems.Add(System.IO.Path.GetDirectoryName(result.FilePath));
            ImageIndex = result.OtherVersionsCount > 1 ? 1 : 0;
            if (result.OtherVersionsCount > 1)
            {
                ToolTipText = lsShowVersions;
            }
        }

        public static ColumnHeader[] GetColumnHeader()
        {
            return new[]
            {
                new ColumnHeader { Text = lsName, Width = 200 },
                new ColumnHeader { Text = lsVersions, Width = 60 },
                new ColumnHeader { Text = lsModified, Width = 110 },
                new ColumnHeader { Text = lsSize, Width = 70 },
                new ColumnHeader { Text = lsBackup, Width = 100 },
                new ColumnHeader { Text = lsBackupDate, Width = 110 },
                new ColumnHeader { Text = lsFolder, Width = 250 },
            };
        }
    }
}
