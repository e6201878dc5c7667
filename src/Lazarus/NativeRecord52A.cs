/*
 * Opaque 52-byte native value, without NativeRecord52's UnsafeValueType overrun marking.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x34), NativeCppClass]
internal struct NativeRecord52A
{
    private int data;
}
