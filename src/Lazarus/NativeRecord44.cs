/*
 * Opaque 44-byte native value, flagged UnsafeValueType so the runtime guards overruns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x2c), UnsafeValueType, NativeCppClass]
internal struct NativeRecord44
{
    private long data;
}
