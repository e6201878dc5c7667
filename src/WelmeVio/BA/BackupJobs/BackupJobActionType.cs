/*
 * Two job actions: Save (0) and Load (1).
 */
namespace WelmeVio.BA.BackupJobs
{
  public enum BackupJobActionType
  {
    Save,
    Load
  }
}
