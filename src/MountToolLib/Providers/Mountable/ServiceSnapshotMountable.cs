/*
 * Service-layer wrapper for snapshot mountables: mounting goes through the base class's
 * request-then-fallback logic, while snapshot queries and path translation are forwarded to the
 * current wrapped object.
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
  [ClassSetting(ClassSectionType.Volatile|ClassSectionType.Configuration|ClassSectionType.State)]
  public class ServiceSnapshotMountable : ServiceMountableBase, ISnapshotMountable
  {
    public ServiceSnapshotMountable(ISnapshotMountable inner, IMountableTaskId mountableTaskId) : base(inner, mountableTaskId)
    { }

    public ServiceSnapshotMountable(SerializationInfo info, StreamingContext context) : base(info,context)
    {}

    #region ISnapshotMountable Members

    /// <summary>
    /// Re-cast on every access so it tracks the object installed by a handled mount or unmount
    /// request.
    /// </summary>
    protected ISnapshotMountable Inner
    {
      get { return inner as ISnapshotMountable; }
    }

    public System.Guid SnapshotGuid
    {
      get { return Inner.SnapshotGuid; }
    }

    public string SnapshotRoot
    {
      get { return Inner.SnapshotRoot; }
    }

    /// <summary>
    /// Routes through the base Mount with both flags false, giving expose handlers a chance to take
    /// over instead of calling the inner MountSnapshot directly.
    /// </summary>
    public void MountSnapshot()
    {
      this.Mount(false, false);
    }

    public string GetClientAccessiblePath()
    {
      return Inner.GetClientAccessiblePath();
    }

    public bool IsClientAccessible
    {
      get { return Inner.IsClientAccessible; }
    }

    public string TranslatePath(string fromPath)
    {
      return Inner.TranslatePath( fromPath );
    }

    public string GetRelativePathFromSnapshotRoot(string snapshotPath)
    {
      return Inner.GetRelativePathFromSnapshotRoot( snapshotPath );
    }

    public bool IsSnapshotPath(string path)
    {
      return Inner.IsSnapshotPath( path );
    }

    public string GetSnapshotRoot(string path)
    {
      return Inner.GetSnapshotRoot(path);
    }

    #endregion
  }
}
