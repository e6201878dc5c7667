/*
 * Condition codes for CryptoSafeGuard ransomware checks, numbered from 0 in declaration order.
 * Inserting a member therefore renumbers every member after it.
 */
namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
  public enum CryptoSafeGuardConditionCode
  {
    RansomwareUnlicensed = 0,
    BlockedBecauseOfRansomware,
    RansomwareDetection,
    RansomwarePossibleDetection,
    RansomwareUnlikelyDetection,
    SkippedRansomwareDetection,
    RansomwareSkippedBecauseMultipleInstances,
    RansomwareDetectionUnexpectedError,
    RansomwareProtectionUnexpectedError,
    RansomwareExpiryWarning,
    RansomwareGuestCheckpointNotDeleted,
    RansomwareGuestCheckpointTimeout,
    BackupConditionNotFound
  }
}
