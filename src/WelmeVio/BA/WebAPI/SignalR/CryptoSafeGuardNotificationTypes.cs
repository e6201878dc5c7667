/*
 * Two notification kinds, for run status and job status changes, numbered 0 and 1.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum CryptoSafeGuardNotificationTypes
  {
    CryptoSafeGuardRunStatusChanged,
    CryptoSafeGuardJobStatusChanged,
  }
}
