/*
 * Reads and writes setup and migration state in the Windows registry through RegistryKeyEx, using
 * a hive and two key paths held per instance. Strings and plain integers live under RegistryKey,
 * while version-stamped completion flags and the last crypto time live under BaseRegistryKey. Most
 * properties pair a getter with a Get... method that returns a caller-supplied default when the
 * read throws. The static constructor sets the hive default, and instances take their keys and
 * major version from BasicPreferences unless they are given explicitly.
 */
using System;

using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Win32;
using Microsoft.Win32;

namespace WelmeVio.PrineRex.Setup
{
    [Serializable]
    public class PrineRexRegistry
    {
        [NonSetting] public static readonly string InstallDirectoryValueName;
        [NonSetting] public string RegistryKey;
        [NonSetting] public string BaseRegistryKey;
        [NonSetting] public int MajorVersionNumber;
        /// <summary>
        /// This is the only field marked StaticSetting, and each new instance copies it into its
        /// own RegistryHive during construction.
        /// </summary>
        [StaticSetting] public static RegistryHive PrineRexRegistryHive;
        [NonSetting] public RegistryHive RegistryHive;

        static PrineRexRegistry()
        {
            InstallDirectoryValueName = "InstallDirectory";
            // Assigned before StaticSettings.Load, so the field already holds LocalMachine when
            // Load runs.
            PrineRexRegistryHive = RegistryHive.LocalMachine;
            StaticSettings.Load(typeof(PrineRexRegistry));
        }

        /// <summary>
        /// Stored under RegistryKey. The getter lets read exceptions through, while GetVersion
        /// returns defaultVersion instead.
        /// </summary>
        public string Version
        {
            get
            {
                return this.GetStringValue("Version");
            }
            set
            {
                this.SetValue("Version", value);
            }
        }
        public string GetVersion(string defaultVersion)
        {
            return this.GetStringValue("Version", defaultVersion);
        }

        public string InstallDirectory
        {
            get
            {
                return this.GetStringValue(InstallDirectoryValueName);
            }
            set
            {
                this.SetValue(InstallDirectoryValueName, value);
            }
        }
        public string GetInstallDirectory(string defaultInstallDirectory)
        {
            return this.GetStringValue(InstallDirectoryValueName, defaultInstallDirectory);
        }

        /// <summary>
        /// Kept as a raw string. No parsing or validation happens here.
        /// </summary>
        public string MockDaylightSavingsAdjustment
        {
            get
            {
                return this.GetStringValue("MockDaylightSavingsAdjustment");
            }
            set
            {
                this.SetValue("MockDaylightSavingsAdjustment", value);
            }
        }
        public string GetMockDaylightSavingsAdjustment(string defaultMockDaylightSavingsAdjustment)
        {
            return this.GetStringValue("MockDaylightSavingsAdjustment", defaultMockDaylightSavingsAdjustment);
        }

        /// <summary>
        /// Stored under BaseRegistryKey as a version number rather than a 1/0 flag. The setter
        /// writes MajorVersionNumber, and the getter reads through GetIntValueBaseCompare, letting
        /// read exceptions through.
        /// </summary>
        public virtual bool SetupWizardCompleted
        {
            get
            {
                return this.GetIntValueBaseCompare("SetupWizardCompleted");
            }
            set
            {
                SetValueBase("SetupWizardCompleted", this.MajorVersionNumber);
            }
        }

        public virtual DateTime LastCryptoDateTime
        {
            get
            {
                // A missing or unreadable value comes back as 0 and maps to DateTime.MinValue.
                // Writing MinValue stores 0, because its ticks and Kind are both zero, so it
                // round-trips.
                long scheduledTimeBinary = GetLongValueBase("LastCrypto", 0);
                if (scheduledTimeBinary == 0)
                {
                    return DateTime.MinValue;
                }
                return DateTime.FromBinary(scheduledTimeBinary);
            }
            set
            {
                // ToBinary keeps the DateTime Kind together with the ticks, so FromBinary in the
                // getter restores both.
                SetValueBase("LastCrypto", value.ToBinary());
            }
        }

        /// <summary>
        /// With MajorVersionNumber 9, a stored 8 reads false and a stored 9 or 10 reads true.
        /// Moving to a new major version therefore makes these flags read as not done. Read
        /// exceptions propagate to the caller.
        /// </summary>
        private bool GetIntValueBaseCompare(string valueName)
        {
            // Compatibility values stored as 1, 8+ (current major version)
            return this.MajorVersionNumber < 8 ? this.GetIntValueBase(valueName) == 1 : this.GetIntValueBase(valueName) >= this.MajorVersionNumber;
        }
        /// <summary>
        /// The empty catch falls through to return defaultValue for any exception, including one
        /// raised while reading the base key.
        /// </summary>
        private bool GetIntValueBaseCompare(string valueName, bool defaultValue)
        {
            try
            {
                return this.GetIntValueBaseCompare(valueName);
            }
            catch
            {
            }
            return defaultValue;
        }
        public virtual bool GetSetupWizardCompleted(bool defaultSetupWizardCompleted)
        {
            return GetIntValueBaseCompare("SetupWizardCompleted", defaultSetupWizardCompleted);
        }

        /// <summary>
        /// Kept under RegistryKey as 1/0 with the value name MigrationWizardCompleted. The getter
        /// turns read errors into false instead of throwing.
        /// </summary>
        public virtual bool MigrationWizardV3Completed
        {
            get
            {
                return this.GetBoolForIntValue("MigrationWizardCompleted");
            }
            set
            {
                SetIntForBoolValue("MigrationWizardCompleted", value);
            }
        }
        public virtual bool GetMigrationWizardV3Completed(bool defaultMigrationWizardV3Completed)
        {
            return GetBoolForIntValue("MigrationWizardCompleted", defaultMigrationWizardV3Completed);
        }

        /// <summary>
        /// Uses the same version-stamped scheme under BaseRegistryKey as SetupWizardCompleted.
        /// </summary>
        public virtual bool MigrationWizardV4Completed
        {
            get
            {
                return this.GetIntValueBaseCompare("MigrationWizardV4Completed");
            }
            set
            {
                SetValueBase("MigrationWizardV4Completed", this.MajorVersionNumber);
            }
        }

        /// <summary>
        /// There is no overload with a default, so a failed read throws from this getter.
        /// </summary>
        public virtual bool MigrationServiceV4Attempted
        {
            get
            {
                return GetIntValueBaseCompare("MigrationServiceV4Attempted");
            }
            set
            {
                SetValueBase("MigrationServiceV4Attempted", this.MajorVersionNumber);
            }
        }

        public virtual bool GetMigrationWizardV4Completed(bool defaultMigrationWizardV4Completed)
        {
            return GetIntValueBaseCompare("MigrationWizardV4Completed", defaultMigrationWizardV4Completed);
        }

        public virtual bool DoNotAskBarAssociation
        {
            get
            {
                return this.GetBoolForIntValue("DoNotAskBarAssociation");
            }
            set
            {
                SetIntForBoolValue("DoNotAskBarAssociation", value);
            }
        }
        public virtual bool GetDoNotAskBarAssociation(bool defaultDoNotAskBarAssociation)
        {
            return GetBoolForIntValue("DoNotAskBarAssociation", defaultDoNotAskBarAssociation);
        }

        /// <summary>
        /// A plain integer under RegistryKey with no comparison applied. The getter throws if the
        /// read fails.
        /// </summary>
        public virtual int BetaToLiveJobUpdatePerformed
        {
            get
            {
                return GetIntValue("BetaToLiveJobUpdatePerformed");
            }
            set
            {
                SetValue("BetaToLiveJobUpdatePerformed", value);
            }
        }
        public virtual int GetBetaToLiveJobUpdatePerformed(int defaultBetaToLiveJobUpdatePerformed)
        {
            return this.GetIntValue("BetaToLiveJobUpdatePerformed", defaultBetaToLiveJobUpdatePerformed);
        }

        /// <summary>
        /// Every field is read from the BasicPreferences singleton, so it must be available before
        /// any instance is built, even through the four-argument constructor.
        /// </summary>
        public PrineRexRegistry()
        {
            this.RegistryHive        = PrineRexRegistryHive;
            this.RegistryKey         = BasicPreferences.GetInstance().PrineRexRegistryKey;
            this.BaseRegistryKey     = BasicPreferences.GetInstance().PrineRexBaseKey;
            this.MajorVersionNumber  = BasicPreferences.GetInstance().MajorVersionNumber;
        }

        /// <summary>
        /// Chains to the parameterless constructor, which reads preferences first. The assignments
        /// here then replace all four values.
        /// </summary>
        public PrineRexRegistry(RegistryHive registryHive, string registryKey, string baseKey, int majorVersionNumber)
            : this()
        {
            this.RegistryHive       = registryHive;
            this.RegistryKey        = registryKey;
            this.BaseRegistryKey    = baseKey;
            this.MajorVersionNumber = majorVersionNumber;
        }

        #region Registry read helper functions
        /// <summary>
        /// Plain reads use RegistryKey, and the Base variants use BaseRegistryKey. Each overload
        /// with a default catches every exception and returns that default.
        /// </summary>
        protected virtual string GetStringValue(string valueName)
        {
            return RegistryKeyEx.GetStringValue(this.RegistryHive, this.RegistryKey, valueName);
        }
        protected virtual string GetStringValue(string valueName, string defaultValue)
        {
            try
            {
                return this.GetStringValue(valueName);
            }
            catch
            {
                return defaultValue;
            }
        }

        protected virtual int GetIntValue(string valueName)
        {
            return RegistryKeyEx.GetIntValue(this.RegistryHive, this.RegistryKey, valueName);
        }
        protected virtual int GetIntValueBase(string valueName)
        {
            return RegistryKeyEx.GetIntValue(this.RegistryHive, this.BaseRegistryKey, valueName);
        }
        protected virtual long GetLongValueBase(string valueName)
        {
            return RegistryKeyEx.GetLongValue(this.RegistryHive, this.BaseRegistryKey, valueName);
        }
        protected virtual long GetLongValueBase(string valueName, long defaultValue)
        {
            try
            {
                return this.GetLongValueBase(valueName);
            }
            catch
            {
                return defaultValue;
            }
        }
        protected virtual int GetIntValue(string valueName, int defaultValue)
        {
            try
            {
                return this.GetIntValue(valueName);
            }
            catch
            {
                return defaultValue;
            }
        }
        protected virtual int GetIntValueBase(string valueName, int defaultValue)
        {
            try
            {
                return this.GetIntValueBase(valueName);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Only an exact 1 is true. A 0, a 2 or any other number is false, and a failed read also
        /// gives false rather than propagating.
        /// </summary>
        protected virtual bool GetBoolForIntValue(string valueName)
        {
            try
            {
                int raw = GetIntValue(valueName);
                return raw == 1;
            }
            catch
            {
                return false;
            }
        }
        protected virtual bool GetBoolForIntValue(string valueName, bool defaultValue)
        {
            try
            {
                return this.GetIntValue(valueName) == 1;
            }
            catch
            {
                return defaultValue;
            }
        }
        #endregion

        #region Registry write helper functions
        /// <summary>
        /// These writes target RegistryKey. Only the SetValueBase overloads touch BaseRegistryKey.
        /// </summary>
        protected virtual void SetValue(string valueName, string value)
        {
            RegistryKeyEx.SetStringValue(this.RegistryHive, this.RegistryKey, valueName, value);
        }
        protected virtual void SetValue(string valueName, int value)
        {
            RegistryKeyEx.SetIntValue(this.RegistryHive, this.RegistryKey, valueName, value);
        }
        protected virtual void SetValueBase(string valueName, int value)
        {
            RegistryKeyEx.SetIntValue(this.RegistryHive, this.BaseRegistryKey, valueName, value);
        }
        protected virtual void SetValueBase(string valueName, long value)
        {
            RegistryKeyEx.SetLongValue(this.RegistryHive, this.BaseRegistryKey, valueName, value);
        }
        /// <summary>
        /// Writes 1 or 0 under RegistryKey, which matches GetBoolForIntValue reading only 1 as
        /// true.
        /// </summary>
        protected virtual void SetIntForBoolValue(string valueName, bool value)
        {
            this.SetValue(valueName, value ? 1 : 0);
        }
        #endregion
    }
}
