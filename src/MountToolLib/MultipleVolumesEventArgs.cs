using System;

namespace MountToolLib
{
  /// <summary>
  /// Raised while a drive mounts a disk that holds several partitions: the handler picks the one
  /// the drive exposes (it may mount it, or others, itself) and sets SelectedPartition.
  /// </summary>
  public class MultipleVolumesEventArgs : EventArgs
  {
    public MultipleVolumesEventArgs(IVHDMountable vhdMountable)
    {
      this.IVHDMountable = vhdMountable;
    }

    public IVHDMountable IVHDMountable { get; private set; }
    public IMountablePartition SelectedPartition { get; set; }
  }
}
