/*
 * Decorator that pairs another mountable with a task id and forwards nearly every member to it.
 * Mount and Unmount first raise a request on the shared MountToolConfiguration instance; if a
 * handler marks it handled, the mountable it returns replaces the wrapped one and the local
 * operation is skipped, otherwise the wrapped object does the work. The wrapped mountable and task
 * id are settings, so the decorator persists with its inner object.
 */
using System;
using WelmeVio.VSSInterop;
using WelmeVio.Traverser;

using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Commands.Remoting;
using WelmeVio.Replicator;
using WelmeVio.Core;

namespace MountToolLib.Providers.Mountable
{
  [Serializable]
  [ClassSetting(ClassSectionType.Volatile | ClassSectionType.Configuration | ClassSectionType.State)]
  public abstract class ServiceMountableBase : DataChangedSettingsObject, IMountable, IMountableTaskId
  {
    #region IMountableTaskId Members
    /// <summary>
    /// Taken from the supplied task-id source, or IMountableTaskIdHelper.FakeId when none is given.
    /// </summary>
    [Setting]
    protected Guid taskId;
    public Guid TaskId
    {
      get { return taskId; }
    }
    #endregion

    [Setting]
    protected IMountable inner;
    
    /// <summary>
    /// Delegates to the wrapped object when it is a DataChangedSettingsObject; otherwise reads as
    /// true and ignores assignments, leaving this instance's own switch untouched.
    /// </summary>
    public override bool EnableDataChangedNotifications
    {
      get
      {
        return inner as DataChangedSettingsObject == null || ((DataChangedSettingsObject)inner).EnableDataChangedNotifications;
      }
      set
      {
        if (inner as DataChangedSettingsObject != null)
          ((DataChangedSettingsObject)inner).EnableDataChangedNotifications = value;
      }
    }

    public ServiceMountableBase(IMountable inner, IMountableTaskId mountableTaskId)
    {
      this.inner = inner;
      taskId = mountableTaskId != null ? mountableTaskId.TaskId : IMountableTaskIdHelper.FakeId;
    }

    public ServiceMountableBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    public void ClearIsMounted()
    {
      inner.ClearIsMounted();
    }

    /// <summary>
    /// The args carry task id, wrapped mountable and both flags to handlers. After a handled
    /// request inner is swapped for args.Mountable, so later calls, IsMounted included, go to that
    /// object.
    /// </summary>
    public void Mount(bool readOnly, bool allowNoPartitions)
    {
      ExposeMountableEventArgs args = new ExposeMountableEventArgs(taskId, inner, readOnly, allowNoPartitions );
      MountToolConfiguration.Instance.RequestExposeMountable(args);

      if (args.IsHandled)
      {
        inner = args.Mountable;
        return;
      }

      inner.Mount(readOnly, allowNoPartitions);
    }

    /// <summary>
    /// Mirrors Mount: a handled request replaces inner with the handler's mountable; otherwise the
    /// wrapped object unmounts with the same force flag.
    /// </summary>
    public void Unmount(bool force)
    {
      UnexposeMountableEventArgs args = new UnexposeMountableEventArgs(taskId, inner, force);
      MountToolConfiguration.Instance.RequestUnexposeMountable(args);

      if (args.IsHandled)
      {
        inner = args.Mountable;
        return;
      }

      inner.Unmount( force );
    }

    public void EnsureStatusReflectsReality()
    {
      inner.EnsureStatusReflectsReality();
    }

    public bool DoesStatusReflectReality()
    {
      return inner.DoesStatusReflectReality();
    }

    public bool IsMounted
    {
      get { return inner.IsMounted; }
    }

    public string SourcePath
    {
      get { return inner.SourcePath; }
    }

    public string OriginalSourceString
    {
      get { return inner.OriginalSourceString; }
    }

    public string ExposedPath
    {
      get
      {
        return inner.ExposedPath;
      }
      set
      {
        inner.ExposedPath = value;
      }
    }

    public string WorkingDirectory
    {
      get
      {
        return inner.WorkingDirectory;
      }
      set
      {
        inner.WorkingDirectory = value;
      }
    }

    public ActionOnMountStatusMismatch ActionOnMountStatusMismatch
    {
      get
      {
        return inner.ActionOnMountStatusMismatch;
      }
      set
      {
        inner.ActionOnMountStatusMismatch = value;
      }
    }
  }
}
