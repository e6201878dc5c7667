/*
 * Answers whether one component is selected and whether a writer takes part.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IVssQuerySelections
    {
        bool IsComponentSelected( IComponent component );

        bool IsWriterParticipating( Guid writerId );
    }
}
