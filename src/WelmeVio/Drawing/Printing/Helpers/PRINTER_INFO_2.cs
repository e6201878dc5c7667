/*
 * Managed mirror of the native PRINTER_INFO_2 record, used for printer queries through platform
 * invoke. A struct gets sequential layout by default, so the order of these fields is the native
 * field order and must not change. The string fields are marshaled as character pointers whose
 * width depends on the platform.
 */
using System;
using System.Runtime.InteropServices;
using WelmeVio.Drawing.Printing.Helpers;

namespace WelmeVio.Drawing.Printing.Helpers
{
    public struct PRINTER_INFO_2
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pServerName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pShareName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPortName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDriverName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pLocation;
        /// <summary>
        /// The device mode stays a raw pointer and is not marshaled, so read it separately, for
        /// example with Marshal.PtrToStructure.
        /// </summary>
        public IntPtr pDevMode;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pSepFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrintProcessor;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pParameters;
        /// <summary>
        /// The security descriptor is likewise left as an unmarshaled raw pointer.
        /// </summary>
        public IntPtr pSecurityDescriptor;
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }
}
