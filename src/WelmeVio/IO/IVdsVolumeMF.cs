/*
 * Volume binding used for AddAccessPath and DeleteAccessPath, with each path marshaled as a wide
 * string. Those two methods reach their native entries only while the placeholder declarations
 * before them stay in place.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("EE2D5DED-6236-4169-931D-B9778CE03DC6")]
    public interface IVdsVolumeMF
    {
        // Slot placeholders keep the native method order; do not call.
        void GetFileSystemProperties_Slot();

        void Format_Slot();

        void AddAccessPath([MarshalAs(UnmanagedType.LPWStr)] string pwszPath);

        void QueryAccessPaths_Slot();

        void QueryReparsePoints_Slot();

        void DeleteAccessPath([MarshalAs(UnmanagedType.LPWStr)] string pwszPath, bool bForce);
    }
}
