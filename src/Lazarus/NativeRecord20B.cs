/*
 * Opaque 20-byte native value, a separate type from NativeRecord20A.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 20), NativeCppClass]
internal struct NativeRecord20B
{
    private int data;
}
