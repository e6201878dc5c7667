using System;
using System.Runtime.InteropServices;

namespace WelmeVio.BA.IO.DirectoryPicker.DPListView
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The header of a WM_NOTIFY message (Win32 NMHDR).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }
    }
}
