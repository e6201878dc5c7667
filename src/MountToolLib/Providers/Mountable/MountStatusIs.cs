namespace MountToolLib.Providers.Mountable
{
  /// <summary>
  /// Whether a mountable is exposed at its path: not at all, the folder exists but something else
  /// (or another path) is exposed, or mounted there.
  /// </summary>
  public enum MountStatusIs
  {
    NotMounted,
    PathExists,
    Mounted
  }
}
