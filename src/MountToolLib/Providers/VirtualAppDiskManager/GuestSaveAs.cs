using System;
using System.IO;
using MountToolLib.Mountables;
using Path = WelmeVio.Traverser.Path;

namespace MountToolLib.Providers.VirtualAppDiskManager
{
  /// <summary>
  /// Exports a guest's drive instead of mounting it: "mounting" writes its virtual disk, merged
  /// into one file, under the destination folder by Hyper-V's image management service. A file
  /// already there is overwritten only when the FilesToBeOverwrittenWarning handlers say so.
  /// </summary>
  public class GuestSaveAs : MountableDrive
  {
    private readonly Path destination;

    public event EventHandler<FilesToBeWrittenWarningEventArgs> FilesToBeOverwrittenWarning;

    public GuestSaveAs(IGuestMountableDrive drive, Path destination)
      : base(drive.SourcePath)
    {
      this.destination = destination;
    }

    public override void Mount(bool readOnly, bool allowNoPartitions)
    {
      Path target = this.destination.Construct((Path.Component)System.IO.Path.GetFileName(this.SourcePath));
      if (File.Exists(target.FullPath))
      {
        FilesToBeWrittenWarningEventArgs args = new FilesToBeWrittenWarningEventArgs(new[] { target });
        EventHandler<FilesToBeWrittenWarningEventArgs> handler = FilesToBeOverwrittenWarning;
        if (handler != null) handler(this, args);
        if (!args.OverWrite)
          return;
        File.Delete(target.FullPath);
      }
      new Mountable.VHDMountable.MSAPI.MSAPI().APIMergeVHD(this.SourcePath, target.FullPath);
    }
  }
}
