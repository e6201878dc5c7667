using System;
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// What a writer's metadata tells of one of its components: its identity, how it may be
    /// selected, and the files it covers.
    /// </summary>
    public interface IComponentInfo : IComponentInstance, IComponentWithCaption
    {
        byte[] Icon { get; }

        bool RestoreMetadata { get; }

        bool NotifyOnBackupComplete { get; }

        bool Selectable { get; }

        bool SelectableForRestore { get; }

        ICollection<WriterMetadata.FileDesc> Files { get; }

        ICollection<WriterMetadata.FileDesc> DatabaseFiles { get; }

        ICollection<WriterMetadata.FileDesc> DatabaseLogFiles { get; }

        ICollection<WriterMetadata.ComponentIdentifier> Dependencies { get; }
    }
}
