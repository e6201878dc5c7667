/*
 * Volume file system kinds, NTFS first and so the zero default.
 */
using System.Management;
using WelmeVio.WMI;


namespace WelmeVio.WMI {
public enum Win32VolumeFileSystem { NTFS, FAT32, FAT, EXFAT }
}
