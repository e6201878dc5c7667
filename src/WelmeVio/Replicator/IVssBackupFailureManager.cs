/*
 * Records VSS backup failures at three scopes, all, a directory or a single file; the extended
 * interface also marks a writer failed by its writer and instance ids.
 */
using System;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IVssBackupFailureManager
    {
        void SetAllFailed();

        bool SetDirectoryFailed(Path directory);

        bool SetFileFailed(Path file);
    }

    public interface IVssFailureManager : IVssBackupFailureManager
    {
        void SetWriterFailed(Guid writerId, Guid instanceId);
    }
}
