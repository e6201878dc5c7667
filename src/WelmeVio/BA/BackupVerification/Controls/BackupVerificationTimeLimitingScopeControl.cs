using System;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupVerification.Controls
{
    /// <summary>
    /// Edits the time limit of a verification job: the verification stops once it has run for the
    /// given hours and minutes.
    /// </summary>
    public partial class BackupVerificationTimeLimitingScopeControl : WelmeVio.Windows.Forms.Components.SettingContainer
    {
        #region Static Constructors
        static BackupVerificationTimeLimitingScopeControl()
        {
            LocalizedSettings.Load(typeof(BackupVerificationTimeLimitingScopeControl));
        }
        #endregion

        #region Private Variables
        private BackupVerificationTimeLimitingScope _settings;
        #endregion

        #region Constructor
        public BackupVerificationTimeLimitingScopeControl(BackupJob job)
        {
            var engine = job.BackupEngine as IBackupVerificationEngine;
            _settings = engine.GetBackupVerificationScope().OfType<BackupVerificationTimeLimitingScope>().FirstOrDefault();

            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(BackupVerificationTimeLimitingScopeControl));
        }
        #endregion

        #region Base Overrides
        public override void LoadMe()
        {
            base.LoadMe();

            numHours.Value = _settings.HoursLimit;
            numMinutes.Value = _settings.MinutesLimit;
            this.Enabled = _settings.Enabled;
        }

        public override void SaveMe()
        {
            _settings.HoursLimit = Convert.ToInt32(numHours.Value);
            _settings.MinutesLimit = Convert.ToInt32(numMinutes.Value);
            _settings.Enabled = Enabled;

            base.SaveMe();
        }
        #endregion

        #region Events
        private void ControlEnabledChanged(object sender, EventArgs e)
        {
            numHours.Enabled = Enabled;
            numMinutes.Enabled = Enabled;
        }

        private void Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        [TargetedLocalizedSetting("lblCaption", "Text")]
        private static string lsLblCaptionText = "Stop verifying after";

        [TargetedLocalizedSetting("lblHours", "Text")]
        private static string lsLblHoursText = "hours";

        [TargetedLocalizedSetting("lblMinutes", "Text")]
        private static string lsLblMinutesText = "minutes";
        #endregion
    }
}
