/*
 * Flags enum where ORIGINAL_VOLUME is zero, and HasFlag on zero is always true, so test that level
 * by equality.
 */
using System;

namespace WelmeVio.VSSInterop
{
    [Flags]
    public enum VSS_PROTECTION_LEVEL
    {
        VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME = 0,
        VSS_PROTECTION_LEVEL_SNAPSHOT = 1
    }
}
