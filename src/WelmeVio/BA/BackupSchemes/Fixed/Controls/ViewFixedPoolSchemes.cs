using System.Drawing;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    /// <summary>
    /// Builds the media pools of the fixed destination views: one column of pools, each in its
    /// frequency's colour, labelled with the scheme's backup names.
    /// </summary>
    internal static class FixedViewPools
    {
        private const int Left = 55;
        private const int FirstTop = 55;
        private const int Spacing = 80;

        /// <summary>
        /// Adds the index-th pool (from the top) to the view.
        /// </summary>
        public static PoolControl Add(ViewFixedBackupScheme view, int index, FrequencyType frequencyType, MediaImagesType mediaIcon, params string[] mediaItems)
        {
            PoolControl pool = new PoolControl();
            pool.AutoBorderColor = true;
            pool.BorderWidth = 1;
            pool.RectangleEdges = RectangleEdges.Top | RectangleEdges.Right | RectangleEdges.Bottom | RectangleEdges.Left;
            pool.CycleIcon = CycleType.none;
            pool.FrequencyType = frequencyType;
            pool.Heading = "";
            pool.Location = new Point(Left, FirstTop + index * Spacing);
            pool.MediaIcon = mediaIcon;
            pool.MediaItems = mediaItems;
            pool.Name = "poolControl" + (index + 1);
            pool.Size = new Size(120, 75);
            view.Controls.Add(pool);
            view.Controls.SetChildIndex(pool, 0);
            return pool;
        }

        public static string Day(int day)
        {
            return DaysOfWeek.Long.Get(day);
        }
    }

    /// <summary>
    /// Basic fixed destination scheme: one backup a weekday.
    /// </summary>
    [SettingContext("Basic fixed destination scheme, used in the wizard and when editing a job", "JS_schd_select_fixed_basic.jpg")]
    public class ViewFixedBasic : ViewFixedBackupScheme
    {
        private PoolControl poolControl1;

        public ViewFixedBasic()
        {
            poolControl1 = FixedViewPools.Add(this, 0, FrequencyType.Daily, MediaImagesType.document,
                FixedViewPools.Day(1), FixedViewPools.Day(2), PoolControl.DOTDOTDOT_MARKER, FixedViewPools.Day(5));
        }

        public ViewFixedBasic(string backupFileExtension)
            : base(backupFileExtension)
        {
            poolControl1 = FixedViewPools.Add(this, 0, FrequencyType.Daily, MediaImagesType.document,
                FixedViewPools.Day(1), FixedViewPools.Day(2), PoolControl.DOTDOTDOT_MARKER, FixedViewPools.Day(5));
            LabelMediaPoolsWithFileExtension(this);
            poolControl1.RedrawMe();
        }
    }

    /// <summary>
    /// N-week daily fixed destination scheme: one backup a weekday of each of N weeks.
    /// </summary>
    [SettingContext("Fixed destination scheme: N-week daily, used in the wizard and when editing a job", "JS_schd_select_fixed_nweekdaily.jpg")]
    public class ViewFixedNWeekDaily : ViewFixedBackupScheme
    {
        [LocalizedSettingVerification(2)]
        [LocalizedSetting]
        protected static string lsDayOfWeekN = "{0} {1}";

        public ViewFixedNWeekDaily(string backupFileExtension)
            : base(backupFileExtension)
        {
            PoolControl pool = FixedViewPools.Add(this, 0, FrequencyType.Daily, MediaImagesType.document,
                string.Format(lsDayOfWeekN, FixedViewPools.Day(1), 1), string.Format(lsDayOfWeekN, FixedViewPools.Day(2), 1),
                PoolControl.DOTDOTDOT_MARKER, string.Format(lsDayOfWeekN, FixedViewPools.Day(5), "N"));
            LabelMediaPoolsWithFileExtension(this);
            pool.RedrawMe();
        }
    }

    /// <summary>
    /// Daily imaging scheme: one image a weekday; the server is shown only where the image goes to
    /// a server (a NAS).
    /// </summary>
    [SettingContext("Fixed destination scheme: daily imaging, used in the wizard and when editing a job", "JS_schd_select_fixed_imaging.jpg")]
    public class ViewFixedDailyForImaging : ViewFixedBackupScheme
    {
        public ViewFixedDailyForImaging(bool showServer)
        {
            this.lblServer.Visible = showServer;
            this.picServer1.Visible = showServer;
            PoolControl pool = FixedViewPools.Add(this, 0, FrequencyType.Daily, MediaImagesType.hardDrive,
                FixedViewPools.Day(1), FixedViewPools.Day(2), PoolControl.DOTDOTDOT_MARKER, FixedViewPools.Day(5));
            pool.RedrawMe();
        }
    }

    /// <summary>
    /// Folder (file copy) versions of the fixed schemes: the pools of the scheme named by the
    /// backup history type, each a folder.
    /// </summary>
    [SettingContext("Fixed destination folder schemes, used in the wizard and when editing a job", "JS_schd_select_fixed_filecopy.jpg")]
    public class ViewFixedFileCopyBackupScheme : ViewFixedBackupScheme
    {
        public enum BackupHistoryType
        {
            basic,
            mostRecent,
            daily_nweekly,
            nweek_daily,
            gfs,
            intermediate,
            professional,
            monthBasedArchive
        }

        public ViewFixedFileCopyBackupScheme(string backupFileExtension, BackupHistoryType historyType)
            : base(backupFileExtension)
        {
            string dots = PoolControl.DOTDOTDOT_MARKER;
            string monday = FixedViewPools.Day(1), tuesday = FixedViewPools.Day(2), friday = FixedViewPools.Day(5);
            MediaImagesType folder = MediaImagesType.document;
            switch (historyType)
            {
                case BackupHistoryType.basic:
                case BackupHistoryType.nweek_daily:
                    FixedViewPools.Add(this, 0, FrequencyType.Daily, folder, monday, tuesday, dots, friday);
                    break;
                case BackupHistoryType.mostRecent:
                    FixedViewPools.Add(this, 0, FrequencyType.Daily, folder, DateTimeWords.DailyN(1));
                    break;
                case BackupHistoryType.daily_nweekly:
                    FixedViewPools.Add(this, 0, FrequencyType.Daily, folder, tuesday, dots, friday);
                    FixedViewPools.Add(this, 1, FrequencyType.Weekly, folder, DateTimeWords.WeekN(1), DateTimeWords.WeekN(2), dots, DateTimeWords.Week + " N");
                    break;
                case BackupHistoryType.gfs:
                case BackupHistoryType.intermediate:
                case BackupHistoryType.professional:
                    FixedViewPools.Add(this, 0, FrequencyType.Daily, folder, tuesday, dots, friday);
                    FixedViewPools.Add(this, 1, FrequencyType.Weekly, folder, DateTimeWords.WeekN(2), dots, DateTimeWords.WeekN(5));
                    FixedViewPools.Add(this, 2, FrequencyType.Monthly, folder, MonthsOfYear.Long.Get(1), dots, MonthsOfYear.Long.Get(11));
                    if (historyType != BackupHistoryType.gfs)
                        FixedViewPools.Add(this, 3, FrequencyType.Quarterly, folder, DateTimeWords.QuarterN(1), dots, DateTimeWords.QuarterN(4));
                    if (historyType != BackupHistoryType.intermediate)
                        FixedViewPools.Add(this, historyType == BackupHistoryType.gfs ? 3 : 4, FrequencyType.Yearly, folder, DateTimeWords.Year);
                    break;
                case BackupHistoryType.monthBasedArchive:
                    FixedViewPools.Add(this, 0, FrequencyType.Monthly, folder, MonthsOfYear.Long.Get(1), dots, MonthsOfYear.Long.Get(11));
                    FixedViewPools.Add(this, 1, FrequencyType.Quarterly, folder, DateTimeWords.QuarterN(1), dots, DateTimeWords.QuarterN(4));
                    FixedViewPools.Add(this, 2, FrequencyType.Yearly, folder, DateTimeWords.Year);
                    break;
            }
            foreach (System.Windows.Forms.Control control in this.Controls)
            {
                if (control is PoolControl)
                    ((PoolControl)control).RedrawMe();
            }
        }
    }

    /// <summary>
    /// Folder mirror scheme: one folder kept the same as the source.
    /// </summary>
    [SettingContext("Fixed destination folder mirror scheme, used in the wizard and when editing a job", "JS_schd_select_fixed_mirror.jpg")]
    public class ViewFixedFileCopyMirrorScheme : ViewFixedBackupScheme
    {
        [LocalizedSetting]
        protected static string lsMirror = "Mirror";

        public ViewFixedFileCopyMirrorScheme(string backupFileExtension)
            : base(backupFileExtension)
        {
            PoolControl pool = FixedViewPools.Add(this, 0, FrequencyType.Daily, MediaImagesType.document, lsMirror);
            pool.RedrawMe();
        }
    }
}
