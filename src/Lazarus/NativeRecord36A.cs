/*
 * Opaque 36-byte native value, without the UnsafeValueType mark NativeRecord36 carries.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x24), NativeCppClass]
internal struct NativeRecord36A
{
    private int data;
}
