/*
 * Presents a Windows image backup catalogue as a root traverser whose children are one traverser
 * per backed-up volume. The constructor reads the catalogue metadata, and the first enumeration
 * builds the child list from it. The child list is kept until Dispose, which releases each child
 * that is disposable. The root itself has an empty path and name and no files, and it always
 * reports being a directory.
 */
using System;
using System.IO;
using System.Management;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace MountToolLib.Traverser
{
    using Traverser = WelmeVio.Traverser.Traverser;

    public class WinImageBackupTraverser : FileCatalogueTraverser
    {
        public WinImageBackupTraverser(FileCatalogue fc, IPasswordPrompter<CatalogueID> passwordPrompter)
            : base(fc, passwordPrompter)
        {
            metadata = fc.QuickGetWinImageMetadata(passwordPrompter);
        }
        private void populate()
        {
            //If someone calls GetEnumerator a second time, don't populate again.
            //It'll double the number of entries for the seconds and suceeding calls
            if (traversers != null)
                return;

            traversers = new System.Collections.Generic.List<Traverser>();

            //Only use the VSS Snapshot Id when a VSS Snapshot exists
            Maybe<Guid> vssId = metadata.HasVSSSnapshot ? metadata.SnapshotProperties.SnapshotId : Maybe<Guid>.Nothing;
            // With a VSS snapshot, the volume images are looked for in the original VHD directory
            // rather than the current one.
            Path directory = metadata.HasVSSSnapshot ? new Path(metadata.OriginalVHDDirectory) : new Path(metadata.VHDDirectory);
            foreach(var higbi in metadata.BackedUpVolumes.GetAllVolumes())
            {
                Traverser t;

                // For a volume GUID g, g.vhd in the chosen directory is tried first, and g.vhdx is
                // used if that file is missing.
                var path = LocateVhdOrVhdxFile(directory, higbi.VolumeGUID.ToString());

                t = new VhdTraverser(path, vssId, false);
                // Rebasing makes each volume's entries appear under the volume's original path
                // rather than at the image root.
                t = new RebasedTraverser(higbi.OriginalPath, t);
                traversers.Add(t);
            }
        }
        private static bool CheckFileExistence(Path filePath)
        {
            Traverser fst = new FilesystemTraverser(filePath);
            return fst.FileExists();
        }
        public static Path LocateVhdOrVhdxFile(Path directory, string GUID)
        {
            var path = directory.Construct((Path.Component)(GUID + ".vhd"));

            Traverser fst = new FilesystemTraverser(path);
            if (!fst.FileExists())
            {
                // This path is returned without checking that the .vhdx file exists.
                path = directory.Construct((Path.Component)(GUID + ".vhdx"));
            }
            return path;
        }

        public override Path GetPath()
        {
            return Path.Empty;
        }

        public override Path.Component GetName()
        {
            return new Path.Component(String.Empty);
        }

        public override bool DirectoryExists()
        {
            return true;
        }

        public override bool FileExists()
        {
            return false;
        }

        public override FileInfo GetFileInfo()
        {
            return FileInfo.Empty;
        }

        public override Traverser.IFileDictionary GetFiles()
        {
            return new FileDictionary();
        }

        public override Traverser BaseTraverser
        {
            get
            {
                return this;
            }
        }

        public override System.Collections.Generic.IEnumerator<Traverser> GetEnumerator()
        {
            // The child list is built on the first enumeration only, and later enumerations reuse
            // the same list.
            populate();
            foreach (Traverser t in traversers)
                yield return t;
        }

        public override void Dispose()
        {
            // The child list is null until the first enumeration, so there are no children to
            // release.
            if (traversers == null)
                return;

            foreach (Traverser t in traversers)
            {
                IDisposable d = t as IDisposable;
                if (d != null)
                    d.Dispose();
            }
            base.Dispose();
        }

        readonly WinImageCatalogueMetadata metadata;
        /// <summary>
        /// This stays null until populate runs and then holds one rebased traverser per backed-up
        /// volume.
        /// </summary>
        System.Collections.Generic.List<Traverser> traversers;
    }
}
