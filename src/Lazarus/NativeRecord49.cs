/*
 * Opaque 49-byte native value, flagged UnsafeValueType so the runtime guards overruns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 0x31), NativeCppClass, UnsafeValueType]
internal struct NativeRecord49
{
    private long data;
}
