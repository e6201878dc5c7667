/*
 * Virtual-disk operations: attach, detach, delete, compact, merge and expand. Only Detach has
 * PreserveSig, so it returns its HRESULT while the other methods throw on failure.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("75C8F324-F715-4FE3-A28E-F9011B61A4A1")]
    public interface IVdsOpenVDisk
    {
        void Attach();
        [PreserveSig]
        int Detach(DETACH_VIRTUAL_DISK_FLAG Flags, uint ProviderSpecificFlags);
        void DetachAndDelete();
        void Compact();
        void Merge();
        void Expand();
    }
}
