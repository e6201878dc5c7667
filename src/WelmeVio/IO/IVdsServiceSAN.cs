/*
 * Reads and sets the SAN policy. Both methods keep PreserveSig, so callers check the returned
 * HRESULT instead of catching exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("FC5D23E8-A88B-41A5-8DE0-2D2F73C5A630")]
    public interface IVdsServiceSAN
    {
        [PreserveSig]
        int GetSANPolicy(out VDS_SAN_POLICY sanPolicy);
        [PreserveSig]
        int SetSANPolicy(VDS_SAN_POLICY sanPolicy);
    }
}
