using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// The VSS writers and components a job backs up: VssWriterSelection and
    /// VssComponentSelection entries. Node states follow FileSelections.GetState: 2 checked,
    /// 1 something below is checked, 0 neither.
    /// </summary>
    [ClassSetting(ClassSectionType.BackupSetting)]
    [Serializable]
    public class VssSelections : BackupSelectionsBase, IVssBackupSelections
    {
        public VssSelections() {}

        /// <summary>
        /// A copy with the same writer and component selections, which the engine's run can
        /// change without touching the job's own.
        /// </summary>
        public VssSelections(VssSelections other)
        {
            selections.AddRange(other.selections);
        }

        public VssSelections(SerializationInfo info, StreamingContext context) : base(info, context) {}

        private IEnumerable<VssWriterSelection> WriterSelections
        {
            get { return selections.OfType<VssWriterSelection>(); }
        }

        private IEnumerable<VssComponentSelection> ComponentSelections
        {
            get { return selections.OfType<VssComponentSelection>(); }
        }

        #region IVssBackupSelections

        public bool AllSelected
        {
            get { return false; }
        }

        /// <summary>
        /// System state is chosen in SystemSelections; the engines wrap these selections in
        /// VssSelectionsSelectSystemState for it.
        /// </summary>
        public bool SystemStateSelected
        {
            get { return false; }
        }

        public bool IncludeFiles
        {
            get { return selections.OfType<IVssSelection>().Any(s => s.IncludeFiles); }
        }

        public bool IncludeFilesForWriter(Guid writerId, WriterMetadataCollection wmc)
        {
            return WriterSelections.Any(s => s.WriterId == writerId && s.IncludeFiles)
                || ComponentSelections.Any(s => s.WriterId == writerId && s.IncludeFiles);
        }

        public IEnumerable<IComponent> ExplicitlySelectedComponents
        {
            get { return ComponentSelections.Cast<IComponent>().ToList(); }
        }

        public IEnumerable<Guid> ExplicitlySelectedWriters
        {
            get { return WriterSelections.Select(s => s.WriterId).ToList(); }
        }

        public bool IsWriterSelected(Guid writerId)
        {
            return isWriterExplicitlySelected(writerId) || ComponentSelections.Any(s => s.WriterId == writerId);
        }

        public bool IsEmpty
        {
            get { return selections.Count == 0; }
        }

        bool IVssBackupSelections.HasActiveSelections
        {
            get { return HasActiveSelections; }
        }

        #endregion

        public bool isWriterExplicitlySelected(Guid writerId)
        {
            return WriterSelections.Any(s => s.WriterId == writerId);
        }

        public void AddWriter(Guid writerId)
        {
            if (!isWriterExplicitlySelected(writerId))
                AddSelection(new VssWriterSelection(writerId));
        }

        public void RemoveWriter(Guid writerId)
        {
            foreach (VssWriterSelection selection in WriterSelections.Where(s => s.WriterId == writerId).ToList())
                RemoveSelection(selection);
        }

        public void AddComponent(IComponent component)
        {
            AddComponent(component, true);
        }

        public void AddComponent(IComponent component, bool includeFiles)
        {
            VssComponentSelection selection = ComponentSelections.FirstOrDefault(s => ComponentUtil.AreSame(s, component));
            if (selection == null)
            {
                selection = new VssComponentSelection(component);
                AddSelection(selection);
            }
            selection.IncludeFiles = includeFiles;
        }

        public void RemoveComponent(IComponent component)
        {
            foreach (VssComponentSelection selection in ComponentSelections.Where(s => ComponentUtil.AreSame(s, component)).ToList())
                RemoveSelection(selection);
        }

        /// <summary>
        /// Unchecking a top-level component of a writer selected whole turns the writer selection
        /// into selections of its other top-level components.
        /// </summary>
        public void RemoveTopLevelComponent(IComponent component, WriterMetadata writerMetadata)
        {
            if (isWriterExplicitlySelected(writerMetadata.WriterId))
            {
                RemoveWriter(writerMetadata.WriterId);
                foreach (WriterMetadata.Component other in writerMetadata.TopLevelComponents)
                {
                    if (!ComponentUtil.AreSame(other, component))
                        AddComponent(other);
                }
            }
            RemoveComponent(component);
        }

        public int GetWriterState(Guid writerId)
        {
            if (isWriterExplicitlySelected(writerId))
                return 2;
            if (ComponentSelections.Any(s => s.WriterId == writerId))
                return 1;
            return 0;
        }

        public bool IsComponentChecked(IComponent component)
        {
            return ComponentSelections.Any(s => ComponentUtil.AreSame(s, component));
        }

        /// <summary>
        /// 2 when the component, a component above it or its whole writer is selected; 1 when a
        /// component below it is.
        /// </summary>
        public int GetComponentState(IComponent component)
        {
            if (isWriterExplicitlySelected(component.WriterId))
                return 2;
            if (ComponentSelections.Any(s => ComponentUtil.AreSame(s, component) || ComponentUtil.IsSubcomponentOf(component, s)))
                return 2;
            if (ComponentSelections.Any(s => ComponentUtil.IsSubcomponentOf(s, component)))
                return 1;
            return 0;
        }

        /// <summary>
        /// The selections whose writer or component this machine's VSS metadata no longer has.
        /// </summary>
        public List<IBackupSelection> GetMissingSelections()
        {
            WriterMetadataCollection wmc = VssFactory.VssApplicationSupport.MetadataCollection;
            List<IBackupSelection> missing = new List<IBackupSelection>();
            foreach (VssWriterSelection selection in WriterSelections)
            {
                if (!wmc.Writers.Any(w => w.WriterId == selection.WriterId))
                    missing.Add(selection);
            }
            foreach (VssComponentSelection selection in ComponentSelections)
            {
                if (!wmc.Components.Any(c => ComponentUtil.AreSame(c, selection)))
                    missing.Add(selection);
            }
            return missing;
        }

        /// <summary>
        /// Full paths of the files of every component these selections take in, once expanded
        /// against the given metadata.
        /// </summary>
        public List<string> GetAllIncludedFiles(WriterMetadataCollection wmc)
        {
            IVssExpandedSelections expanded = wmc.ExpandSelections(this);
            List<string> files = new List<string>();
            foreach (WriterMetadata.Component component in wmc.Components)
            {
                if (!expanded.IsComponentSelected(component))
                    continue;
                foreach (WriterMetadata.FileDesc file in component.AllFiles)
                {
                    if (!files.Contains(file.FullPath))
                        files.Add(file.FullPath);
                }
            }
            return files;
        }
    }
}
