using System;
using System.Collections.Generic;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Hands on the given selections with the system state selected as well.
    /// </summary>
    public class VssSelectionsSelectSystemState : IVssBackupSelections
    {
        private readonly IVssBackupSelections inner;

        public VssSelectionsSelectSystemState(IVssBackupSelections inner)
        {
            this.inner = inner;
        }

        public bool AllSelected { get { return inner.AllSelected; } }

        public bool SystemStateSelected { get { return true; } }

        public bool IncludeFiles { get { return inner.IncludeFiles; } }

        public bool IncludeFilesForWriter(Guid writerId, WriterMetadataCollection wmc)
        {
            return inner.IncludeFilesForWriter(writerId, wmc);
        }

        public IEnumerable<IComponent> ExplicitlySelectedComponents { get { return inner.ExplicitlySelectedComponents; } }

        public IEnumerable<Guid> ExplicitlySelectedWriters { get { return inner.ExplicitlySelectedWriters; } }

        public bool IsWriterSelected(Guid writerId)
        {
            return inner.IsWriterSelected(writerId);
        }

        public bool HasActiveSelections { get { return true; } }

        public bool IsEmpty { get { return false; } }
    }
}
