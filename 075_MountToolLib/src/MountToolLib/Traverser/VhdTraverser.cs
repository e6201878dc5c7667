using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace MountToolLib.Traverser
{
    /// <summary>
    /// The disk image files of an image backup: one per backed-up volume, named after the
    /// volume's GUID.
    /// </summary>
    public class VhdTraverser
    {
        /// <summary>
        /// The volume's ".vhd" file in the folder when it exists, else its ".vhdx" file.
        /// </summary>
        public static Path LocateVhdOrVhdxFile(Path directory, string GUID)
        {
            Path vhd = directory.Construct((Path.Component)(GUID + ".vhd"));
            return new FilesystemTraverser(vhd).FileExists() ? vhd : directory.Construct((Path.Component)(GUID + ".vhdx"));
        }
    }
}
