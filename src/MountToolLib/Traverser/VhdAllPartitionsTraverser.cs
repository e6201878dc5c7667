using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace MountToolLib.Traverser
{
    /// <summary>
    /// One mounted virtual disk (VHD or VHDX) of a Hyper-V guest: its subtrees are the volumes of
    /// all its partitions. The partitions of a dynamic disk can't be listed, so such a disk has
    /// none and says so with VhdIsDynamicDrive.
    /// </summary>
    public class VhdAllPartitionsTraverser : ITreePart
    {
        private readonly List<ITreePart> partitions;

        public VhdAllPartitionsTraverser(Path vhdFile, string guestName, IEnumerable<ITreePart> partitions, bool vhdIsDynamicDrive)
        {
            VhdFile = vhdFile;
            GuestName = guestName;
            this.partitions = partitions.ToList();
            VhdIsDynamicDrive = vhdIsDynamicDrive;
        }

        public Path VhdFile { get; private set; }

        public string GuestName { get; private set; }

        public bool VhdIsDynamicDrive { get; private set; }

        public IEnumerable<ITreePart> GetSubTrees()
        {
            return partitions;
        }

        /// <summary>
        /// The disk holds no files of its own; they are in its volumes.
        /// </summary>
        public IEnumerable<ITreeLeaf> GetLeaves()
        {
            return Enumerable.Empty<ITreeLeaf>();
        }

        public Path GetPath()
        {
            return VhdFile;
        }
    }
}
