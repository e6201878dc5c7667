/*
 * Abstract base for objects that can be mounted and unmounted, persisting the mounted flag,
 * working directory and mismatch policy as settings. Subclasses supply the real check and actions
 * through DoesStatusReflectReality, Mount, Unmount and MountOnStatusMismatch.
 * EnsureStatusReflectsReality compares the stored status with reality and, following the policy,
 * unmounts, remounts or just corrects the stored flag. Initialize applies defaults only to newly
 * constructed objects; deserialized ones keep their stored values and get Initialize(true) from
 * OnDeserialization. Helpers build randomized temporary paths under the working directory for
 * mount points and differencing files.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Commands;
using WelmeVio.Logging;
using WelmeVio.Settings;
using System.IO;
using WelmeVio.Traverser;

namespace MountToolLib.Providers.Mountable
{
  [Serializable]
  [ClassSetting(ClassSectionType.Volatile | ClassSectionType.Configuration | ClassSectionType.State)]
  public abstract class BaseMountable : DataChangedSettingsObject
  {
    #region IMountable Members

    /// <summary>
    /// Persisted as a setting so the recorded state survives serialization; subclasses set it after
    /// their own mount work, and EnsureStatusReflectsReality weighs it against what the subclass
    /// reports.
    /// </summary>
    [Setting]
    protected bool isMounted = false;

    public bool IsMounted
    {
      get { return this.isMounted; }
    }

    /// <summary>
    /// If the backup does not presently reflect the reality of the situation this method will return false
    /// </summary>
    public abstract bool DoesStatusReflectReality();

    public abstract void Mount( bool readOnly, bool allowNoPartitions );
    public abstract void Unmount( bool force );

    [Setting]
    protected string workingDirectory = null;

    public string WorkingDirectory
    {
      get { return this.workingDirectory; }
      set { this.workingDirectory = value; }
    }

    /// <summary>
    /// Initialize sets this to Unmount for new objects; deserialized objects keep their stored
    /// value.
    /// </summary>
    [Setting]
    protected ActionOnMountStatusMismatch actionOnMountStatusMismatch;

    /// <summary>
    /// The source of the IMountable this is (every subclass is one).
    /// </summary>
    public virtual string OriginalSourceString
    {
      // Goes through the IMountable interface so a subclass's explicit SourcePath implementation
      // is the one used.
      get { return ((IMountable)this).SourcePath; }
    }

    public ActionOnMountStatusMismatch ActionOnMountStatusMismatch
    {
      get { return this.actionOnMountStatusMismatch; }
      set { this.actionOnMountStatusMismatch = value; }
    }

    #endregion

    /// <summary>
    /// Only this constructor applies defaults; the serialization constructor leaves fields to the
    /// settings base and OnDeserialization.
    /// </summary>
    protected BaseMountable()
    {
      this.Initialize(false);
    }

    public BaseMountable(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    /// <summary>
    /// Does nothing when status already matches reality. Otherwise the branches are tried in order:
    /// the Unmount policy, or MatchRealityToStatus while recorded unmounted, forces an unmount; the
    /// Mount policy, or MatchRealityToStatus while recorded mounted, remounts; MatchStatusToReality
    /// only corrects the flag. Any other policy value leaves everything as it is.
    /// </summary>
    public virtual void EnsureStatusReflectsReality()
    {
      if (!this.DoesStatusReflectReality())
      {
        if (this.ActionOnMountStatusMismatch == ActionOnMountStatusMismatch.Unmount
          || (this.IsMounted == false && this.ActionOnMountStatusMismatch == ActionOnMountStatusMismatch.MatchRealityToStatus))
        {
          try
          {
            this.LogDebug("Unmounting due to reality check");
            this.Unmount( true );
          }
          catch
          {
            // Under the plain Unmount policy a failed unmount is swallowed; when reached through
            // MatchRealityToStatus the exception propagates to the caller.
            if (this.ActionOnMountStatusMismatch != ActionOnMountStatusMismatch.Unmount)
              throw;
          }
          return;
        }
        if (this.ActionOnMountStatusMismatch == ActionOnMountStatusMismatch.Mount
          || (this.IsMounted == true && this.ActionOnMountStatusMismatch == ActionOnMountStatusMismatch.MatchRealityToStatus))
        {
          this.LogDebug("Mounting due to reality check");
          MountOnStatusMismatch();
          return;
        }
        if (this.ActionOnMountStatusMismatch == ActionOnMountStatusMismatch.MatchStatusToReality)
        {
          this.LogDebug("Updating status due to reality check");
          UpdateMountStatus();
          return;
        }
      }
    }
    #region Utility
    protected abstract void MountOnStatusMismatch();

    /// <summary>
    /// Starts from a random temp path tagged BM01. With a non-blank working directory only its file
    /// name without extension is kept and placed there; otherwise the full temp path is used. The
    /// suffix is then appended, so C:\work with suffix _vss gives C:\work\&lt;random&gt;_vss.
    /// </summary>
    public static string GetTempMountPath(string workingDirectory, string suffix = "")
    {
      string result = WelmeVio.Traverser.Path.GetRandomTempFilePath("BM01").LogicalPath;

      if (!String.IsNullOrWhiteSpace(workingDirectory))
      {
        result = System.IO.Path.Combine(workingDirectory, System.IO.Path.GetFileNameWithoutExtension(result));
      }

      result += suffix;

      // The directory is created before returning, so callers always receive a path that exists.
      System.IO.Directory.CreateDirectory(result);
      return result;
    }

    /// <summary>
    /// Same naming as GetTempMountPath but tagged BM02, using the instance working directory and
    /// creating nothing; extension .vhdx gives &lt;random&gt;_difference.vhdx.
    /// </summary>
    public string GetTempDifferencingMountPath(string extension)
    {
      string result = WelmeVio.Traverser.Path.GetRandomTempFilePath("BM02").LogicalPath;

      if (!String.IsNullOrWhiteSpace(this.WorkingDirectory))
      {
        result = System.IO.Path.Combine(this.WorkingDirectory, System.IO.Path.GetFileNameWithoutExtension(result));
      }

      return result + "_difference" + extension;
    }

    #endregion
    #region Serialization
    /// <summary>
    /// Runs after the settings base restores fields; Initialize(true) lets subclass overrides
    /// rebuild state without resetting stored values.
    /// </summary>
    public override void OnDeserialization(Object sender)
    {
      base.OnDeserialization(sender);

      this.Initialize(true);
    }

    public virtual void ClearIsMounted()
    {
      this.isMounted = false;
    }
    #endregion
    #region Initialization
    protected virtual void Initialize(bool deserializing)
    {
      if (!deserializing)
      {
        this.workingDirectory = MountableUtils.GetWorkingDirectory();

        this.actionOnMountStatusMismatch = ActionOnMountStatusMismatch.Unmount;
      }
    }
    #endregion

    #region Utility Functions
    /// <summary>
    /// Inverts the stored flag only when a mismatch is reported, treating the mount state as
    /// two-valued.
    /// </summary>
    protected virtual void UpdateMountStatus()
    {
      if (!this.DoesStatusReflectReality())
      {
        this.isMounted = !this.isMounted;
      }
    }
    #endregion
  }
}
