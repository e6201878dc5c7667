using System;
using System.Runtime.InteropServices;

namespace MountToolLib
{
  /// <summary>
  /// The process's mount tool: the service that mounts for it (switchable, e.g. to a restore's own
  /// embedded one) and the actor told when a mountable's data changed (the service itself).
  /// </summary>
  public static class MountToolConfiguration
  {
    private static readonly object sync = new object();
    private static MountToolService instance = new MountToolService();

    public static MountToolService Instance
    {
      get { lock (sync) return instance; }
    }

    private static readonly Information.BackupSearch uiInstance = new Information.BackupSearch();

    /// <summary>
    /// The mount tool UI's search for the backups it can mount from.
    /// </summary>
    public static Information.BackupSearch UIInstance
    {
      get { return uiInstance; }
    }

    /// <summary>
    /// Whether virtual disks can be merged (exported) here: Hyper-V's image management service.
    /// </summary>
    public static bool IsMergeSupported
    {
      get { return new Providers.Mountable.VHDMountable.MSAPI.MSAPI().IsVhdApiAvailable; }
    }

    /// <summary>
    /// Makes newInstance the mount tool and hands back the one it replaces, to switch back to.
    /// </summary>
    public static MountToolService SwitchInstance(MountToolService newInstance)
    {
      lock (sync)
      {
        MountToolService old = instance;
        instance = newInstance;
        return old;
      }
    }

    /// <summary>
    /// Whether this system has the Windows virtual disk API (virtdisk.dll, Windows 7 and Server
    /// 2008 R2 on), through which the mount tool attaches VHD files.
    /// </summary>
    public static bool IsVhdApiAvailable
    {
      get
      {
        try
        {
          IntPtr module = LoadLibrary("virtdisk.dll");
          if (module == IntPtr.Zero) return false;
          FreeLibrary(module);
          return true;
        }
        catch (DllNotFoundException)
        {
          return false;
        }
        catch (EntryPointNotFoundException)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// A VHD file to attach through the Windows virtual disk API, from the given path (or one set
    /// later).
    /// </summary>
    public static IVHDMountableCreator CreateVHDMountable(string sourcePath)
    {
      return new Providers.Mountable.VHDMountable.MSAPIMountable { SourcePath = sourcePath };
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern IntPtr LoadLibrary(string fileName);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool FreeLibrary(IntPtr module);

    public static IDataChangedActor GetDataChangedActor()
    {
      return Instance;
    }
  }
}
