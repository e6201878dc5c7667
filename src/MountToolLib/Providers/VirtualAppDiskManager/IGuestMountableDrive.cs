using System;

namespace MountToolLib.Providers.VirtualAppDiskManager
{
  /// <summary>
  /// A drive of a Hyper-V guest: its virtual disk file (SourcePath) can be exported (GuestSaveAs)
  /// as well as mounted.
  /// </summary>
  public interface IGuestMountableDrive : IMountableDrive
  {
  }
}
