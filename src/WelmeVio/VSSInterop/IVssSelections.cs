/*
 * What a user chose: everything, system state, explicit components or writers, and whether files
 * are included.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IVssSelections
    {
        bool AllSelected { get; }

        bool SystemStateSelected { get; }

        bool IncludeFiles { get; }

        /// <summary>
        /// Unlike the IncludeFiles property, this gets a writer id and the writer metadata, so the
        /// answer can differ from one writer to the next.
        /// </summary>
        bool IncludeFilesForWriter( Guid writerId, WriterMetadataCollection wmc );

        IEnumerable< IComponent > ExplicitlySelectedComponents { get; }

        IEnumerable< Guid > ExplicitlySelectedWriters { get; }
    }
}
