using System;
using System.Collections.Generic;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Hands on the given selections with every writer selected.
    /// </summary>
    public class VssSelectionsEnableAllWriters : IVssBackupSelections
    {
        private readonly IVssBackupSelections inner;

        public VssSelectionsEnableAllWriters(IVssBackupSelections inner)
        {
            this.inner = inner;
        }

        public bool AllSelected { get { return true; } }

        public bool SystemStateSelected { get { return inner.SystemStateSelected; } }

        public bool IncludeFiles { get { return inner.IncludeFiles; } }

        public bool IncludeFilesForWriter(Guid writerId, WriterMetadataCollection wmc)
        {
            return inner.IncludeFilesForWriter(writerId, wmc);
        }

        public IEnumerable<IComponent> ExplicitlySelectedComponents { get { return inner.ExplicitlySelectedComponents; } }

        public IEnumerable<Guid> ExplicitlySelectedWriters { get { return inner.ExplicitlySelectedWriters; } }

        public bool IsWriterSelected(Guid writerId)
        {
            return true;
        }

        public bool HasActiveSelections { get { return true; } }

        public bool IsEmpty { get { return false; } }
    }
}
