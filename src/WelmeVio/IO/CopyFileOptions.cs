/*
 * Bit flags for file copies. All is the OR of the three named bits, 0b1011, and bit 0b0100 is left
 * unnamed.
 */
using System;

namespace WelmeVio.IO
{
    [Flags]
    public enum CopyFileOptions : int
    {
        None                       = 0b0000,
        FailIfDestinationExists    = 0b0001,
        Restartable                = 0b0010,
        AllowDecryptedDestination  = 0b1000,

        All                        = 0b1011
    }
}
