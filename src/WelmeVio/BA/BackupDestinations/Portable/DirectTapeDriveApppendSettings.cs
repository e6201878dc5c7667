namespace WelmeVio.BA.BackupDestinations.Portable
{
    using System;
    using Settings;
    using System.Runtime.Serialization;

    /// <summary> Direct tape settings for append across executables </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Current)]
    public class DirectTapeDriveApppendSettings : SettingsBase
    {
        /// <summary> Job key, to save settings across executable instances </summary> 
        [KeySetting]
        public string JobKey;

        /// <summary> Whether the next backup rewinds the tape when in append mode </summary> 
        [Setting]
        public bool RewindInNextBackupIfAppend;

        /// <summary> Constructor </summary>
        /// <param name="jobKey">Job key</param>
        public DirectTapeDriveApppendSettings(string jobKey)
        {
            // Default applies only when LoadSettings finds no saved value for this job key; the
            // key must be set first so the load finds this job's entry.
            this.JobKey = jobKey;
            this.RewindInNextBackupIfAppend = true;

            // Load must run before Init so the settings upgrade check sees the stored values, not
            // the defaults.
            LoadSettings();
            Init();
        }

        /// <summary> Serialize settings </summary>
        public void Save()
        {
            SaveSettings();
        }

        /// <summary> Needed constructor for the system to be serialized as part of other objects </summary>
        /// <param name="info">Parameter required for the system to serialize as part of other objects</param>
        /// <param name="context">Parameter required for the system to serialize as part of other objects</param>
        public DirectTapeDriveApppendSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

        /// <summary>
        /// Deserialization bypasses the keyed constructor, so the upgrade check is repeated here.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            this.Init();
        }

        /// <summary> Library constructor </summary>
        private void Init()
        {
            CheckSettingsUpgrade();
        }
    }
}
