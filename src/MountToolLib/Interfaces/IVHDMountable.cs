namespace MountToolLib
{
  /// <summary>
  /// An attached virtual disk whose partitions can be mounted one by one.
  /// </summary>
  public interface IVHDMountable : IMountable
  {
    IMountablePartition[] GetMountableVolumes();
    /// <summary>How many partitions the disk holds (its volumes may still be appearing).</summary>
    uint VHDPartitions { get; }
  }
}
