/*
 * COM binding for a VDS disk that returns its properties, owning pack, identification data and
 * extents. Methods without PreserveSig throw a COMException when they get a failing HRESULT.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("07e5c822-f00c-47a1-8fce-b244da56fd06")]
    public interface IVdsDisk
    {
        void GetProperties(out VDS_DISK_PROP diskProperties);                             // Valid - out var is set to get back the properties
        void GetPack(out IVdsPack ppPack);
        void GetIdentificationData(System.IntPtr pLunInfo);
        void QueryExtents(out System.IntPtr ppExtentArray, out uint plNumberOfExtents);
    }
}
