using System;
using WelmeVio.Replicator;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
    /// <summary>
    /// The VSS side of a restore: which files the selected writer components hold, where each
    /// file goes (now or at the next start), the writers told before and after the files are put
    /// back, and which components lost a file on the way.
    /// </summary>
    public interface IVssRestoreManager : IVssRestoreActionManager, IVssFileManager, IVssServiceManager
    {
        bool SetDirectoryFailed(Path directory);

        bool SetFileFailed(Path file);

        void StopServices();

        void StartServices();

        bool RebootRequired { get; }

        void VisitComponents(EventHandler<VssComponentVisitorArgs> handler);
    }
}
