using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BitLocker;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.WinImage.Controls
{
    /// <summary>
    /// The step after a job onto a BitLocker encrypted drive is set up: the drive's BitLocker
    /// password and key location, kept in the job's BitLocker destination.
    /// </summary>
    [SettingContext("BitLocker encryption step of the job wizard", "Exthdd_set.jpg")]
    public class WinImageEnginePostStepControlBitlockerEncryption : AutosizingSettingContainer
    {
        [LocalizedSetting]
        private static string lsTitle = "BitLocker encryption";

        private readonly BitLockerOptionsControl options;

        static WinImageEnginePostStepControlBitlockerEncryption()
        {
            LocalizedSettings.Load(typeof(WinImageEnginePostStepControlBitlockerEncryption));
        }

        public WinImageEnginePostStepControlBitlockerEncryption(BackupJob job)
        {
            this.Text = lsTitle;
            this.options = new BitLockerOptionsControl((BitLockerDestination)job.Destination);
            this.options.Dock = DockStyle.Fill;
            this.Controls.Add(this.options);
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            return this.options.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }

        public override void LoadMe()
        {
            this.options.LoadMe();
        }

        public override void SaveMe()
        {
            this.options.SaveMe();
        }
    }
}
