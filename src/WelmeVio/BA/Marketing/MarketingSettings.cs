using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Settings;

namespace WelmeVio.BA.Marketing {
  /// <summary>
  /// The in-product marketing alerts' state, kept as settings: whether the CryptoSafeGuard alert
  /// is waiting to be shown and how the feature was turned on, and which granular restore alerts
  /// have been shown (or bought) and which wait to be shown.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.General)]
  public class MarketingSettings : SettingsBase {
    [NonSetting]
    private static MarketingSettings StaticInstance;

    [NonSetting]
    private static readonly object staticLock = new object();

    [Setting]
    private bool cryptoSafeGuardMarketingAlertPending;

    [Setting]
    private CryptoSafeGuardMarketingAlertEnableReferrer cryptoSafeGuardEnableReferrer;

    [Setting]
    private GranularRestoreMarketingAlertActions granularRestoreActionsTaken;

    [Setting]
    private GranularRestoreMarketingAlertActions granularRestoreAlertsPending;

    private MarketingSettings() {
    }

    public MarketingSettings(SerializationInfo info, StreamingContext context) : base(info, context) {
    }

    public static MarketingSettings GetInstance() {
      lock (staticLock) {
        if (StaticInstance == null) {
          StaticInstance = new MarketingSettings();
        }
        return StaticInstance;
      }
    }

    public void Load() {
      LoadSettings();
    }

    public bool CryptoSafeGuardMarketingAlertPending {
      get { return cryptoSafeGuardMarketingAlertPending; }
    }

    public GranularRestoreMarketingAlertActions GranularRestoreAlertsPending {
      get { return granularRestoreAlertsPending; }
    }

    /// <summary>
    /// After a backup the CryptoSafeGuard alert waits to be shown, unless the user has turned the
    /// feature on already.
    /// </summary>
    public void SetCryptoSafeGuardMarketingAlertPending() {
      if (cryptoSafeGuardEnableReferrer != CryptoSafeGuardMarketingAlertEnableReferrer.NotEnabledByUser || cryptoSafeGuardMarketingAlertPending)
        return;
      cryptoSafeGuardMarketingAlertPending = true;
      SaveSettings();
    }

    /// <summary>
    /// The granular restore alert for a job just created, or else for a job just run, waits to be
    /// shown unless it has been shown or bought before.
    /// </summary>
    public void SetGranularRestoreMarketingAlertPending(BackupJob job, bool jobCreated) {
      GranularRestoreMarketingAlertActions displayed = jobCreated ? GranularRestoreMarketingAlertActions.CreateJobDisplayed : GranularRestoreMarketingAlertActions.RunJobDisplayed;
      GranularRestoreMarketingAlertActions purchased = jobCreated ? GranularRestoreMarketingAlertActions.CreateJobPurchased : GranularRestoreMarketingAlertActions.RunJobPurchased;
      if (job == null || (granularRestoreActionsTaken & (displayed | purchased)) != 0 || (granularRestoreAlertsPending & displayed) != 0)
        return;
      granularRestoreAlertsPending |= displayed;
      SaveSettings();
    }
  }
}
