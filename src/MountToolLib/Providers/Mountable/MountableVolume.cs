/*
 * Wraps a disk volume so it can be mounted at a folder, implementing the partition contract
 * directly instead of deriving from BaseMountable. Mount chooses or prepares the exposed path,
 * assigns the volume to it and records the state; Unmount unassigns and removes a temp folder that
 * Mount generated. DoesStatusReflectReality and EnsureStatusReflectsReality both resolve the
 * device behind the exposed path, first as a mount point and then as a DOS device, and compare it
 * case-insensitively with the volume ID. State changes go through OnDataChanged, which here has no
 * enable switch.
 */
using System;
using WelmeVio.Settings;
namespace MountToolLib.Providers.Mountable
{
  [Serializable]
  public class MountableVolume : WelmeVio.IO.DiskVolume, IMountablePartition
  {
    /// <summary>
    /// Not a setting here; changed only by Mount, Unmount, ClearIsMounted and
    /// EnsureStatusReflectsReality.
    /// </summary>
    private bool isMounted = false;

    public bool IsMounted
    {
      get { return this.isMounted; }
    }

    public string SourcePath
    {
      get { return this.VolumeID; }
    }

    public string OriginalSourceString
    {
      get { return this.SourcePath; }
    }

    private string exposedPath;
    public string ExposedPath
    {
      get
      {
        return this.exposedPath;
      }
      set
      {
        this.exposedPath = value;
      }
    }

    private string workingDirectory = null;
    public string WorkingDirectory
    {
      get { return this.workingDirectory; }
      set { this.workingDirectory = value; }
    }

    /// <summary>
    /// Fixed at None and assignments are ignored, so no mismatch policy applies to volumes.
    /// </summary>
    public ActionOnMountStatusMismatch ActionOnMountStatusMismatch
    {
      get { return ActionOnMountStatusMismatch.None; }
      set { }
    }

    protected virtual void OnDataChanged()
    {
      MountToolConfiguration.GetDataChangedActor().DataChangedAction();
    }

    public MountableVolume(WelmeVio.IO.DiskVolume volume)
      : base(volume)
    {
      this.workingDirectory = Mountable.MountableUtils.GetWorkingDirectory();
    }

    #region IMountable Members

    public void ClearIsMounted()
    {
      this.isMounted = false;
    }

    /// <summary>
    /// True only when Mount generated the exposed path itself, telling Unmount to delete that
    /// folder and clear the path.
    /// </summary>
    private bool isTempPath = false;

    public void Mount(bool readOnlyIGNORED, bool allowNoPartitionsIGNORED)
    {
      // add anything needed to ExposedPath since we didn't use BaseMountable for this
      if (String.IsNullOrEmpty(this.ExposedPath))
      {
        this.isTempPath = true;
        // With no exposed path set, a fresh temp folder under the working directory becomes the
        // mount point.
        this.ExposedPath = BaseMountable.GetTempMountPath(this.WorkingDirectory);
        this.OnDataChanged();
      }
      else
      {
        // create the directory if needed and it's not a volume name (rare)
        WelmeVio.Traverser.Path root = WelmeVio.Traverser.Path.FromString(this.ExposedPath);
        // Drive-root targets such as X: or X:\ are left alone; a folder target is created only if
        // its parent already exists, so no chain of missing directories is built.
        if (!root.LogicalPath.TrimEnd('\\').EndsWith(":")) // don't do :, :\\, :/ in particular
        {
          if (System.IO.Directory.Exists(this.ExposedPath) == false)
          {
            if (System.IO.Directory.Exists(root.Parent.LogicalPath))
            {
              System.IO.Directory.CreateDirectory(this.ExposedPath);
            }
          }
        }
      }

      // A failed assignment throws before isMounted is set, so the recorded state stays unmounted.
      if (!WelmeVio.IO.Volume.Assign(this.VolumeID, this.ExposedPath))
      {
        throw new System.ApplicationException(
          String.Format("Couldn't assign volume {0} to temporary path {1}",
          this.VolumeID, this.ExposedPath));
      }

      this.isMounted = true;
      this.OnDataChanged();
    }

    public void Unmount(bool forceIGNORED)
    {
      // The state is marked unmounted right after unassigning, before any temp folder cleanup.
      WelmeVio.IO.Volume.Unassign(this.VolumeID, this.ExposedPath);
      this.isMounted = false;
      this.OnDataChanged();

      if (this.isTempPath)
      {
        try
        {
          // Delete without recursion removes only an empty folder; failures are ignored, and
          // finally clears the path either way so the next Mount generates a new one.
          if( !String.IsNullOrEmpty( this.ExposedPath ) )
            System.IO.Directory.Delete(this.ExposedPath);
        }
        catch { /* may be open files are scanning - try again later */ }
        finally { this.ExposedPath = null; }
        this.isTempPath = false;
        this.OnDataChanged();
      }
    }

    /// <summary>
    /// Checks in order: with no path, reality matches only when unmounted; a recorded mount whose
    /// folder is gone is a mismatch; then device presence must agree with the flag. When mounted,
    /// the device name must equal the volume ID ignoring case and trailing backslashes, or match it
    /// once a leading backslash is added to the device name.
    /// </summary>
    public bool DoesStatusReflectReality()
    {
      if (String.IsNullOrEmpty(this.ExposedPath))
        return !this.IsMounted;

      if (this.IsMounted)
        if (System.IO.Directory.Exists(this.ExposedPath) == false)
          return false;

      // The mount-point lookup is given the path with exactly one trailing backslash; the
      // DOS-device query gets it without one.
      string deviceName = WelmeVio.IO.Volume.GetVolumeNameFromMountPoint(this.ExposedPath.TrimEnd('\\') + "\\");
      if (String.IsNullOrEmpty(deviceName))
        deviceName = WelmeVio.IO.Volume.QueryDosDevice(this.ExposedPath.TrimEnd('\\'));

      bool isActuallyMounted = !String.IsNullOrEmpty(deviceName);

      if (this.IsMounted != isActuallyMounted)
        return false;

      bool isConfigured = !String.IsNullOrEmpty(this.VolumeID);
      if (!isConfigured && this.IsMounted)
        return false;

      if (isConfigured && isActuallyMounted)
      {
        if (!this.IsMounted)
          return false;

        string actualNameComparable = deviceName.TrimEnd('\\').ToLower();
        string configuredNameComparable = this.VolumeID.TrimEnd('\\').ToLower();
        return (actualNameComparable == configuredNameComparable) ||
          ("\\" + actualNameComparable) == configuredNameComparable;
      }

      return true;
    }

    /// <summary>
    /// Unlike DoesStatusReflectReality this repairs state: no path or no device behind it marks
    /// unmounted; a different device triggers a forced Unmount whose errors are ignored; a matching
    /// device marks mounted.
    /// </summary>
    public void EnsureStatusReflectsReality()
    {
      if (String.IsNullOrEmpty(this.ExposedPath))
      { // this happens when you check VHDX uninitialized, that's the empty changeset
        this.isMounted = false;
        this.OnDataChanged();
        return;
      }

      string deviceName = WelmeVio.IO.Volume.GetVolumeNameFromMountPoint(this.ExposedPath.TrimEnd('\\') + "\\");
      if (String.IsNullOrEmpty(deviceName))
        deviceName = WelmeVio.IO.Volume.QueryDosDevice(this.ExposedPath.TrimEnd('\\'));

      if (String.IsNullOrEmpty(deviceName))
      {
        this.isMounted = false;
        this.OnDataChanged();
        return;
      }

      string actual = deviceName.TrimEnd('\\').ToLower();
      string configured = this.VolumeID.TrimEnd('\\').ToLower();
      if ((actual != configured) && ("\\" + actual) != configured)
      {
        try
        {
          this.Unmount(true);
        }
        catch { }
        return;
      }

      this.isMounted = true;
    }
    #endregion

    #region IMountablePartition Members

    /// <summary>
    /// Explicit implementations expose the base volume's partition data through the interface.
    /// </summary>
    uint IMountablePartition.PartitionIndex 
    {
      get { return base.PartitionIndex; }
    }

    ulong IMountablePartition.Size
    {
      get { return base.Size; }
    }

    string IMountablePartition.VolumeName
    {
      get { return base.VolumeName; }
    }

    #endregion
  }
}
