/*
 * Change kinds as distinct bits 1, 2 and 4, so combinations stay distinguishable.
 */
namespace WelmeVio.BA.BackupJobs
{
  public enum DataListChangeType
  {
    ItemAdded = (1 << 0),
    ItemDeleted = (1 << 1),
    ItemChanged = (1 << 2)
  }
}
