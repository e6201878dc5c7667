using System;
using System.Collections.Generic;
using System.Linq;

namespace MountToolLib
{
    /// <summary>
    /// Names a mountable by the file it mounts, so it can be unregistered after the mountable
    /// itself is let go.
    /// </summary>
    public class MountableId : IEquatable<MountableId>
    {
        public MountableId(IMountable mountable)
        {
            SourcePath = mountable.SourcePath;
        }

        public string SourcePath { get; private set; }

        public bool Equals(MountableId other) => other != null && string.Equals(SourcePath, other.SourcePath, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => Equals(obj as MountableId);
        public override int GetHashCode() => (SourcePath ?? string.Empty).ToLowerInvariant().GetHashCode();
    }

    /// <summary>
    /// The backup volumes a restore has mounted, watched until it unmounts them: what is still
    /// registered when the process exits is unmounted then, so no volume stays mounted behind a
    /// restore that ended without unmounting.
    /// </summary>
    public static class MountableMonitoringHelper
    {
        private static readonly Dictionary<MountableId, IMountable> registered = new Dictionary<MountableId, IMountable>();

        static MountableMonitoringHelper()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => UnmountRegistered();
        }

        public static void Register(IMountable mountable)
        {
            lock (registered)
                registered[new MountableId(mountable)] = mountable;
        }

        public static void Unregister(MountableId id)
        {
            lock (registered)
                registered.Remove(id);
        }

        private static void UnmountRegistered()
        {
            List<IMountable> left;
            lock (registered)
            {
                left = registered.Values.ToList();
                registered.Clear();
            }
            foreach (IMountable mountable in left.Where(m => m.IsMounted))
            {
                try
                {
                    MountToolConfiguration.Instance.Unmount(mountable, true);
                }
                catch (Exception ex)
                {
                    WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Error, "MountableMonitoringHelper", string.Empty, "Unmount at exit failed: " + mountable.SourcePath, ex);
                }
            }
        }
    }
}
