/*
 * Opaque fixed-size value types named after native handles, runtime-host interfaces and C runtime
 * tables. Each has one private field and no members, so managed code can hold or copy them but
 * cannot read their contents.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 109
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct DeviceContextHandle
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct HINSTANCE__
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct WindowHandle
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct ICLRRuntimeHost
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct ICorRuntimeHost
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct IUnknown
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 0x10), NativeCppClass]
internal struct _Collvec
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 0x20), NativeCppClass]
internal struct _Ctypevec
{
    private long data;
}

/// <summary>
/// Unlike its neighbours, this type carries UnsafeValueType. Its 44 bytes are covered by a single
/// int field, so only the first four bytes are named.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 0x2c), UnsafeValueType, NativeCppClass]
internal struct _Cvtvec
{
    private int data;
}

#pragma warning restore 109
