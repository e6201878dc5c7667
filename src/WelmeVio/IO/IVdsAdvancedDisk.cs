/*
 * COM binding for disk-level partition management in the Virtual Disk Service. The runtime
 * dispatches calls by vtable slot, so the methods must stay in native order, with none inserted,
 * removed or reordered. Each partition-level call identifies its partition through the ullOffset
 * argument.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [Guid("6E6F6B40-977C-4069-BDDD-AC710059F8C0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVdsAdvancedDisk
    {
        void GetPartitionProperties(ulong ullOffset, out VDS_PARTITION_PROP pPartitionProp);

        int QueryPartitions(out VDS_PARTITION_PROP[] ppPartitionPropArray, out int plNumberOfPartitions);

        void CreatePartition(ulong ullOffset, ulong ullSize, IntPtr para, out IntPtr ppAsync);

        /// <summary>
        /// MarshalAs(UnmanagedType.Bool) sends each flag as a 4-byte Win32 BOOL instead of the
        /// COM-interop default VARIANT_BOOL.
        /// </summary>
        void DeletePartition(ulong ullOffset, [MarshalAs(UnmanagedType.Bool)] bool bForce, [MarshalAs(UnmanagedType.Bool)] bool bForceProtected);

        void ChangeAttributes(ulong ullOffset, IntPtr para);

        void AssignDriveLetter(ulong ullOffset, char wcLetter);

        void DeleteDriveLetter(ulong ullOffset, char wcLetter);

        void GetDriveLetter(ulong ullOffset, out char pwcLetter);
    }
}
