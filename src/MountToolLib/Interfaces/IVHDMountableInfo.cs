namespace MountToolLib
{
  /// <summary>
  /// A virtual disk mounted through one mounting API (the Windows virtual disk API or the RealSCSI
  /// driver): the disk device it became, its partitions, and the differencing-disk operations.
  /// </summary>
  public interface IVHDMountableInfo : IVHDMountable
  {
    bool IsMergeSupported { get; }
    bool IsAssignRequired { get; }
    string MountedVhd { get; }
    bool MountViaDifferencingVhd { get; set; }
    string DriveDeviceID { get; }
    uint DeviceNumber { get; }

    void Mount(bool readOnly);
    void Reconnect(string child, string parent);
    void Merge(string source, string destination);
    void CreateDifferencing(string child, string parent);
  }

  /// <summary>
  /// Creates virtual disk files.
  /// </summary>
  public interface IVHDCreator
  {
    void CreateFixedVHD(string filePath, ulong vhdSize);
    void CreateDynamicVHD(string filePath, ulong vhdSize);
    void CreateSinglePartition(string vhdFilePath);
  }

  /// <summary>
  /// A virtual disk mountable whose source file is set by its user, which also creates disks.
  /// </summary>
  public interface IVHDMountableCreator : IVHDMountableInfo, IVHDCreator
  {
    new string SourcePath { get; set; }
  }
}
