/*
 * Opaque 35-byte native value, marked UnsafeValueType for stack overrun guarding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x23), NativeCppClass, UnsafeValueType]
internal struct NativeRecord35
{
    private long data;
}
