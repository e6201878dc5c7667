using WelmeVio.Statistics;
using System;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Holds information about object immutability settings.
    /// </summary>
    public class CloudObjectLockStats : ICloudObjectLockStats
    {
        /// <summary>
        /// Container name.
        /// </summary>
        public string ContainerName { get; internal set; }

        /// <summary>
        /// True if immutability is enabled.
        /// </summary>
        public bool IsImmutabilityEnabled { get; internal set; }

        /// <summary>
        /// Immutability type.
        /// </summary>
        public string ImmutabilityType { get; internal set; }

        /// <summary>
        /// Retention period.
        /// </summary>
        public DateTime? RetentionPeriodExpiresOn { get; internal set; }
    }
}
