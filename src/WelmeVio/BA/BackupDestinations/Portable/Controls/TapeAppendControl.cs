/*
 * Edits the append behaviour of a DirectTapeDrive: whether backups are appended and the used-space
 * threshold in percent. LoadMe copies the drive's values into the checkbox and track bar and
 * enables the control. SaveMe writes them back. The change handlers mark HasChanged and keep the
 * number label and dependent controls in step. A drive must be supplied through the constructor or
 * Setting before SaveMe runs.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    [SettingContext("Settings for the tape append", "JS_desttape.jpg")]
    public sealed partial class TapeAppendControl : SettingContainer, ISaveLoadableEndPoint
    {
        private DirectTapeDrive setting;

        public DirectTapeDrive Setting
        {
            set
            {
                this.setting = value;
            }
        }

        [Globalization.TargetedLocalizedSetting("lblFreeSpace", "Text")]
        private static string lsLblFreeSpace = "Automatically append if tape used space is less than";


        [Globalization.TargetedLocalizedSetting("chkAppendTape", "Text")]
        private static string lsChkAppendTape = "Append backup";

        public TapeAppendControl()
        {
            InitializeComponent();

            Globalization.LocalizedSettings.LocalizeControl(this, typeof(TapeAppendControl));
        }

        public TapeAppendControl(DirectTapeDrive setting)
            : this()
        {
            this.setting = setting;
        }

        private bool AppendEnabled
        {
            get
            {
                // Any AppendMode ordered above NoAppendToTape counts as appending; a null setting
                // counts as not appending.
                return (setting != null && setting.AppendMode > DirectTapeDrive.TapeAppendMode.NoAppendToTape);
            }
        }

        public override void LoadMe()
        {
            // The designer creates the control disabled; it only becomes usable once loaded.
            this.Enabled = true;

            chkAppendTape.Checked = this.AppendEnabled;

            // The track bar accepts 0 to 75, so the stored threshold must lie in that range.
            trkFreeSpaceThreshold.Value = (setting == null ? 50 : setting.AppendResetThresholdInPercentage);

            // Called directly because CheckedChanged does not fire when Checked keeps its value,
            // for example false staying false.
            enableIndividualComponents(this.AppendEnabled);

            base.LoadMe();
        }

        public override void SaveMe()
        {
            // A checked box always saves AllowAppendToTape, whatever other appending mode was
            // loaded.
            setting.AppendMode = (chkAppendTape.Checked ? DirectTapeDrive.TapeAppendMode.AllowAppendToTape : DirectTapeDrive.TapeAppendMode.NoAppendToTape);
            setting.AppendResetThresholdInPercentage = trkFreeSpaceThreshold.Value;

            base.SaveMe();
        }

        #region ------ UI LOGIC -------

        private void chkAppendTape_CheckedChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
            enableIndividualComponents(chkAppendTape.Checked);
        }

        private void trkFreeSpaceThreshold_ValueChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
            lblFreeSpaceThreshold.Text = trkFreeSpaceThreshold.Value.ToString();
        }

        private void enableIndividualComponents(bool enable)
        {
            // The checkbox itself stays enabled so appending can be switched back on.
            trkFreeSpaceThreshold.Enabled = enable;
            lblFreeSpace.Enabled = enable;
            lblFreeSpaceThreshold.Enabled = enable;
            labelPercent.Enabled = enable;
        }

        #endregion
    }
}
