namespace MountToolLib.Properties
{
  /// <summary>
  /// The mount tool's DiskPart scripts; {0} is the number of the attached disk.
  /// </summary>
  public static class Resources
  {
    /// <summary>
    /// Brings the new disk online and writable and makes one primary partition over all of it.
    /// </summary>
    public static string CreateSinglePartitionWithinMountedVHDDiskPartScript
    {
      get
      {
        return "select disk {0}\r\n"
          + "online disk noerr\r\n"
          + "attributes disk clear readonly noerr\r\n"
          + "create partition primary\r\n";
      }
    }

    /// <summary>
    /// Formats the disk's partition NTFS.
    /// </summary>
    public static string FormatSinglePartitionWithinMountedVHDDisk
    {
      get
      {
        return "select disk {0}\r\n"
          + "select partition 1\r\n"
          + "format fs=ntfs quick\r\n";
      }
    }
  }
}
