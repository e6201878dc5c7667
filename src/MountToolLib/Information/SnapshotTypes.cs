using System;

namespace MountToolLib.Information
{
  /// <summary>
  /// The kinds of backup a backup search lists: Hyper-V images (VHD), image backups (EFS) or both.
  /// </summary>
  public enum SnapshotTypes
  {
    All,
    VHD,
    EFS
  }
}
