/*
 * Opaque 51-byte native value, flagged UnsafeValueType so the runtime guards overruns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x33), NativeCppClass, UnsafeValueType]
internal struct NativeRecord51
{
    private long data;
}
