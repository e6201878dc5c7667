using System;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.Replicator;
using Path = WelmeVio.Traverser.Path;

namespace MountToolLib.Traverser
{
    /// <summary>
    /// The disk image files of an image backup: one per backed-up volume, named after the
    /// volume's GUID. As a traverser it walks the volume inside one image: the image is mounted
    /// read-only through the mount tool when first walked (the shadow copy the backup was taken
    /// from, when it names one) and unmounted when disposed.
    /// </summary>
    public class VhdTraverser : NestedTraverser
    {
        private readonly Path vhdFile;
        private readonly Maybe<Guid> vssId;
        private readonly bool readWrite;
        private IMountable mountable;

        public VhdTraverser(Path vhdFile, Maybe<Guid> vssId, bool readWrite)
        {
            this.vhdFile = vhdFile;
            this.vssId = vssId;
            this.readWrite = readWrite;
        }

        /// <summary>
        /// The volume's ".vhd" file in the folder when it exists, else its ".vhdx" file.
        /// </summary>
        public static Path LocateVhdOrVhdxFile(Path directory, string GUID)
        {
            Path vhd = directory.Construct((Path.Component)(GUID + ".vhd"));
            return new FilesystemTraverser(vhd).FileExists() ? vhd : directory.Construct((Path.Component)(GUID + ".vhdx"));
        }

        protected override void CreateTraverser()
        {
            mountable = MountToolConfiguration.Instance.GetMountableForSingleVHD(vhdFile.LogicalPath);
            MountToolConfiguration.Instance.Mount(mountable, !readWrite, false);
            string root = vssId.HasValue
                ? VssFactory.CreateForQuery().GetSnapshotProperties(vssId.OrDefault()).SnapshotDeviceObject
                : mountable.ExposedPath;
            traverser = new FilesystemTraverser(Path.FromStringPath(root));
        }

        public override void Dispose()
        {
            base.Dispose();
            if (mountable != null)
            {
                MountToolConfiguration.Instance.Unmount(mountable, true);
                mountable = null;
            }
        }
    }
}
