/*
 * Persists per-job ransomware scan state as user settings: a map from job key to
 * CryptoSafeGuardConfiguration, plus a few global flags. The static constructor creates one
 * instance, and GetInstance hands it out. Each per-job method takes a SystemMutexWrapper, looks up
 * the job's entry (creating one on first use), then reads or changes it. Exceptions in those
 * methods are logged as critical and turned into a default result instead of being thrown. None of
 * the per-job methods saves, so persisting changes is left to Save. Settings stored with an older
 * version are brought up to version 5 by HandleSettingsUpgrade.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Collections;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Config;
using WelmeVio.Threading;

namespace WelmeVio.BA.CryptoSafeGuard
{
    [ClassSetting(ClassSectionType.USER)]
    [Serializable()]
    public class CryptoSafeGuardSettings : SettingsBase
    {
        #region Class members
        /// <summary>
        /// Passed to every SystemMutexWrapper in this class. In the per-job methods, any exception
        /// from the wrapper falls into that method's catch block.
        /// </summary>
        private const int SystemMutexTimeoutMs = 5000;

        [NonSetting]
        private static readonly CryptoSafeGuardSettings Instance;

        /// <summary>
        /// Stored as text ("True" or "False") in an encrypted setting. StrictMode reads false when
        /// the value is null or does not parse as a bool.
        /// </summary>
        [EncryptedSetting]
        private string? strictMode = null;

        public const int CurrentProtectorWhitelistVersion = 2;

        [Setting]
        private bool deDuplicatingRequired = false;

        /// <summary>
        /// A newly made object starts at 2, but the version 5 upgrade step writes 0 for settings
        /// saved before that version.
        /// </summary>
        [Setting]
        private int protectorWhitelistVersion = 2;

        [Setting]
        private bool upgradeWarningRequired = false;

        [Setting]
        private readonly SerializableDictionary<string, CryptoSafeGuardConfiguration>? cryptoSafeGuardSettings = null;

        public bool StrictMode
        {
            get => bool.TryParse(strictMode, out bool isStrict) ? isStrict : false;
            set => strictMode = value.ToString();
        }

        public bool DeDuplicatingRequired
        {
            get => deDuplicatingRequired;
            set => deDuplicatingRequired = value;
        }

        /// <summary>
        /// Version of the protector whitelist used
        /// </summary>
        public int ProtectorWhitelistVersion
        {
            get => protectorWhitelistVersion;
            set => protectorWhitelistVersion = value;
        }

        public bool UpgradeWarningRequired
        {
            get => upgradeWarningRequired;
            set => upgradeWarningRequired = value;
        }
        #endregion /* Class members */

        #region Constructors
        /// <summary>
        /// The instance is built first, and its constructor already calls LoadSettings.
        /// StaticSettings.Load for the type runs only after that.
        /// </summary>
        static CryptoSafeGuardSettings()
        {
            Instance = new CryptoSafeGuardSettings();
            StaticSettings.Load(typeof(CryptoSafeGuardSettings));
        }

        private CryptoSafeGuardSettings() : base()
        {
            LoadSettings();

            // Ensures the map exists even when nothing was loaded. GetCryptoSafeGuardConfiguration
            // and the upgrade loop rely on this and dereference it with !.
            if (cryptoSafeGuardSettings == null)
            {
                cryptoSafeGuardSettings = [];
            }
        }
        #endregion /* Constructors */

        /// <summary>
        /// Used when the object is rebuilt from serialized data. It adds nothing to the base
        /// constructor.
        /// </summary>
        public CryptoSafeGuardSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public void Load()
        {
            LoadSettings();
        }
        public void Save()
        {
            SaveSettings();
        }

        public override void OnDeserialization(Object sender)
        {
            base.OnDeserialization(sender);
            // After the base class has handled deserialization, Init checks whether the saved
            // settings version needs an upgrade.
            Init();
        }

        #region Setting change methods
        /// <summary>
        /// Adds one to the job's run of consecutive safe scans. UnsafeScanComplete sets that run
        /// back to 0.
        /// </summary>
        public void SafeScanComplete(string jobKey)
        {
            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);

                if (config != null)
                {
                    ++config.CryptoSafeGuardNumberOfConsecutiveSafeScans;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including one from the mutex wrapper, is logged
                // as critical and swallowed, so the scan caller is not interrupted.
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "An error occurred inside SafeScanComplete", ex);
            }
        }

        public void UnsafeScanComplete(string jobKey)
        {
            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);

                if (config != null)
                {
                    config.CryptoSafeGuardNumberOfConsecutiveSafeScans = 0;
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "An error occurred inside UnsafeScanComplete", ex);
            }
        }

        #endregion /* Setting change methods */

        #region Getter methods

        /// <summary>
        /// Returns false without taking the mutex when
        /// ProductConfig.CryptoSafeGuardEnableGracePeriod is off. Otherwise it returns the job's
        /// stored flag, and false for a null key or on any error.
        /// </summary>
        public bool IsInGracePeriod(string jobKey)
        {
            try
            {
                if (!ProductConfig.CryptoSafeGuardEnableGracePeriod)
                {
                    EventLog.LogEvent(EventLevel.Info, "RansomwareScan", string.Empty, "Grace period has been disabled via registry value 'CryptoSafeGuardEnableGracePeriod'");
                    return false;
                }

                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);
                return config?.CryptoSafeGuardInGracePeriod ?? false;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "An error occurred inside IsInGracePeriod", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns 0 for a null key and on error, so callers cannot tell those cases apart from a
        /// job that has no safe scans.
        /// </summary>
        public int GetNumberOfConsecutiveSafeScans(string jobKey)
        {
            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);
                return config?.CryptoSafeGuardNumberOfConsecutiveSafeScans ?? 0;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "An error occurred inside GetNumberOfConsecutiveSafeScans", ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns null for a null key, when the stored version is null, or on error.
        /// </summary>
        public string? GetCryptoSafeGuardVersion(string jobKey)
        {
            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);
                return config?.CryptoSafeGuardVersion;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, String.Format("An error occurred inside {0}", nameof(this.GetCryptoSafeGuardVersion)), ex);
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the stored version differed and was replaced. The comparison
        /// ignores case, so "1.0A" against a stored "1.0a" counts as equal and writes nothing. A
        /// null key, a matching version or an error all return false.
        /// </summary>
        public bool SetCryptoSafeGuardVersion(string jobKey, string version)
        {
            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);

                if (config != null && String.Compare(config.CryptoSafeGuardVersion, version, true) != 0)
                {
                    config.CryptoSafeGuardVersion = version;
                    return true;
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, String.Format("An error occurred inside {0}", nameof(this.SetCryptoSafeGuardVersion)), ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Falls back to default(DateTime), which is DateTime.MinValue, when the key is null, when
        /// the job has no epoch, or on error. Each of these cases is logged as critical.
        /// </summary>
        public DateTime GetCryptoSafeGuardIncrementalScanEpoch(string jobKey)
        {
            DateTime epoch = default(DateTime);

            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);

                if (config == null)
                {
                    EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, $"CryptoSafeGuardConfiguration is null for job {jobKey} - returning {epoch}");
                    return epoch;
                }

                if (config.CryptoSafeGuardIncrementalScanEpoch == null)
                {
                    EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, $"CryptoSafeGuardIncrementalScanEpoch is null for job {jobKey} - returning {epoch}");
                    return epoch;
                }

                return config.CryptoSafeGuardIncrementalScanEpoch.Value;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "An error occurred inside GetCryptoSafeGuardIncrementalScanEpoch", ex);
                return epoch;
            }
        }

        /// <summary>
        /// Delegates to the job's configuration. A null key makes this a logged no-op.
        /// </summary>
        public void RestartGracePeriod(string jobKey)
        {
            try
            {
                using SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null);

                CryptoSafeGuardConfiguration? config = GetCryptoSafeGuardConfiguration(jobKey);

                config?.RestartGracePeriod();
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "An error occurred inside RestartGracePeriod", ex);
            }
        }

        /// <summary>
        /// Returns settings
        /// </summary>
        /// <returns></returns>
        public static CryptoSafeGuardSettings GetInstance()
        {
            return Instance;
        }
        #endregion /* Getter methods */

        /// <summary>
        /// Returns the CryptoSafeGuardConfiguration for this job, based on jobKey.  If none exists, a new one is created.
        /// </summary>
        /// <param name="jobKey">The job key</param>
        /// <returns>A CryptoSafeGuardConfiguration object</returns>
        private CryptoSafeGuardConfiguration? GetCryptoSafeGuardConfiguration(string jobKey)
        {
            // A null key is logged and answered with null, and each caller maps that to its own
            // default.
            if (jobKey == null)
            {
                EventLog.LogError(ErrorLevel.Critical, "RansomwareScan", string.Empty, "Job key is null in GetCryptoSafeGuardConfiguration");
                return null;
            }

            if (!cryptoSafeGuardSettings!.TryGetValue(jobKey, out CryptoSafeGuardConfiguration? config))
            {
                config = new CryptoSafeGuardConfiguration();
                cryptoSafeGuardSettings.Add(jobKey, config);
            }

            return config;
        }

        private void Init()
        {
            CheckSettingsUpgrade();
        }

        /// <summary>
        /// The version checks in HandleSettingsUpgrade bring any older saved data up to this value.
        /// </summary>
        public override int CurrentSettingsVersion => 5;
        protected override bool SaveOnSettingsUpgrade => true;
        /// <summary>
        /// Each step tests the old version on its own, so the steps add up. Version 1 data runs all
        /// four steps, while version 3 data runs only the below-4 and below-5 steps. The method
        /// returns true when any step ran or when the base upgrade returned true.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
        {
            bool result = base.HandleSettingsUpgrade();

            if (settingsVersion < 2)
            {
                // Jobs without their own epoch inherit the global one from BasicPreferences, or a
                // newly generated epoch when that is null. Every such job therefore gets the same
                // value.
                DateTime epoch = BasicPreferences.GetInstance().CryptoSafeGuardIncrementalScanEpoch ?? CryptoSafeGuardConfiguration.GenerateEpoch();

                // Unlike the per-job methods, this block has no try/catch, so an exception from
                // the mutex wrapper or the loop reaches the upgrade caller.
                using (SystemMutexWrapper mutexWrapper = new(SystemMutexTimeoutMs, null))
                {
                    foreach (CryptoSafeGuardConfiguration config in cryptoSafeGuardSettings!.Values)
                    {
                        if (config.CryptoSafeGuardIncrementalScanEpoch == null)
                        {
                            config.CryptoSafeGuardIncrementalScanEpoch = epoch;
                        }
                    }
                }
                result = true;
            }

            if (settingsVersion < 3)
            {
                // This goes through the property, so the encrypted field ends up holding the text
                // "False" instead of null.
                StrictMode = false;
                result = true;
            }

            if (settingsVersion < 4)
            {
                DeDuplicatingRequired = true;
                result = true;
            }

            if (settingsVersion < 5)
            {
                // Writes the field directly and sets 0 instead of the field's starting value of 2.
                // For data saved before version 5, the stored whitelist version then sits below
                // CurrentProtectorWhitelistVersion.
                protectorWhitelistVersion = 0;
                result = true;
            }

            return result;
        }
    }
}
