using System;
using System.Collections.Generic;
using System.Linq;

namespace MountToolLib
{
  /// <summary>
  /// The mount tool's list of what it has mounted: it mounts and unmounts mountables, keeps those
  /// that are mounted, mends their recorded status, passes expose and unexpose requests to whoever
  /// handles them and tells its listeners when the list or a mountable changed.
  /// </summary>
  [Serializable]
  public class MountToolService : IDataChangedActor
  {
    private readonly List<IMountable> currentMountList = new List<IMountable>();

    /// <summary>
    /// The mountables mounted through this service, in the order they were mounted.
    /// </summary>
    public IEnumerable<IMountable> CurrentMountList
    {
      get
      {
        lock (currentMountList)
        {
          return currentMountList.ToArray();
        }
      }
    }

    [field: NonSerialized]
    public event EventHandler<ExposeMountableEventArgs> ExposeMountableRequested;
    [field: NonSerialized]
    public event EventHandler<UnexposeMountableEventArgs> UnexposeMountableRequested;
    [field: NonSerialized]
    public event EventHandler DataChanged;

    public virtual void Mount(IMountable mountable, bool readOnly, bool allowNoPartitions)
    {
      mountable.Mount(readOnly, allowNoPartitions);
      lock (currentMountList)
      {
        if (!currentMountList.Contains(mountable))
          currentMountList.Add(mountable);
      }
      DataChangedAction();
    }

    /// <summary>
    /// Unmounts and forgets the mountable; when the unmount throws, it stays on the list.
    /// </summary>
    public virtual void Unmount(IMountable mountable, bool force)
    {
      mountable.Unmount(force);
      lock (currentMountList)
      {
        currentMountList.Remove(mountable);
      }
      DataChangedAction();
    }

    /// <summary>
    /// Mends the status of each mountable on the list, then drops those no longer mounted.
    /// </summary>
    public virtual void EnsureStatusReflectsReality()
    {
      foreach (IMountable mountable in CurrentMountList)
      {
        mountable.EnsureStatusReflectsReality();
      }
      lock (currentMountList)
      {
        currentMountList.RemoveAll(mountable => !mountable.IsMounted);
      }
      DataChangedAction();
    }

    /// <summary>
    /// A drive for one virtual disk file, not yet mounted: Mount it here or through Mount above.
    /// </summary>
    public virtual IMountableDrive GetMountableForSingleVHD(string vhdPath)
    {
      return new Mountables.MountableDrive(vhdPath);
    }

    public void RequestExposeMountable(ExposeMountableEventArgs args)
    {
      EventHandler<ExposeMountableEventArgs> handler = ExposeMountableRequested;
      if (handler != null) handler(this, args);
    }

    public void RequestUnexposeMountable(UnexposeMountableEventArgs args)
    {
      EventHandler<UnexposeMountableEventArgs> handler = UnexposeMountableRequested;
      if (handler != null) handler(this, args);
    }

    public void DataChangedAction()
    {
      EventHandler handler = DataChanged;
      if (handler != null) handler(this, EventArgs.Empty);
    }
  }
}
