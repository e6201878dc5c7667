using System;

namespace MountToolLib
{
  /// <summary>
  /// A request to expose (mount) a mountable for a task. A handler that takes the request (a
  /// service that mounts on the caller's behalf) sets IsHandled and may hand back the mountable
  /// that now stands for the mounted one.
  /// </summary>
  public class ExposeMountableEventArgs : EventArgs
  {
    public ExposeMountableEventArgs(Guid taskId, IMountable mountable, bool readOnly, bool allowNoPartitions)
    {
      this.TaskId = taskId;
      this.Mountable = mountable;
      this.ReadOnly = readOnly;
      this.AllowNoPartitions = allowNoPartitions;
    }

    public Guid TaskId { get; private set; }
    public IMountable Mountable { get; set; }
    public bool ReadOnly { get; private set; }
    public bool AllowNoPartitions { get; private set; }
    public bool IsHandled { get; set; }
  }

  /// <summary>
  /// A request to unexpose (unmount) a mountable for a task; handled like ExposeMountableEventArgs.
  /// </summary>
  public class UnexposeMountableEventArgs : EventArgs
  {
    public UnexposeMountableEventArgs(Guid taskId, IMountable mountable, bool force)
    {
      this.TaskId = taskId;
      this.Mountable = mountable;
      this.Force = force;
    }

    public Guid TaskId { get; private set; }
    public IMountable Mountable { get; set; }
    public bool Force { get; private set; }
    public bool IsHandled { get; set; }
  }
}
