/*
 * Receives the outcome of a backup: one call per writer, and one per component with its success
 * status.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IVssBackupReporter
    {
        void AddWriter( Guid writerId, string writerName, bool isSystemStateWriter );

        void AddComponent( IComponentInfo componentInfo, VssSuccessStatus success );
    }
}
