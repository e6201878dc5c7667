/*
 * Whether the user enabled it, and if so before, via or after Ipm.
 */
namespace WelmeVio.BA.Marketing {
  public enum CryptoSafeGuardMarketingAlertEnableReferrer {
    NotEnabledByUser,
    EnabledBeforeIpm,
    EnabledViaIpm,
    EnabledAfterIpm
  }
}
