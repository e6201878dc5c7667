namespace WelmeVio.Windows.Forms
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class is used for wraping the nativge Window Open file dialog.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class OpenFileName
    {
        /// <summary>
        /// size of the class.
        /// </summary>
        public int Size;

        /// <summary>
        /// hwndOwner of the dialog.
        /// </summary>
        public IntPtr hwndOwner = IntPtr.Zero;

        /// <summary>
        /// hInstance of the dialog.
        /// </summary>
        public IntPtr hInstance = IntPtr.Zero;

        /// <summary>
        /// file dilaog filter.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string Filter = string.Empty;

        /// <summary>
        /// current selected filter.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string CustomFilter;

        /// <summary>
        /// Max number of custom filters.
        /// </summary>
        public int MaxCustomFilter = 0;

        /// <summary>
        /// Filter index to use.
        /// </summary>
        public int FilterIndex = 1;

        /// <summary>
        /// After user clicks ok, will have selected files.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string File = "\0";

        /// <summary>
        /// Max number of files.
        /// </summary>
        public int MaxFile = 0;

        /// <summary>
        /// Selected file title.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string FileTitle;

        /// <summary>
        /// Max Title for the selected file.
        /// </summary>
        public int MaxFileTitle = 0;

        /// <summary>
        /// Initial directory to start in.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string InitialDir = string.Empty;

        /// <summary>
        /// Title of the dialog.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string Title = string.Empty;

        /// <summary>
        /// Flags to set in the dialog.
        /// </summary>
        public int Flags = 0;

        /// <summary>
        /// File offset.
        /// </summary>
        public ushort FileOffset = 0;

        /// <summary>
        /// File Extension.
        /// </summary>
        public ushort FileExtension = 0;

        /// <summary>
        /// Default extension.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string DefExt = string.Empty;

        /// <summary>
        /// Custom data.
        /// </summary>
        public int CustData;

        /// <summary>
        /// Hook for callbacks.
        /// </summary>
        public IntPtr Hook = IntPtr.Zero;

        /// <summary>
        /// template reference.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string TemplateName;

        /// <summary>
        /// Reserved data 1.
        /// </summary>
        public IntPtr Reserved1 = IntPtr.Zero;

        /// <summary>
        /// Reserved data 2.
        /// </summary>
        public int Reserved2 = 0;

        /// <summary>
        /// flags extended.
        /// </summary>
        public int FlagsEx = 0;
    }
}
