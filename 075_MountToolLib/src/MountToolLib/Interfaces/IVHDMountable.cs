namespace MountToolLib
{
  /// <summary>
  /// An attached virtual disk whose partitions can be mounted one by one.
  /// </summary>
  public interface IVHDMountable : IMountable
  {
    IMountablePartition[] GetMountableVolumes();
  }
}
