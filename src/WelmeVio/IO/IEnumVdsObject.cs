/*
 * Enumerator over VDS objects, returned by the pack and software-provider queries. Methods are
 * declared in native vtable order.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("118610b7-8d94-4030-b5b8-500889788e4e")]
    public interface IEnumVdsObject
    {
        /// <summary>
        /// objectUnk arrives as a raw IUnknown, so callers cast it to the VDS interface they
        /// expect; numberFetched reports how many objects came back.
        /// </summary>
        void Next(uint numberOfObjects, [MarshalAs(UnmanagedType.IUnknown)] out object objectUnk, out uint numberFetched);              // Valid
        void Skip(uint NumberOfObjects);
        void Reset();
        void Clone(out IEnumVdsObject Enum);
    }
}
