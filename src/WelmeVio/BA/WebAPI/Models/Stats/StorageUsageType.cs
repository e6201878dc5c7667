/*
 * Categories of storage use, numbered 0 to 2.
 */
namespace WelmeVio.BA.WebAPI.Models.Stats
{
  public enum StorageUsageType
  {
    BackupStorage = 0,
    OtherData,
    FreeSpace
  }
}
