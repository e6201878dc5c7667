/*
 * Internal flag set of access-token rights: the single rights take one low bit each, and the
 * composite members OR them with higher bits.
 */
using System;

namespace WelmeVio.Replicator.Privileges
{
    [Flags]
    enum TokenAccessLevels
    {
        AssignPrimary = 0x00000001,
        Duplicate = 0x00000002,
        Impersonate = 0x00000004,
        Query = 0x00000008,
        QuerySource = 0x00000010,
        AdjustPrivileges = 0x00000020,
        AdjustGroups = 0x00000040,
        AdjustDefault = 0x00000080,
        AdjustSessionId = 0x00000100,
        /// <summary>
        /// Read is 0x00020000 | 0x8 = 0x00020008; Write adds 0x20, 0x40 and 0x80 to give
        /// 0x000200E0.
        /// </summary>
        Read = 0x00020000 | Query,
        Write = 0x00020000 | AdjustPrivileges | AdjustGroups | AdjustDefault,

        /// <summary>
        /// The nine single rights sum to 0x1FF, so AllAccess is 0x000F01FF.
        /// </summary>
        AllAccess = 0x000F0000 |
                    AssignPrimary |
                    Duplicate |
                    Impersonate |
                    Query |
                    QuerySource |
                    AdjustPrivileges |
                    AdjustGroups |
                    AdjustDefault |
                    AdjustSessionId,

        MaximumAllowed = 0x02000000
    }
}
