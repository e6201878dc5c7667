/*
 * A settings panel with one checkbox that reads and writes the DeleteOldBackups flag of an
 * IDeleteOldBackupsProperty. The designer builds the panel disabled. LoadMe enables it, runs the
 * base load and then copies the stored flag into the checkbox. SaveMe writes the checkbox back to
 * the setting before the base save runs. Ticking or unticking the box marks the container as
 * changed, and ToExpandableControl wraps the panel under the localized options title.
 */
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Controls
{
    using System;
    using System.Windows.Forms;

    using WelmeVio.Settings;
    using WelmeVio.Globalization;

    [SettingContext("Delete old backup options, used in job destinations that allow old backups to be deleted", "Nas_set.jpg")]
    public sealed partial class DeleteOldBackupsOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting("label1", "Text")]
        static string lsLabel1Text = "Delete previous backup";

        [TargetedLocalizedSetting("deleteOldBackupsLabel", "Text")]
        static string lsDeleteOldBackupsLabelText = "Select this option to delete the previous backup before starting a new one.  This may resolve errors received when overwriting old backups.  Selecting this option will make your backups slower.";

        [TargetedLocalizedSetting("deleteOldBackupsCheckBox", "Text")]
        static string lsDeleteOldBackupsCheckBoxText = "Delete previous backup";

        [LocalizedSetting]
        static string lsOptionsTitle = "Trouble-shooting options";

        /// <summary>
        /// Null when the parameterless constructor is used. LoadMe and SaveMe pass it on unchecked,
        /// so a setting must be supplied before either of them runs.
        /// </summary>
        private IDeleteOldBackupsProperty setting;

        static DeleteOldBackupsOptionsControl()
        {
            // Loads the localized values of the static strings once per type, before any instance
            // constructor calls LocalizeControl.
            LocalizedSettings.Load(typeof(DeleteOldBackupsOptionsControl));
        }

        public DeleteOldBackupsOptionsControl()
            : this(null)
        {
        }
        public DeleteOldBackupsOptionsControl(IDeleteOldBackupsProperty setting)
        {
            this.setting = setting;
            InitializeComponent();

            // Runs after InitializeComponent because the controls named in the
            // TargetedLocalizedSetting attributes must exist before their Text can be replaced.
            LocalizedSettings.LocalizeControl(this, typeof(DeleteOldBackupsOptionsControl));
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.Normal, helpLink);
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void LoadSettings(IDeleteOldBackupsGetProperty setting)
        {
            // If the loaded value differs from the box's current state, CheckedChanged fires and
            // sets HasChanged.
            this.deleteOldBackupsCheckBox.Checked = setting.DeleteOldBackups;
        }

        /// <summary>
        /// Loads the control.
        /// </summary>
        public override void LoadMe()
        {
            // Undoes the designer's Enabled = false, so the box can only be used once a load has
            // happened.
            base.Enabled = true;
            base.LoadMe();
            this.LoadSettings(this.setting);
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void SaveSettings(IDeleteOldBackupsSetProperty setting)
        {
            setting.DeleteOldBackups = this.deleteOldBackupsCheckBox.Checked;
        }

        /// <summary>
        /// Saves the control.
        /// </summary>
        public override void SaveMe()
        {
            // The flag is written before the base save, so the setting is up to date when that
            // save runs.
            this.SaveSettings(this.setting);
            base.SaveMe();
        }

        private void deleteOldBackupsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            base.HasChanged = true;
        }
    }
}
