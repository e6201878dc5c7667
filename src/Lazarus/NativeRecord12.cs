/*
 * Opaque 12-byte native value; its declared size alone fixes the layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 12), NativeCppClass]
internal struct NativeRecord12
{
    private int data;
}
