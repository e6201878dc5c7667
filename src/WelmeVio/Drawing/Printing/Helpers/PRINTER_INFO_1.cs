using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Drawing.Printing.Helpers
{
    /// <summary>
    /// Queue-printer information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
        public struct PRINTER_INFO_1
    {
        /// <summary>Printer-status indicators.</summary>
        public uint Flags;

        /// <summary>Pointer to a null-terminated string that contains a
        /// description of the printer and any other useful information.</summary>
        [MarshalAs(UnmanagedType.LPTStr)] 
        public string pDescription;

        /// <summary>Pointer to a null-terminated string that specifies the 
        /// printer name.</summary>
        [MarshalAs(UnmanagedType.LPTStr)] 
        public string pName;

        /// <summary>Pointer to a null-terminated string that contains the 
        /// description of the printer provided by the user.</summary>
        [MarshalAs(UnmanagedType.LPTStr)] 
        public string pComment;
    }
}
