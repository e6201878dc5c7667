namespace MountToolLib
{
  /// <summary>
  /// One partition (volume) of a mounted disk, mounted on its own.
  /// </summary>
  public interface IMountablePartition : IMountable
  {
    uint PartitionIndex { get; }
    ulong Size { get; }
    string VolumeName { get; }
  }
}
