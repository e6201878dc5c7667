using System;

namespace WelmeVio.IO
{
    /// <summary>
    /// The Win32 file attribute flags given to CreateFile; combine them with bitwise OR.
    /// </summary>
    [Flags]
    public enum EFileAttributes : uint
    {
        Readonly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Normal = 0x00000080,
        Temporary = 0x00000100,
    }
}
