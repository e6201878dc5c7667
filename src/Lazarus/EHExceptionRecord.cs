/*
 * Opaque 64-byte native record with a nested opaque 32-byte parameter block; neither exposes
 * fields to managed code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x40), NativeCppClass]
internal struct EHExceptionRecord
{
    private long data;
    [StructLayout(LayoutKind.Sequential, Size = 0x20), NativeCppClass, CLSCompliant(false)]
    public struct EHParameters
    {
        private long data;
    }
}
