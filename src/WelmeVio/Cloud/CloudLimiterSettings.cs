/*
 * Carries the GET and PUT requests-per-second limits as serializable settings.
 * CloudLimiterConfig.UpdateLimiterSettings reads both values and overwrites them in place.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Cloud
{
    [ClassSetting(section: ClassSectionType.AppConfig)]
    [Serializable]
    public class CloudLimiterSettings : SettingsBase
    {
        [Setting]
        private int maxGetRequestsPerSecond;
        [Setting]
        private int maxPutRequestsPerSecond;

        public int MaxGetRequestsPerSecond { get => maxGetRequestsPerSecond; set => maxGetRequestsPerSecond = value; }
        public int MaxPutRequestsPerSecond { get => maxPutRequestsPerSecond; set => maxPutRequestsPerSecond = value; }

        /// <summary>
        /// Both limits start at 0, and a config entry replaces them only if its ConditionAtLeast is
        /// 0 or lower.
        /// </summary>
        public CloudLimiterSettings() : this(0, 0)
        {
        }

        public CloudLimiterSettings(int maxGetRequestsPerSecond, int maxPutRequestsPerSecond)
        {
            this.maxGetRequestsPerSecond = maxGetRequestsPerSecond;
            this.maxPutRequestsPerSecond = maxPutRequestsPerSecond;
        }

        public CloudLimiterSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
