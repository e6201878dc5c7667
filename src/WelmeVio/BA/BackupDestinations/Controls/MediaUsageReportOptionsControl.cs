/*
 * A settings panel that edits a BackupDestination's MediaUsageWarningThreshold, the percentage of
 * capacity shown in the labels, through a numeric box with minimum 1, step 5 and designer default
 * 10. LoadMe copies the destination's value into the box, and SaveMe writes it back only when it
 * differs. Both methods clear HasChanged afterwards. Without a destination, loading and saving
 * leave the box as it is.
 */
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations;
using System;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupDestinations.Controls
{
    public partial class MediaUsageReportOptionsControl : SettingContainer
    {
        [TargetedLocalizedSetting("lblMediaSizeWarningThreshold2", "Text")]
        private static string lsLblMediaSizeWarningThreshold2Text = "% of the total capacity of the destination.";

        [TargetedLocalizedSetting("lblMediaSizeWarningThreshold1", "Text")]
        private static string lsLblMediaSizeWarningThreshold1Text = "Warn when backups exceed ";

        [LocalizedSetting]
        public static string lsTitle = "Media Usage report options";

        private BackupDestination _destination;

        static MediaUsageReportOptionsControl()
        {
            LocalizedSettings.Load(typeof(MediaUsageReportOptionsControl));
        }

        public MediaUsageReportOptionsControl()
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(MediaUsageReportOptionsControl));
            // Also marks a change while the user is typing, before NumericUpDown commits the text
            // to Value.
            this.thresholdUpDown.TextChanged += new EventHandler(this.thresholdUpDown_ValueChanged);
        }

        public MediaUsageReportOptionsControl(BackupDestination destination)
            : this()
        {
            _destination = destination;
        }
        public override void LoadMe()
        {
            base.LoadMe();
            if (_destination != null)
            {
                // NumericUpDown throws if the value is outside Minimum 1 and the default Maximum
                // of 100.
                thresholdUpDown.Value = _destination.MediaUsageWarningThreshold;
            }
            // Cleared after the assignment because setting Value fires ValueChanged, which sets
            // HasChanged.
            HasChanged = false;
        }

        public override void SaveMe()
        {
            if (_destination != null && _destination.MediaUsageWarningThreshold != thresholdUpDown.Value)
            {
                // For example, a box value of 25 is stored as 25u, and an unchanged value skips
                // the write.
                _destination.MediaUsageWarningThreshold = Convert.ToUInt32(thresholdUpDown.Value);
            }
            base.SaveMe();
            // Cleared after the base save, so a successful save leaves the panel unmodified.
            HasChanged = false;
        }

        private void thresholdUpDown_ValueChanged(object sender, EventArgs e)
        {
            base.HasChanged = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
