/*
 * Flags for Hyper-V API versions, where V1AndV2 equals V1 | V2.
 */
using System;

namespace WelmeVio.IO
{
    [Flags]
    public enum HyperVAPIVersion
    {
        Unknown = 0b00,
        V1 = 0b01,
        V2 = 0b10,
        V1AndV2 = 0b11
    }
}
