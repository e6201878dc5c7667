/*
 * Explicit-layout union: dwSignature overlays the first four bytes of DiskGuid.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    // SIGNATURE
    [StructLayout(LayoutKind.Explicit)]
    public struct Signature
    {
        [FieldOffset(0)]
        public UInt32 dwSignature;
        [FieldOffset(0)]
        public Guid DiskGuid;
    }
}
