using System;
using System.Collections.Generic;

namespace MountToolLib.Services
{
  /// <summary>
  /// The mount tool UI's side of a mount tool working on this system's backup: the mountables it
  /// exposes (mounts) for the tasks that ask the mount tool to.
  /// </summary>
  public class MountToolUIServiceUsingSystemBackupInformation
  {
    public MountToolUIServiceUsingSystemBackupInformation(MountToolService mountTool)
    {
      MountablesService = new MountablesService(mountTool);
    }

    public MountablesService MountablesService { get; private set; }
  }

  /// <summary>
  /// Takes the mount tool's expose and unexpose requests: mounts or unmounts the mountable through
  /// the mount tool and keeps those exposed, by the task that asked.
  /// </summary>
  public class MountablesService
  {
    private readonly Dictionary<Guid, IMountable> exposedMountables = new Dictionary<Guid, IMountable>();

    public MountablesService(MountToolService mountTool)
    {
      mountTool.ExposeMountableRequested += (sender, args) =>
      {
        mountTool.Mount(args.Mountable, args.ReadOnly, args.AllowNoPartitions);
        lock (exposedMountables)
          exposedMountables[args.TaskId] = args.Mountable;
        args.IsHandled = true;
      };
      mountTool.UnexposeMountableRequested += (sender, args) =>
      {
        mountTool.Unmount(args.Mountable, args.Force);
        lock (exposedMountables)
          exposedMountables.Remove(args.TaskId);
        args.IsHandled = true;
      };
    }

    public IDictionary<Guid, IMountable> ExposedMountables
    {
      get
      {
        lock (exposedMountables)
          return new Dictionary<Guid, IMountable>(exposedMountables);
      }
    }
  }
}
