using System;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Fixed.Sharepoint
{
  /// <summary>
  /// The local cache an embedded SharePoint backup writes its portal backups to before the job's
  /// own destination takes them; a new one is emptied after the main backup.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.ByObjectState)]
  public class SharePointCache : BackupCache
  {
    public SharePointCache()
      : base(true)
    { }

    public SharePointCache(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

    /// <summary>
    /// Backups are removed only for the purge-after-main-backup cache type; the other types keep
    /// them.
    /// </summary>
    public override void CleanupCache()
    {
      if (this.Type == BackupCacheType.PurgeAfterMainBackup)
        this.PurgeBackups();
    }
  }
}
