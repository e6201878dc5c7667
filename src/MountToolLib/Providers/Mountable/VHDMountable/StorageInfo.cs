namespace MountToolLib.Providers.Mountable.VHDMountable
{
  /// <summary>
  /// Disk block sizes: a virtual disk's size must be a whole number of sectors.
  /// </summary>
  public static class StorageInfo
  {
    public const ulong BlockSize512 = 512;

    /// <summary>
    /// The size rounded up to a multiple of blockSize, e.g. 1000 to 1024 for 512.
    /// </summary>
    public static ulong RoundUpToBlockSize(ulong size, ulong blockSize)
    {
      return (size + blockSize - 1) / blockSize * blockSize;
    }
  }
}
