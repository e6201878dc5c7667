/*
 * Pack binding: QueryVolumes and QueryDisks each return an IEnumVdsObject to walk with Next, and
 * GetProvider yields the owning provider as a raw IUnknown.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    // PACK
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3B69D7F5-9D94-4648-91CA-79939BA263BF")]
    public interface IVdsPack
    {
        void CreatePack(out IVdsPack pPack);
        void GetProvider([MarshalAs(UnmanagedType.IUnknown)] out object ppProvider);
        int QueryVolumes(out IEnumVdsObject ppEnum);
        int QueryDisks(out IEnumVdsObject ppEnum);
    }
}
