/*
 * COM binding that exposes only SetSANMode for a VDS disk.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("40F73C8B-687D-4a13-8D96-3D7F2E683936")]
    public interface IVdsDisk2
    {
        void SetSANMode(bool bEnable);
    }
}
