using System;

namespace MountToolLib
{
  /// <summary>
  /// A VSS snapshot exposed by the mount tool, with the translation of paths between the
  /// snapshot's root and the original volume.
  /// </summary>
  public interface ISnapshotMountable : IMountable
  {
    Guid SnapshotGuid { get; }
    string SnapshotRoot { get; }
    bool IsClientAccessible { get; }

    void MountSnapshot();
    string GetClientAccessiblePath();
    string TranslatePath(string fromPath);
    string GetRelativePathFromSnapshotRoot(string snapshotPath);
    bool IsSnapshotPath(string path);
    string GetSnapshotRoot(string path);
  }
}
