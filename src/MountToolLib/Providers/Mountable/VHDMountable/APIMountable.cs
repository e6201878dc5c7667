using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.IO;
using WelmeVio.Settings;

namespace MountToolLib.Providers.Mountable.VHDMountable
{
  /// <summary>
  /// A virtual disk file mounted through a mounting API. The file (SourcePath) is mounted as it is
  /// or, with MountViaDifferencingVhd, through a temporary differencing disk made on top of it, so
  /// the file itself is never written; Unmount deletes what the mount made.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.VHDMountable)]
  public abstract class APIMountable : BaseMountable, IMountable
  {
    [Setting]
    protected string vhd;

    [Setting]
    protected string differencingVhd;

    [Setting]
    protected string hardLinkToAvhd;

    [Setting]
    protected bool mountViaDifferencingVhd;

    [Setting]
    protected bool mountedReadOnly;

    [Setting]
    protected bool mountedAllowingNoPartitions;

    [Setting]
    protected string exposedPath;

    protected APIMountable()
    { }

    protected APIMountable(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    public virtual string SourcePath
    {
      get { return this.vhd; }
      set { this.vhd = value; }
    }

    /// <summary>
    /// The file the API attaches: the differencing disk when mounting through one, else the source.
    /// </summary>
    public virtual string MountedVhd
    {
      get { return this.MountViaDifferencingVhd ? this.differencingVhd : this.vhd; }
    }

    public virtual bool MountViaDifferencingVhd
    {
      get { return this.mountViaDifferencingVhd; }
      set { this.mountViaDifferencingVhd = value; }
    }

    public virtual string ExposedPath
    {
      get { return this.exposedPath; }
      set { this.exposedPath = value; }
    }

    public abstract ulong GetVHDSize(string vhdPath);

    public abstract void CreateDifferencing(string child, string parent);

    /// <summary>
    /// Attaches MountedVhd through the API and records the device it became.
    /// </summary>
    protected abstract void MountVHD(bool readOnly);

    public void Mount(bool readOnly)
    {
      this.Mount(readOnly, this.mountedAllowingNoPartitions);
    }

    public override void Mount(bool readOnly, bool allowNoPartitions)
    {
      this.mountedReadOnly = readOnly;
      this.mountedAllowingNoPartitions = allowNoPartitions;
      try
      {
        if (this.MountViaDifferencingVhd)
        {
          if (string.IsNullOrWhiteSpace(this.differencingVhd))
            this.differencingVhd = this.GetTempDifferencingMountPath(System.IO.Path.GetExtension(this.vhd).Replace(".a", "."));
          if (!File.Exists(this.differencingVhd))
            this.CreateDifferencing(this.differencingVhd, this.vhd);
          this.OnDataChanged();
        }
        this.MountVHD(readOnly);
      }
      catch
      {
        this.DeleteMountableVHD();
        throw;
      }
      this.isMounted = true;
      this.OnDataChanged();
    }

    protected override void MountOnStatusMismatch()
    {
      this.Mount(this.mountedReadOnly, this.mountedAllowingNoPartitions);
    }

    /// <summary>
    /// The partitions of the disk the mountable became (its DeviceNumber), each mountable alone.
    /// </summary>
    protected IMountablePartition[] GetMountableVolumes(IMountable mountable)
    {
      uint deviceNumber = ((IVHDMountableInfo)mountable).DeviceNumber;
      return DiskVolume.DiskVolumes(deviceNumber).Select(volume => (IMountablePartition)new MountableVolume(volume)).ToArray();
    }

    /// <summary>
    /// Deletes the differencing disk a mount made (the source file is left alone).
    /// </summary>
    protected void DeleteMountableVHD()
    {
      if (this.MountViaDifferencingVhd)
        this.DeleteTemporaryFiles();
    }

    /// <summary>
    /// Deletes the differencing disk and the hard link to an .avhd parent, whichever exist.
    /// </summary>
    protected void DeleteTemporaryFiles()
    {
      foreach (string file in new string[] { this.differencingVhd, this.hardLinkToAvhd })
      {
        if (!string.IsNullOrEmpty(file) && File.Exists(file))
          File.Delete(file);
      }
      this.differencingVhd = null;
      this.hardLinkToAvhd = null;
      this.OnDataChanged();
    }
  }
}
