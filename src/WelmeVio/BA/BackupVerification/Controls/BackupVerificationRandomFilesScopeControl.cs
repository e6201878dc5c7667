/*
 * Edits the random-files scope of a verification job. It finds the
 * BackupVerificationRandomFilesScope among the job engine's scopes. LoadMe shows that scope's
 * percentage in the numeric box, and SaveMe writes the box value back. The control's own Enabled
 * state stands for the scope's Enabled flag, so LoadMe and SaveMe copy it in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupVerification.Controls
{
    public partial class BackupVerificationRandomFilesScopeControl : WelmeVio.Windows.Forms.Components.SettingContainer
    {
        #region Static Constructors
        static BackupVerificationRandomFilesScopeControl()
        {
            LocalizedSettings.Load(typeof(BackupVerificationRandomFilesScopeControl));
        }
        #endregion

        #region Private Variables
        private BackupVerificationRandomFilesScope _settings;
        #endregion

        #region Constructor
        public BackupVerificationRandomFilesScopeControl(BackupJob job)
        {
            // The job's engine must implement IBackupVerificationEngine and offer a random-files
            // scope; otherwise engine or _settings is null.
            var engine = job.BackupEngine as IBackupVerificationEngine;
            _settings = engine.GetBackupVerificationScope().OfType<BackupVerificationRandomFilesScope>().FirstOrDefault();

            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(BackupVerificationRandomFilesScopeControl));
        }
        #endregion

        #region Base Overrides
        public override void Enable(bool enable)
        {
            numPercentage.Enabled = enable;

            base.Enable(enable);
        }

        public override void LoadMe()
        {
            base.LoadMe();

            // The box accepts 1 to 100, the designer minimum and the NumericUpDown default
            // maximum. A stored percentage outside that range makes this assignment throw.
            numPercentage.Value = _settings.PercentageToVerify;
            this.Enabled = _settings.Enabled;
        }

        public override void SaveMe()
        {
            _settings.PercentageToVerify = Convert.ToInt32(numPercentage.Value);
            _settings.Enabled = Enabled;

            base.SaveMe();
        }

        public override bool ValidateMe(System.Collections.Generic.List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }    
        #endregion

        #region Events
        /// <summary>
        /// Keeps the numeric box in step whenever Enabled changes, whatever changed it.
        /// </summary>
        private void ControlEnabledChanged(object sender, EventArgs e)
        {
            numPercentage.Enabled = Enabled;
        }

        /// <summary>
        /// Any change of value marks the container changed so that the edit is saved.
        /// </summary>
        private void Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        [TargetedLocalizedSetting("lblCaption", "Text")]
        private static string lsLblCaptionText = "Randomly select % of files";
        #endregion
    }
}
