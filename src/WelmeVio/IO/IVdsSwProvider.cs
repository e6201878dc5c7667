/*
 * Provider binding whose QueryPacks returns an IEnumVdsObject over the provider's packs.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9AA58360-CE33-4F92-B658-ED24B14425B8")]
    public interface IVdsSwProvider
    {
        void QueryPacks(out IEnumVdsObject ppEnum);
    }
}
