/*
 * Move-file flags, each a single bit from 0b000001 to 0b100000, which can be combined.
 */
using System;

namespace WelmeVio.IO
{
    [Flags]
    public enum MoveFileOptions
    {
        ReplaceExisting = 0b000001,
        CopyAllowed = 0b000010,
        DelayUntilReboot = 0b000100,
        WriteThrough = 0b001000,
        CreateHardlink = 0b010000,
        FailIfNotTrackable = 0b100000
    }
}
