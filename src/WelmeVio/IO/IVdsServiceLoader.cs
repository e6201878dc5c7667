/*
 * Loads the VDS service for a machine name, which is marshaled as a wide string, and returns the
 * service through the out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("e0393303-90d4-4a97-ab71-e9b671ee2729")]
    public interface IVdsServiceLoader
    {
        void LoadService([In, MarshalAs(UnmanagedType.LPWStr)] string machineName, out IVdsService vdsService);
    }
}
