/*
 * Exposes a VSS shadow copy as a browsable folder. Client-accessible snapshots are reached through
 * an administrative share path built from the source drive letter and snapshot time, so mounting
 * only records that path. Other snapshots are exposed at a mount point, guarded by a reference
 * count kept through the command daemon so a shared snapshot is unexposed only when its count
 * reaches zero. GetMountStatus compares the exposed folder with the exposure name VSS reports and
 * drives both the mismatch check and cleanup. The translation helpers rewrite shadow-copy device
 * paths or ordinary paths into paths under the exposed folder.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using WelmeVio;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;

using WelmeVio.VSSInterop;
using WelmeVio.RefCountManager;
using WelmeVio.IO;
using MountToolLib.Providers.VHD;
using WelmeVio.Replicator;
using WelmeVio.Traverser;

namespace MountToolLib.Providers.Mountable
{
  [Serializable]
  [ClassSetting(ClassSectionType.Volatile|ClassSectionType.Configuration|ClassSectionType.State)]
  public class SnapshotMountable : BaseMountable, ISnapshotMountable
  {
    /// <summary>
    /// Localized messages, loaded by the static constructor.
    /// </summary>
    [LocalizedSetting]
    static string lsExCannotChangeMountPoint = "Cannot change the mount point while mounted";

    [LocalizedSetting]
    static string lsExVSSInconsistentStates = "VSS is reporting inconsistent states";

    static SnapshotMountable()
    {
      LocalizedSettings.Load(typeof(SnapshotMountable));
    }

    /// <summary>
    /// Filled on first use of IsClientAccessible; not a setting, so a deserialized object queries
    /// VSS again.
    /// </summary>
    private bool? isClientAccessible = null;

    [Setting]
    private Guid snapshotGuid;
    public Guid SnapshotGuid
    {
      get { return this.snapshotGuid; }
    }

    [Setting]
    private string snapshotRoot;
    public string SnapshotRoot
    {
      get { return this.snapshotRoot; }
    }

    string IMountable.SourcePath
    {
      get { return this.SnapshotRoot; }
    }

    [Setting]
    private string exposedPath;
    /// <summary>
    /// Returns the explicit path when set, otherwise the temporary one chosen during mount.
    /// </summary>
    public string ExposedPath
    {
      get
      {
        return string.IsNullOrEmpty(this.exposedPath) ? this.tempExposedPath : this.exposedPath;
      }
      set
      {
        // Changing the mount point is rejected while mounted.
        if (this.IsMounted)
          throw new System.ApplicationException(lsExCannotChangeMountPoint);
      }
    }

    /// <summary>
    /// Holds a generated temp folder or, for client-accessible snapshots, the share path; cleared
    /// when an explicit exposure replaces it or on unmount.
    /// </summary>
    [Setting]
    private string tempExposedPath;

    [Setting]
    private DriveLetter currentSourceDrive;

    // This is the datetimeutc on which the backup (not the original) was taken
    [Setting]
    private System.DateTime snapshotTimeUTC;

    /// <summary>
    /// The snapshot root is cut down to the shadow-copy device prefix, and the restore time is kept
    /// in UTC because the share path formats it directly.
    /// </summary>
    public SnapshotMountable(IVSSBackupLocationProperties props)
    {
      this.snapshotGuid = props.VssSnapshotGuid;
      this.snapshotRoot = GetSnapshotRoot(props.DeviceSnapshotPath);
      this.currentSourceDrive = props.CurrentSourceDrive;
      this.snapshotTimeUTC = props.RestorePoint.ToUniversalTime();
      this.workingDirectory = Mountable.MountableUtils.GetWorkingDirectory();
    }

    public SnapshotMountable(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {}

    //=====================================================================================================================
    #region Utility Functions

    protected MountStatusIs GetMountStatus()
    {
      // Three outcomes: no folder at the exposed path gives NotMounted; a folder whose path
      // differs from the exposure name VSS reports gives PathExists; equal paths give Mounted.
      if (VHDBackupHelper.DirectoryExists(this.ExposedPath) == false)
        return MountStatusIs.NotMounted;

      IVssSnapshotProperties p = VssFactory.CreateForQuery().GetSnapshotProperties(this.snapshotGuid);

      Path currentPath = Path.FromString(p.ExposedName);
      Path requiredPath = Path.FromString(this.ExposedPath);
      if (currentPath != requiredPath)
        return MountStatusIs.PathExists;

      return MountStatusIs.Mounted;
    }
    #endregion

    #region Utility Extended
    /// <summary>
    /// Clears the flag first so the remount starts from a known unmounted state.
    /// </summary>
    protected override void MountOnStatusMismatch()
    {
      this.ClearIsMounted();
      this.Mount(false, true );
    }

    public override void ClearIsMounted()
    {
      this.isMounted = false;
    }

    /// <summary>
    /// Client-accessible snapshots always count as matching. Otherwise only NotMounted with the
    /// flag clear, or Mounted with the flag set, match; PathExists is a mismatch in both cases.
    /// </summary>
    public override bool DoesStatusReflectReality()
    {
      if (this.IsClientAccessible)
        return true;

      MountStatusIs desc = this.GetMountStatus();

      if ((!this.IsMounted) && (desc == MountStatusIs.NotMounted))
        return true;

      if ( this.IsMounted && (desc == MountStatusIs.Mounted))
        return true;

      return false;
    }
    #endregion
    #region VSS
    /// <summary>
    /// True only when the client-accessible bit is set among the snapshot attributes.
    /// </summary>
    public static bool IsClientAccessibleVSS(IVssSnapshotProperties props)
    {
      return (((int)props.SnapshotAttributes) & ((int)VSS_VOLUME_SNAPSHOT_ATTRIBUTES.VSS_VOLSNAP_ATTR_CLIENT_ACCESSIBLE)) == ((int)VSS_VOLUME_SNAPSHOT_ATTRIBUTES.VSS_VOLSNAP_ATTR_CLIENT_ACCESSIBLE);
    }

    public string GetClientAccessiblePath()
    {
      // For drive C this gives \\localhost\C$\@GMT-yyyy.MM.dd-HH.mm.ss\ with the UTC snapshot time
      // filled in.
      return string.Format("\\\\localhost\\{0}$\\@GMT-{1:yyyy.MM.dd-HH.mm.ss}\\", this.currentSourceDrive.Letter, this.snapshotTimeUTC);
    }

    public override void Mount( bool readOnlyIGNORED, bool allowNoPartitionsIGNORED )
    {
      this.MountSnapshot();
    }

    public void MountSnapshot()
    {
      IVssQuery query = VssFactory.CreateForQuery();

      // Client-accessible snapshots need no exposure or reference count; the share path is
      // recorded and the flag set.
      if (this.IsClientAccessible)
      {
        this.tempExposedPath = this.GetClientAccessiblePath();
        EventLog.AlternateLog(nameof(SnapshotMountable), String.Format("Client accessible snapshot '{0}' is exposed as '{1}'",
          this.snapshotGuid, this.tempExposedPath));

        this.isMounted = true;
        return;
      }

      // A temp folder with suffix _vss is created only when neither path is set.
      if (string.IsNullOrEmpty(this.ExposedPath))
        this.tempExposedPath = BaseMountable.GetTempMountPath(this.WorkingDirectory, "_vss");

      EventLog.AlternateLog(nameof(SnapshotMountable), String.Format("Exposing snapshot '{0}' at '{1}'",
        this.snapshotGuid, this.tempExposedPath));

      // Records whether the shared count was raised so the error path undoes only an increment
      // that actually happened.
      bool refCountIncremented = false;
      try
      {
        IVssSnapshotProperties p = query.GetSnapshotProperties(this.SnapshotGuid);

        CommandDaemonProxy.Instance.Execute<int>(
            () => GuidRefCountManager<SnapshotsRefCountManager>.Instance.IncrementRefCount(this.SnapshotGuid));
        refCountIncremented = true;

        Path currentPath = Path.FromString(p.ExposedName);
        Path requiredPath = Path.FromString(this.ExposedPath);
        // Exposure is requested only when the exposure name VSS reports differs from the required
        // path.
        if (currentPath != requiredPath)
        {
          this.exposedPath = query.ExposeSnapshot(this.snapshotGuid, ExposureType.MountPoint, this.ExposedPath);
          // If VSS exposed the snapshot somewhere other than the temp folder, the unused temp
          // folder is deleted, ignoring errors, and the temp path cleared so ExposedPath falls
          // back to the returned path.
          if (!string.IsNullOrEmpty(this.exposedPath) && !string.IsNullOrEmpty(this.tempExposedPath) &&
            this.IsClientAccessible == false && Path.FromString(this.exposedPath) != Path.FromString(this.tempExposedPath))
          {
            try
            {
              System.IO.Directory.Delete(this.tempExposedPath);
            }
            catch { }
            this.tempExposedPath = string.Empty;
          }
        }
      }
      catch(WelmeVio.VSSInterop.SnapshotException ex)
      {
        EventLog.AlternateLog(nameof(SnapshotMountable), "Failed to mount - the VSS system is reporting inconsistent results: " + 
          ex.Message);
        if (refCountIncremented)
        {
          try
          {
            CommandDaemonProxy.Instance.Execute<int>(
                () => GuidRefCountManager<SnapshotsRefCountManager>.Instance.DecrementRefCount(this.SnapshotGuid));
          }
          catch { }
        }
        throw new System.ApplicationException(lsExVSSInconsistentStates, ex);
      }
      // Success is confirmed through GetMountStatus; otherwise the count is decremented, the
      // snapshot unexposed when it reaches zero, the flag cleared and an exception thrown.
      if (this.GetMountStatus() == MountStatusIs.Mounted)
      {
        this.isMounted = true;
        EventLog.AlternateLog(nameof(SnapshotMountable), String.Format("Successfully exposed snapshot '{0}' at '{1}'",
          this.snapshotGuid, this.ExposedPath));
      }
      else
      {
        try
        {
          int refCount = CommandDaemonProxy.Instance.Execute<int>(
              () => GuidRefCountManager<SnapshotsRefCountManager>.Instance.DecrementRefCount(this.SnapshotGuid));
          if (refCount == 0)
            query.UnexposeSnapshot(this.snapshotGuid);
        }
        catch { }
        this.isMounted = false;
        throw new System.ApplicationException(lsExVSSInconsistentStates);
      }
    }

    public override void Unmount(bool forceIGNORED)
    {
      EventLog.AlternateLog(nameof(SnapshotMountable), String.Format("Unexposing snapshot '{0}' from '{1}'",
        this.snapshotGuid, this.tempExposedPath));

      // Only the flag is cleared, matching MountSnapshot, which took no reference for
      // client-accessible snapshots.
      if (this.IsClientAccessible)
      {
        this.isMounted = false;
        return;
      }

      IVssQuery query = VssFactory.CreateForQuery();

      // Only a status ordered after PathExists releases a reference. At a count of zero the
      // snapshot is unexposed and its folder deleted, ignoring errors; once a reference is
      // released both paths are cleared either way.
      if (this.GetMountStatus() > MountStatusIs.PathExists)
      {
        int refCount = CommandDaemonProxy.Instance.Execute<int>(
            () => GuidRefCountManager<SnapshotsRefCountManager>.Instance.DecrementRefCount(this.SnapshotGuid));
        if (refCount == 0)
        {
          query.UnexposeSnapshot(this.snapshotGuid);
          if (!string.IsNullOrEmpty(this.ExposedPath))
          {
            try { System.IO.Directory.Delete(this.ExposedPath); } catch { }
          }
        }
        this.tempExposedPath = "";
        this.exposedPath = "";
      }
      this.isMounted = false;
    }

    public bool IsClientAccessible
    {
      get
      {
        // The first access queries VSS by snapshot id; the cached result is reused afterwards.
        if (!this.isClientAccessible.HasValue)
        {
          IVssSnapshotProperties p = VssFactory.CreateForQuery().GetSnapshotProperties(this.snapshotGuid);
          this.isClientAccessible = IsClientAccessibleVSS(p);
        }
        return this.isClientAccessible.Value;
      }
    }

    #endregion
    #region ISnapshotMountable Members
    // SNAPSHOTxxx\ =>\\localhost\c$\@GMT-yyyy.mm.dd-hh.mm.ss\

    private const string SHADOW_COPY_PATH_ROOT = @"\\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy";

    /// <summary>
    /// Returns the input when not mounted or for an empty or backslash-only path. A non-shadow path
    /// keeps its part after the volume root, appended to the exposed path. A shadow path under this
    /// snapshot root loses the root and its separator, so &lt;root&gt;\dir\f becomes
    /// &lt;exposed&gt;\dir\f.
    /// </summary>
    public string TranslatePath(string fromPath)
    {
      if (!this.IsMounted || fromPath.TrimEnd('\\').Length == 0)
        return fromPath;

      if (!fromPath.StartsWith(SHADOW_COPY_PATH_ROOT, StringComparison.InvariantCultureIgnoreCase))
      {
        WelmeVio.Traverser.Path sourcePath = WelmeVio.Traverser.Path.FromString(fromPath);

        return this.ExposedPath.TrimEnd('\\') + @"\" + sourcePath.PathWithoutVolumeRoot.LogicalPath;
      }

      // Shadow paths belonging to another snapshot are returned unchanged.
      if (fromPath.TrimEnd('\\').Substring(0, this.snapshotRoot.Length) != this.snapshotRoot)
        return fromPath;

      return this.ExposedPath.TrimEnd('\\') + @"\" + (fromPath.Length > this.snapshotRoot.Length ? fromPath.Substring(this.snapshotRoot.Length + 1) : string.Empty);
    }

    /// <summary>
    /// Strips the snapshot root and leading backslashes, so &lt;root&gt;\dir\f gives dir\f;
    /// non-shadow paths are returned as given.
    /// </summary>
    public string GetRelativePathFromSnapshotRoot(string snapshotPath)
    {
      if (!this.IsSnapshotPath( snapshotPath ))
        return snapshotPath;

      return snapshotPath.Substring(this.GetSnapshotRoot(snapshotPath).Length).TrimStart('\\');
    }

    public virtual bool IsSnapshotPath(string path)
    {
      // Case-sensitive prefix test, unlike the case-insensitive check in TranslatePath.
      return path.StartsWith(SHADOW_COPY_PATH_ROOT);
    }

    /// <summary>
    /// The root ends at the first backslash after the device prefix; a trailing backslash is added
    /// first so a bare device path such as &lt;prefix&gt;7 yields itself. Null and non-shadow paths
    /// are returned unchanged.
    /// </summary>
    public virtual string GetSnapshotRoot(string path)
    {
      if (path != null)
      {
        if (this.IsSnapshotPath(path))
        {
          path = path.TrimEnd('\\') + "\\";

          return path.Substring(0, path.IndexOf('\\', SnapshotMountable.SHADOW_COPY_PATH_ROOT.Length));
        }
      }

      return path;
    }
    #endregion
  }
}
