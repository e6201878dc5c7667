using System;
using System.Collections.Generic;
using WelmeVio.VSSInterop;

namespace WelmeVio.Restore.HyperV
{
    /// <summary>
    /// VSS selections of one writer component alone, with its files (a guest's in-place restore).
    /// </summary>
    public class SingleComponentSelections : IVssSelections
    {
        private readonly IComponent component;

        public SingleComponentSelections(IComponent component)
        {
            this.component = component;
        }

        public bool AllSelected { get { return false; } }

        public bool SystemStateSelected { get { return false; } }

        public bool IncludeFiles { get { return true; } }

        public bool IncludeFilesForWriter(Guid writerId, WriterMetadataCollection wmc)
        {
            return writerId == component.WriterId;
        }

        public IEnumerable<IComponent> ExplicitlySelectedComponents { get { return new[] { component }; } }

        public IEnumerable<Guid> ExplicitlySelectedWriters { get { return new Guid[0]; } }
    }
}
