namespace MountToolLib
{
  /// <summary>
  /// The process's mount tool: the service that mounts for it (switchable, e.g. to a restore's own
  /// embedded one) and the actor told when a mountable's data changed (the service itself).
  /// </summary>
  public static class MountToolConfiguration
  {
    private static readonly object sync = new object();
    private static MountToolService instance = new MountToolService();

    public static MountToolService Instance
    {
      get { lock (sync) return instance; }
    }

    /// <summary>
    /// Makes newInstance the mount tool and hands back the one it replaces, to switch back to.
    /// </summary>
    public static MountToolService SwitchInstance(MountToolService newInstance)
    {
      lock (sync)
      {
        MountToolService old = instance;
        instance = newInstance;
        return old;
      }
    }

    public static IDataChangedActor GetDataChangedActor()
    {
      return Instance;
    }
  }
}
