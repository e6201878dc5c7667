/*
 * CopyRoot decides where a copy reads its files from: either the live source paths or the same
 * paths inside a volume shadow copy. Create picks the variant from options.UseVSS. The shadow
 * variant builds its snapshot in the constructor, so TranslatePath and GetVSSComponentFilter work
 * only against the volumes and writer selections registered there. TranslatePath maps a live path
 * onto the snapshot device, and the component filter uses it to match snapshot paths. Dispose
 * releases the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Functional;
using WelmeVio.Text.RegularExpressions;

namespace WelmeVio.Replicator
{
    public abstract class CopyRoot: IDisposable
    {
        private IEnumerable<Path> sourceRoots;

        public static CopyRoot Create(Options options, bool exposeSnapshots, 
            IEnumerable<Path> sourceRoots, Maybe<IVssSelections> mVssSelections)
        {
            return (options.UseVSS) ?
                new ShadowCopyRoot(sourceRoots, options.NoWriters, exposeSnapshots, mVssSelections) :
                (CopyRoot)new NormalCopyRoot(sourceRoots);
        }
        /// <summary>
        /// Yields one translated root per source root without removing duplicates, so two roots on
        /// the same volume give that volume twice; the iterator runs again on each enumeration.
        /// </summary>
        public IEnumerable<Path> TranslatedVolumeRoots
        {
            get
            {
                foreach (Path path in sourceRoots)
                {
                    yield return TranslatePath(path.VolumeRoot);
                }
            }
        }

        protected CopyRoot(IEnumerable<Path> sourceRoots)
        {
            this.sourceRoots = sourceRoots;
        }
        public abstract Path TranslatePath(Path path);
        public abstract Filter GetVSSComponentFilter();
        public abstract void Dispose();
    }

    class NormalCopyRoot: CopyRoot
    {
        public NormalCopyRoot(IEnumerable<Path> sourceRoots): base(sourceRoots)
        {
        }
        public override Path TranslatePath(Path path)
        {
            return path;
        }
        public override Filter GetVSSComponentFilter()
        {
            // With no snapshot, no file is treated as belonging to a writer component.
            return WelmeVio.Traverser.Filter.False;
        }
        public override void Dispose()
        {
            // Intentionally empty
        }
    }

    class ShadowCopyRoot: CopyRoot
    {
        IVss snapshot;
        Maybe<IVssExpandedSelections> mVssSelections;
        public ShadowCopyRoot(IEnumerable<Path> paths, bool noWriters, bool exposeSnapshots, 
            Maybe<IVssSelections> mVssSelections): base(paths)
        {
            snapshot = VssFactory.Create(noWriters, exposeSnapshots);
            // Writer selections are expanded against the snapshot's writer metadata before any
            // volume is added.
            this.mVssSelections =
                mVssSelections.Map(snapshot.GetWriterMetadata().ExpandSelections);
            // DoSnapshot runs only if at least one source volume is supported or AddSelections
            // reports work; otherwise the snapshot object exists but no snapshot is taken.
            bool doingSnapshot = false;
            foreach (Path p in paths)
            {
                if (snapshot.IsVolumeSupported(p.VolumeRoot.LogicalPath))
                {
                    doingSnapshot = true;
                    snapshot.AddVolume(p.VolumeRoot.LogicalPath);
                }
            }
            foreach (IVssExpandedSelections sel in this.mVssSelections) {
                doingSnapshot |= snapshot.AddSelections(sel);
            }
            if (doingSnapshot)
            {
                snapshot.DoSnapshot();
            }
        }
        public override Path TranslatePath(Path path)
        {
            // Unsupported volumes were never added in the constructor, so their paths pass through
            // unchanged.
            if (snapshot == null || !snapshot.IsVolumeSupported(path.VolumeRoot.LogicalPath))
            {
                return path;
            }
            Path root = path.VolumeRoot;
            // The volume root part is swapped for the device name, e.g. root C:\ with path
            // C:\data\a.txt becomes the device path followed by data\a.txt.
            return path.Reparent(root, new Path(snapshot.GetDeviceName(root.LogicalPath)));
        }
        public override Filter GetVSSComponentFilter()
        {
            Filter res = Filter.False;
            foreach (WriterMetadata metadata in snapshot.GetWriterMetadata().Writers)
            {
                if (!isWriterParticipating(metadata.WriterId)) { continue; }
                res |= GetWriterComponentFilter(metadata);
            }
            return res;
        }
        private Filter GetWriterComponentFilter(WriterMetadata metadata)
        {
            Filter res = Filter.False;
            foreach (WriterMetadata.Component c in metadata.Components)
            {
                if (!isComponentAdded(c)) { continue; }
                res |= CreateFilter(c.AllFiles);
            }
            // Files of the selected components, minus the writer's excluded files; directories are
            // kept even when they match an exclusion.
            return res & (!CreateFilter(metadata.ExcludeFiles) | new IsDirectoryFilter());
        }
        private Filter CreateFilter(IEnumerable<WriterMetadata.FileDesc> fileDescs)
        {
            Filter res = Filter.False;
            foreach(WriterMetadata.FileDesc fileDesc in fileDescs)
            {
                res |= CreateFilter(fileDesc);
            }
            return res;
        }
        private Filter CreateFilter(WriterMetadata.FileDesc fileDesc)
        {
            // The writer reports live paths, so they are translated to match the snapshot paths
            // seen during traversal; the file spec is matched case-insensitively.
            Path dirPath = TranslatePath(Path.FromString(fileDesc.Path));
            Wildcard regEx = new Wildcard(fileDesc.FileSpec, RegexOptions.IgnoreCase);
            return new FileDescFilter(dirPath, regEx, fileDesc.Recursive);
        }
        /// <summary>
        /// Answers from the first expanded selections only, and returns false when there are none,
        /// which makes the component filter empty.
        /// </summary>
        private bool isComponentAdded(IComponent component)
        {
            foreach (IVssExpandedSelections sel in mVssSelections)
            {
                return sel.IsComponentSelected(component);
            }
            return false;
        }
        /// <summary>
        /// Same rule as isComponentAdded: with no selections, no writer participates.
        /// </summary>
        private bool isWriterParticipating(Guid writerId)
        {
            foreach (IVssExpandedSelections sel in mVssSelections)
            {
                return sel.IsWriterParticipating(writerId);
            }
            return false;
        }
        public override void Dispose()
        {
            // Guards against a null snapshot, which TranslatePath also checks for.
            if (snapshot != null)
            {
                snapshot.Dispose();
            }
        }
    }
}
