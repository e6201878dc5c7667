using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// What the VSS writers say of the files: the files of the selected components (included),
    /// the files every writer asks to leave out (excluded), and which components lost a file
    /// along the way. Paths of the metadata are read through the translator (e.g. onto a
    /// snapshot).
    /// </summary>
    public class VssFileManager : IVssFileManager, IVssFailureManager
    {
        public enum Mode
        {
            /// <summary>Backing up: the selected components' files are always copied.</summary>
            Backup,
            /// <summary>Restoring onto a running system: nothing is forced.</summary>
            OnlineRestore,
        }

        private readonly List<WriterMetadata.Component> components;
        private readonly WriterMetadataCollection writerMetadataCollection;
        private readonly Mode mode;
        private readonly List<KeyValuePair<WriterMetadata.Component, WildcardSelection>> inclusions;
        private readonly List<WildcardSelection> exclusions;
        private readonly HashSet<WriterMetadata.Component> failed = new HashSet<WriterMetadata.Component>();

        public VssFileManager(Maybe<IVssExpandedSelections> expandedSelections, WriterMetadataCollection writerMetadataCollection,
            Func<Path, Path> translatePath, Mode mode)
        {
            this.writerMetadataCollection = writerMetadataCollection;
            this.mode = mode;
            components = expandedSelections.Map(s => writerMetadataCollection.LookupComponents(s).Distinct().ToList())
                .FromMaybe(new List<WriterMetadata.Component>());
            inclusions = components
                .SelectMany(c => c.AllFiles, (c, f) => new KeyValuePair<WriterMetadata.Component, WildcardSelection>(c, new WildcardSelection(f).TranslatePath(translatePath)))
                .ToList();
            exclusions = writerMetadataCollection.Writers
                .SelectMany(w => w.ExcludeFiles)
                .Select(f => new WildcardSelection(f).TranslatePath(translatePath))
                .ToList();
        }

        public IEnumerable<WildcardSelection> Inclusions { get { return inclusions.Select(i => i.Value); } }

        public IEnumerable<WildcardSelection> Exclusions { get { return exclusions; } }

        /// <summary>
        /// Passes the files of the selected components.
        /// </summary>
        public Filter IncludeFilter { get { return Filter.Any(Inclusions.Select(i => i.Filter)); } }

        /// <summary>
        /// Passes everything but the files the writers exclude; folders always pass.
        /// </summary>
        public Filter ExcludeFilter { get { return Filter.All(exclusions.Select(e => new IsDirectoryFilter() | !e.Filter)); } }

        public Filter AlwaysCopyFilter { get { return mode == Mode.Backup ? IncludeFilter : Filter.False; } }

        /// <summary>
        /// The selected component whose files hold the path; null when none does.
        /// </summary>
        public WriterMetadata.Component WhoIncludesThis(Path path)
        {
            return inclusions.Where(i => i.Value.IsMatch(path)).Select(i => i.Key).FirstOrDefault();
        }

        public void SetAllFailed()
        {
            failed.UnionWith(components);
        }

        public bool SetFileFailed(Path file)
        {
            var component = WhoIncludesThis(file);
            return component != null && failed.Add(component);
        }

        /// <summary>
        /// Fails every selected component with files in or under the folder.
        /// </summary>
        public bool SetDirectoryFailed(Path directory)
        {
            var hit = inclusions
                .Where(i => i.Value.BaseFolder == directory || i.Value.BaseFolder.IsSubPath(directory) || (i.Value.ApplyToSubFolders && directory.IsSubPath(i.Value.BaseFolder)))
                .Select(i => i.Key)
                .ToList();
            var newlyFailed = false;
            foreach (var component in hit)
                newlyFailed |= failed.Add(component);
            return newlyFailed;
        }

        public void SetWriterFailed(Guid writerId, Guid instanceId)
        {
            failed.UnionWith(components.Where(c => c.WriterId == writerId && c.InstanceId == instanceId));
        }

        /// <summary>
        /// Whether system state components were selected and none of them lost a file.
        /// </summary>
        public bool SystemStateBackupSuccessful
        {
            get
            {
                var systemState = components.Intersect(writerMetadataCollection.SystemStateComponents).ToList();
                return systemState.Count > 0 && !systemState.Any(failed.Contains);
            }
        }

        /// <summary>
        /// Tells the handler of each selected component, with whether all its files were copied.
        /// </summary>
        public void VisitComponents(EventHandler<VssComponentVisitorArgs> handler)
        {
            foreach (var component in components)
            {
                var writer = writerMetadataCollection.Writers.FirstOrDefault(w => w.Components.Contains(component));
                handler(this, new VssComponentVisitorArgs(component, failed.Contains(component) ? VssSuccessStatus.None : VssSuccessStatus.All, writer));
            }
        }
    }
}
