namespace MountToolLib
{
  /// <summary>
  /// What EnsureStatusReflectsReality does when a mountable's recorded mount status is not what
  /// the system shows.
  /// </summary>
  public enum ActionOnMountStatusMismatch
  {
    /// <summary>Nothing: the mountable has no policy.</summary>
    None,
    /// <summary>Unmount it, ignoring failures.</summary>
    Unmount,
    /// <summary>Mount it again.</summary>
    Mount,
    /// <summary>Mount or unmount so that the system follows the recorded status.</summary>
    MatchRealityToStatus,
    /// <summary>Change the recorded status to what the system shows.</summary>
    MatchStatusToReality
  }
}
