/*
 * Persists two wbadmin-related flags and offers helpers around them. Constructing an instance
 * loads the stored values, then runs the version upgrade. For data stored below version 1, the
 * upgrade turns the Hyper-V parameter flag off, and SaveOnSettingsUpgrade asks the base class to
 * save the result.
 */
using System;
using WelmeVio.SupportedApplications;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    [Serializable]
    [ClassSetting(ClassSectionType.Group)]
	public class ImageBackupSettingsCheck : SettingsBase
	{
        [Setting]
        private bool hasCheckedSettings = false;
        [Setting]
        private bool disableWbadminHypervParameter = false;

		/// <summary>
		/// Constructor should load the settings and check for settings upgrade.
		/// </summary>
		public ImageBackupSettingsCheck()
		{
			LoadSettings();
			CheckSettingsUpgrade();
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		public ImageBackupSettingsCheck(
			System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

        public bool IsSettingEditable
        {
            get
            {
                // Editable only on Vista and later.
                return !WindowsInfo.Instance.PreVista;
            }
        }

        public bool HasCheckedSettings
        {
            get
            {
                return this.hasCheckedSettings;
            }
            // The setter does not persist the value; SaveMe must be called to store it.
            set
            {
                this.hasCheckedSettings = value;
            }
        }

        public bool DisableWbadminHypervParameter
        {
            get
            {
                return this.disableWbadminHypervParameter;
            }
        }

        public bool SetIncrementalBackup()
        {
            // Only a full global backup type is switched; any other type returns false and nothing
            // changes.
            if (WbadminGlobalSettings.BackupType == BackupType.full)
            {
                WbadminGlobalSettings.BackupType = BackupType.incremental;
                // The value is read back to confirm the global setting actually changed; false
                // also means it was not full to begin with.
                return WbadminGlobalSettings.BackupType == BackupType.incremental;
            }

            return false;
        }

        public void SaveMe()
        {
            this.SaveSettings();
        }

        public override Int32 CurrentSettingsVersion
        {
            get { return 1; }
        }

        protected override bool HandleSettingsUpgrade()
        {
            base.HandleSettingsUpgrade();

            // Settings stored before version 1 get the flag turned off explicitly.
            if (this.settingsVersion < 1)
            {
                disableWbadminHypervParameter = false;
            }

            return true;
        }

        protected override bool SaveOnSettingsUpgrade
        {
            get
            {
                // True asks the base class to save after an upgrade runs, so the new version and
                // values are written back.
                return true;
            }
        }
    }
}
