/*
 * License kinds; None is pinned to 0, so a default value means None.
 */
namespace WelmeVio.BA.Licensing {
  public enum BackupCareLicenseType {
    None = 0,
    Trial,
    BackupCare,
    Subscription
  }
}
