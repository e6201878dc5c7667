using System;

namespace MountToolLib
{
  /// <summary>
  /// A virtual disk file mounted as a drive: mounting attaches the disk and exposes one of its
  /// partitions. A disk with several partitions asks its HandleMultipleVolumes handlers which one.
  /// </summary>
  public interface IMountableDrive : IMountable
  {
    event EventHandler<MultipleVolumesEventArgs> HandleMultipleVolumes;
  }
}
