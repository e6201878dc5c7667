/*
 * Opaque 40-byte native value, flagged UnsafeValueType so the runtime guards overruns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass, UnsafeValueType]
internal struct NativeRecord40
{
    private long data;
}
