/*
 * Restore session: set selections, redirect a component's files to an alternate path, run
 * PreRestore and PostRestore, and record each instance's file-restore status.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IVssRestore : IVssRestoreQuery, IVss, IDisposable
    {
        bool IsVssRestore { get; }

        void SetSelections( IVssSelections selections );

        void AddNewTarget( IComponentWithType component, IFileDesc fileDesc, string alternatePath );

        void PreRestore();

        void SetFileRestoreStatus( IComponentInstance component, VssSuccessStatus succeeded );

        void PostRestore();
    }
}
