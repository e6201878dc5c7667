using System;

namespace MountToolLib
{
  /// <summary>
  /// The task (job execution, restore) a mountable was made for, so that a mount service can tell
  /// whose mount it is asked to expose.
  /// </summary>
  public interface IMountableTaskId
  {
    Guid TaskId { get; }
  }

  public static class IMountableTaskIdHelper
  {
    /// <summary>
    /// The task id of a mountable made for no task.
    /// </summary>
    public static readonly Guid FakeId = Guid.Empty;
  }
}
