/*
 * Adds checks for whether a writer is selected and whether the selection holds anything active or
 * nothing at all.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IVssBackupSelections : IVssSelections
    {
        bool IsWriterSelected( Guid writerId );

        bool HasActiveSelections { get; }

        bool IsEmpty { get; }
    }
}
