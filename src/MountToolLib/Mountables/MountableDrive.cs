using System;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.IO;
using WelmeVio.Settings;
using MountToolLib.Providers.Mountable;
using MountToolLib.Providers.Mountable.VHDMountable;

namespace MountToolLib.Mountables
{
  /// <summary>
  /// A virtual disk file (VHD, VHDX) mounted as a drive: Mount attaches the disk, picks its
  /// partition (the only one, or the one a HandleMultipleVolumes handler selects) and exposes it
  /// at MountedDriveLetter, or at a temporary folder when no letter is given. Unmount undoes both.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.Volatile | ClassSectionType.Configuration | ClassSectionType.State)]
  public class MountableDrive : BaseMountable, IMountableDrive
  {
    [Setting]
    protected IVHDMountableInfo vhd;

    [Setting]
    protected IMountablePartition partition;

    [Setting]
    protected bool mountedReadOnly;

    [NonSetting]
    private DriveLetter mountedDriveLetter;

    [field: NonSerialized]
    public event EventHandler<MultipleVolumesEventArgs> HandleMultipleVolumes;

    public MountableDrive(string vhdPath)
    {
      this.vhd = new CombinedVHDMountable() { SourcePath = vhdPath };
    }

    public MountableDrive(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    public string SourcePath
    {
      get { return this.vhd.SourcePath; }
    }

    /// <summary>
    /// The drive letter the partition is exposed at; null or None for a temporary folder.
    /// </summary>
    public DriveLetter MountedDriveLetter
    {
      get { return this.mountedDriveLetter; }
      set { this.mountedDriveLetter = value; }
    }

    /// <summary>
    /// The volume path ("\\?\Volume{...}\") of the exposed partition; null while none is.
    /// </summary>
    public string VolumePath
    {
      get { return this.partition == null ? null : this.partition.SourcePath; }
    }

    public string ExposedPath
    {
      get { return this.partition == null ? this.vhd.ExposedPath : this.partition.ExposedPath; }
      set
      {
        if (this.partition != null)
          this.partition.ExposedPath = value;
      }
    }

    public override void Mount(bool readOnly, bool allowNoPartitions)
    {
      this.mountedReadOnly = readOnly;
      this.vhd.WorkingDirectory = this.WorkingDirectory;
      this.vhd.Mount(readOnly);
      try
      {
        IMountablePartition[] volumes = this.vhd.GetMountableVolumes();
        IMountablePartition selected = null;
        if (volumes.Length == 1)
        {
          selected = volumes[0];
        }
        else if (volumes.Length > 1)
        {
          MultipleVolumesEventArgs args = new MultipleVolumesEventArgs(this.vhd);
          EventHandler<MultipleVolumesEventArgs> handler = HandleMultipleVolumes;
          if (handler != null) handler(this, args);
          selected = args.SelectedPartition;
          if (selected == null)
            throw new InvalidOperationException(string.Format("No partition of {0} was selected to mount", this.SourcePath));
        }
        else if (!allowNoPartitions)
        {
          throw new InvalidOperationException(string.Format("{0} holds no partition to mount", this.SourcePath));
        }

        if (selected != null && !selected.IsMounted)
        {
          selected.WorkingDirectory = this.WorkingDirectory;
          if (this.MountedDriveLetter != null && this.MountedDriveLetter != DriveLetter.None)
            selected.ExposedPath = this.MountedDriveLetter.Path;
          selected.Mount(readOnly, allowNoPartitions);
        }
        this.partition = selected;
      }
      catch
      {
        try
        {
          this.vhd.Unmount(true);
        }
        catch { }
        throw;
      }
      this.isMounted = true;
      this.OnDataChanged();
    }

    /// <summary>
    /// Unmounts the exposed partition (unless someone already did), then detaches the disk.
    /// </summary>
    public override void Unmount(bool force)
    {
      if (this.partition != null && this.partition.IsMounted)
        this.partition.Unmount(force);
      this.partition = null;
      this.vhd.Unmount(force);
      this.isMounted = false;
      this.OnDataChanged();
    }

    public override bool DoesStatusReflectReality()
    {
      if (!this.vhd.DoesStatusReflectReality() || this.vhd.IsMounted != this.IsMounted)
        return false;
      return this.partition == null || this.partition.DoesStatusReflectReality();
    }

    protected override void MountOnStatusMismatch()
    {
      this.Mount(this.mountedReadOnly, true);
    }
  }
}
