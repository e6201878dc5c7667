using System;

namespace MountToolLib.Information
{
  /// <summary>
  /// Where a backup a search came upon lies; a search reports the ones it could not read by it.
  /// </summary>
  public interface IBackupLocationProperties
  {
    /// <summary>The backup's folder.</summary>
    string BackupLocation { get; }
  }
}
