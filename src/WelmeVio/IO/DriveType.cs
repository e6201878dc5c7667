/*
 * Drive kinds as uint codes, counting up from Unknown = 0.
 */
namespace WelmeVio.IO
{
    public enum DriveType : uint
    {
        Unknown = 0,
        NoRootDir,
        Removable,
        Fixed,
        Network,
        CDRom,
        RAMDisk,
        FloppyDrive
    }
}
