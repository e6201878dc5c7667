/*
 * Describes one rate limit rule: the service URL fragment it applies to, with a blank value
 * meaning the default rule, and the requests-per-second value to impose. It also holds flags for
 * override and user-defined inclusion, and the inclusive range of current limits it may replace.
 * Equality and hashing are value based, so configurations can be compared as sets of entries.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Cloud
{
    [ClassSetting(section: ClassSectionType.AppConfig)]
    [Serializable]
    public class CloudLimiterConfigEntry : SettingsBase, IEquatable<CloudLimiterConfigEntry>
    {
        [Setting]
        string _serviceUrl;

        [Setting]
        int _maxRps;

        [Setting]
        bool _allowOverride;

        [Setting]
        bool _includeUserDefined;

        [Setting]
        int _conditionAtLeast;

        [Setting]
        int? _conditionAtMost;

        public CloudLimiterConfigEntry() { }

        public CloudLimiterConfigEntry(string serviceUrl, int maxRps, bool allowOverride, bool includeUserDefined, int conditionAtLeast, int? conditionAtMost)
        {
            _serviceUrl = serviceUrl;
            _maxRps = maxRps;
            _allowOverride = allowOverride;
            _includeUserDefined = includeUserDefined;
            _conditionAtLeast = conditionAtLeast;
            _conditionAtMost = conditionAtMost;
        }

        public CloudLimiterConfigEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Null, empty and whitespace URLs all mark the default entry, which CloudLimiterConfig
        /// selects for an empty destination or when no URL entry matched.
        /// </summary>
        public bool IsServiceUrlDefault => string.IsNullOrWhiteSpace(ServiceUrl);
        public string ServiceUrl => _serviceUrl;
        public int MaxRps => _maxRps;
        public bool AllowOverride => _allowOverride;
        public bool IncludeUserDefined => _includeUserDefined;
        public int ConditionAtLeast => _conditionAtLeast;
        /// <summary>
        /// A missing upper bound becomes int.MaxValue, so the range is open-ended. Because Equals
        /// and ToString both read this property, a null bound and int.MaxValue count as the same.
        /// </summary>
        public int ConditionAtMost => _conditionAtMost ?? int.MaxValue;

        public bool Equals(CloudLimiterConfigEntry other)
        {
            if (other is null)
            {
                return false;
            }

            if (this.ServiceUrl != other.ServiceUrl)
            {
                return false;
            }
            if (this.MaxRps != other.MaxRps)
            {
                return false;
            }
            if (this.AllowOverride != other.AllowOverride)
            {
                return false;
            }
            if (this.IncludeUserDefined != other.IncludeUserDefined)
            {
                return false;
            }
            if (this.ConditionAtLeast != other.ConditionAtLeast)
            {
                return false;
            }
            if (this.ConditionAtMost != other.ConditionAtMost)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return $"{ServiceUrl}/{MaxRps}/{AllowOverride}/{IncludeUserDefined}/{ConditionAtLeast}/{ConditionAtMost}";
        }

        /// <summary>
        /// Hashes the same text that ToString builds from every compared field, so entries that are
        /// equal under Equals share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
