using System;

namespace WelmeVio.BA.CloudCity.Schemes
{
    /// <summary>
    /// Cloud Most Recent Full backup scheme
    /// </summary>
    [Serializable]
    [Settings.ClassSetting(Settings.ClassSectionType.CloudSchedule)]
    public class CloudMostRecentFull : BA.BackupSchemes.Fixed.FixedMostRecentFull
    {
        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="capabilities">implementation capabilities</param>
        public CloudMostRecentFull(BackupEngines.EngineCapabilities capabilities)
            : base(capabilities)
        {
        }
        /// <summary>
        /// Initializes a new instance from serialized data
        /// </summary>
        /// <param name="info">serialization information</param>
        /// <param name="context">streaming context</param>
        public CloudMostRecentFull(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Indicates backup path customisation is not allowed
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // Always false, whatever capabilities the constructor received, so users cannot
                // change the backup path; each scheduled instance is pointed at a new
                // CloudLocation instead.
                return (false);
            }
        }

        /// <summary>
        /// Indicates scheme details cannot be customised
        /// </summary>
        public override bool AllowCustomizeSchemeDetails
        {
            // Overridden together with AllowCustomiseBackupPath so that users can change neither
            // setting.
            get
            {
                // Always false, including for instances restored from serialized data, because
                // this getter returns a constant and reads no stored state.
                return (false);
            }
        }

        /// <summary>
        /// Links each created schedule instance to the cloud location
        /// </summary>
        /// <param name="si">the instance created</param>
        /// <param name="mediumLabel">the medium label (for removable media)</param>
        protected override void CustomiseScheduleInstance(BA.BackupSchemes.ScheduleInstance si, string mediumLabel)
        {
            ((BA.BackupSchemes.BackupInstance)si).LinkedGenericMedium = new BA.CloudCity.Destinations.CloudLocation();
        }
    }
}
