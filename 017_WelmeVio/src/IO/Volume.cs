using System;

namespace WelmeVio.IO
{
    /// <summary>
    /// Volume and disk helpers.
    /// </summary>
    public static class Volume
    {
        /// <summary>
        /// A disk's attributes, with the values of the Windows DISK_ATTRIBUTE_* flags.
        /// </summary>
        [Flags]
        public enum DISK_ATTRIBUTE : long
        {
            None = 0x0,
            Offline = 0x1,
            ReadOnly = 0x2
        }

        /// <summary>
        /// The disk number at the end of a physical drive name, e.g. 2 for \\?\PhysicalDrive2;
        /// a name that does not end in digits is refused.
        /// </summary>
        public static uint GetDriveNum(string physicalDriveName)
        {
            if (physicalDriveName == null)
            {
                throw new ArgumentNullException("physicalDriveName");
            }
            int start = physicalDriveName.Length;
            while (start > 0 && Char.IsDigit(physicalDriveName[start - 1]))
            {
                start--;
            }
            if (start == physicalDriveName.Length)
            {
                throw new ArgumentException("No drive number in " + physicalDriveName, "physicalDriveName");
            }
            return UInt32.Parse(physicalDriveName.Substring(start));
        }
    }
}
