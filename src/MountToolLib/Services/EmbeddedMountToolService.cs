using System.Collections.Generic;
using System.Linq;
using MountToolLib.Providers.Mountable.VHDMountable;

namespace MountToolLib.Services
{
  /// <summary>
  /// The mount tool run inside another program (a guest's rapid recovery): what it mounts through
  /// a differencing disk writes there, and with KeepDifferencing those disks outlive an unmount, so
  /// the guest's changes stay and can be mounted again. Kept with the recovered guest's settings.
  /// </summary>
  [System.Serializable]
  public class EmbeddedMountToolService : MountToolService
  {
    private bool keepDifferencing;

    public bool KeepDifferencing
    {
      get { return keepDifferencing; }
      set
      {
        keepDifferencing = value;
        foreach (MSAPIMountable mountable in CurrentMountList.OfType<MSAPIMountable>())
          mountable.KeepDifferencing = value;
      }
    }

    public override void Mount(IMountable mountable, bool readOnly, bool allowNoPartitions)
    {
      MSAPIMountable apiMountable = mountable as MSAPIMountable;
      if (apiMountable != null)
        apiMountable.KeepDifferencing = keepDifferencing;
      base.Mount(mountable, readOnly, allowNoPartitions);
    }

    /// <summary>
    /// The differencing disks the mounted virtual disks write to.
    /// </summary>
    public IEnumerable<string> GetDifferencingDisks()
    {
      return CurrentMountList.OfType<MSAPIMountable>().Where(m => m.MountViaDifferencingVhd && !string.IsNullOrEmpty(m.MountedVhd))
        .Select(m => m.MountedVhd).ToList();
    }
  }
}
