/*
 * Opaque 36-byte native value, marked UnsafeValueType for stack overrun guarding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x24), NativeCppClass, UnsafeValueType]
internal struct NativeRecord36
{
    private long data;
}
