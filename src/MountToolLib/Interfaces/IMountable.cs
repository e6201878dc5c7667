namespace MountToolLib
{
  /// <summary>
  /// Something the mount tool can expose at a path (a drive letter or a folder): a virtual disk, a
  /// partition of one, a snapshot. It records whether it is mounted, can check that record against
  /// the system and, by its ActionOnMountStatusMismatch, mend it.
  /// </summary>
  public interface IMountable
  {
    bool IsMounted { get; }
    string SourcePath { get; }
    /// <summary>What it was mounted from, as the user names it (its SourcePath).</summary>
    string OriginalSourceString { get; }
    string ExposedPath { get; set; }
    string WorkingDirectory { get; set; }
    ActionOnMountStatusMismatch ActionOnMountStatusMismatch { get; set; }

    void Mount(bool readOnly, bool allowNoPartitions);
    void Unmount(bool force);
    void ClearIsMounted();
    bool DoesStatusReflectReality();
    void EnsureStatusReflectsReality();
  }
}
