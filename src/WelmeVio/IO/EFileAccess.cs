/*
 * File access-right flags in the top four bits of a uint, which can be combined.
 */
using System;

namespace WelmeVio.IO
{
    [Flags]
    public enum EFileAccess : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000,
    }
}
