using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    /// <summary>
    /// Adds or removes an access path such as a mount folder. bForce on delete forces the removal.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("EE2D5DED-6236-4169-931D-B9778CE03DC6")]
    public interface IVdsVolumeMF
    {
        void AddAccessPath(string pwszPath);

        void DeleteAccessPath(string pwszPath, bool bForce);
    }
}
