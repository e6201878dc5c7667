/*
 * Hosts one checkbox that switches verification scope limits on or off, with one child settings
 * row below it for each scope the job's engine offers. Setting BackupJob to a different job builds
 * those rows, or hides the whole control when the engine offers no scope. LoadMe and SaveMe are
 * passed on to each child row, and toggling the checkbox enables or disables every row. The
 * checkbox starts from the first scope's Enabled flag. The checkbox value itself is not saved
 * here; the random-files row, for instance, saves its own Enabled state instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupVerification.Controls
{
    public partial class BackupVerificationScopeLimitControl : WelmeVio.Windows.Forms.Components.SettingContainer
    {
        [TargetedLocalizedSetting("chkScopeLimitEnabled", "Text")]
        private static string lsChkScopeLimitEnabledText = "Limit test restore job";

        #region Static Constructors
        static BackupVerificationScopeLimitControl()
        {
            LocalizedSettings.Load(typeof(BackupVerificationScopeLimitControl));
        }
        #endregion

        #region Private Variables
        private BackupJob _job;
        #endregion

        #region Constructor
        public BackupVerificationScopeLimitControl()
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(BackupVerificationScopeLimitControl));
        }
        #endregion

        #region Properties
        public BackupJob BackupJob
        {
            get { return _job; }
            set
            {
                // Rows are built only when a different job is assigned; assigning the same job
                // again does nothing.
                if (_job != value)
                {
                    _job = value;
                    Populate();
                }
            }
        }
        #endregion

        #region Base Overrides
        public override void LoadMe()
        {
            base.LoadMe();

            var controls = ScopLimiterControls;

            // Every non-checkbox control in the table must be a SettingContainer, or this cast
            // throws.
            foreach (var control in controls)
                ((SettingContainer)control).LoadMe();
        }

        public override void SaveMe()
        {
            base.SaveMe();

            var controls = ScopLimiterControls;

            foreach (var control in controls)
                ((SettingContainer)control).SaveMe();
        }
        #endregion

        #region Private Properties
        private IEnumerable<IBackupVerificationScope> ScopeLimiters
        {
            get
            {
                var engine = _job.BackupEngine as IBackupVerificationEngine;
                // If the engine is not a verification engine or returns null, the result is an
                // empty sequence, which Populate takes as nothing to show.
                return engine?.GetBackupVerificationScope() ?? Enumerable.Empty<IBackupVerificationScope>();
            }
        }

        private IEnumerable<Control> ScopLimiterControls
        {
            get
            {
                // Everything in the table except the checkbox counts as a scope row.
                foreach (Control control in tableLayout.Controls)
                    if (control != chkScopeLimitEnabled)
                        yield return control;
            }
        }
        #endregion

        #region Private Methods
        private void Populate()
        {
            if (!ScopeLimiters.Any())
            {
                Visible = false;
                return;
            }

            SetupScopeLimiterControls();
        }

        private void SetupScopeLimiterControls()
        {
            tableLayout.SuspendLayout();

            var limiters = ScopeLimiters;
            var limiterCount = limiters.Count();

            // The designer starts with two rows, the checkbox and a filler row, so two scopes
            // bring RowCount to 4.
            tableLayout.RowCount += limiterCount;

            // The percent-sized filler style is removed, one auto-size style is added per scope,
            // and then the filler is added back last. With two scopes, [auto, 100%] becomes [auto,
            // auto, auto, 100%], so the scope rows sit between the checkbox and the row that takes
            // up spare space.
            var rowStyle = tableLayout.RowStyles[1];
            tableLayout.RowStyles.RemoveAt(1);

            for (int i = 0; i < limiterCount; i++)
                tableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            tableLayout.RowStyles.Add(rowStyle);

            // Row 0 holds the checkbox, so scope rows start at 1.
            var rowPosition = 1;
            IBackupVerificationScope firstScopeLimiter = null;

            foreach (var scopeLimit in limiters)
            {
                Control control = null;

                if (firstScopeLimiter == null)
                    firstScopeLimiter = scopeLimit;

                // A scope type with no matching control gets no row, though a row style was still
                // added for it.
                if (scopeLimit is BackupVerificationRandomFilesScope)
                    control = new BackupVerificationRandomFilesScopeControl(_job);

                if (scopeLimit is BackupVerificationTimeLimitingScope)
                    control = new BackupVerificationTimeLimitingScopeControl(_job);

                if (control != null)
                    tableLayout.Controls.Add(control, 0, rowPosition++);
            }

            // Setting Checked to the value it already has raises no CheckedChanged, so in that
            // case the handler is called directly to apply the state to the new rows; otherwise
            // assigning Checked raises it.
            if (chkScopeLimitEnabled.Checked == firstScopeLimiter.Enabled)
                chkScopeLimitEnabled_CheckedChanged(chkScopeLimitEnabled, EventArgs.Empty);
            else
                chkScopeLimitEnabled.Checked = firstScopeLimiter.Enabled;

            tableLayout.ResumeLayout();
        }
        #endregion

        #region Events
        private void chkScopeLimitEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // Every toggle marks the control changed, including the direct call made while the
            // rows are built.
            HasChanged = true;

            foreach (Control control in ScopLimiterControls)
            {
                // SettingContainer rows go through their Enable override so their inner inputs
                // follow; other controls only get Enabled set.
                var container = control as SettingContainer;

                if (container != null)
                    container.Enable(chkScopeLimitEnabled.Checked);
                else
                    control.Enabled = chkScopeLimitEnabled.Checked;
            }
        }
        #endregion
    }
}
