/*
 * Drive categories, numbered from 0 upward in declaration order.
 */
namespace WelmeVio.BA.WebAPI.Models
{
  public enum DriveType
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
