/*
 * Sequential layout that receives Windows version information through platform invoke, including
 * service pack, suite and product type fields.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.SupportedApplications
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct OSVERSIONINFO
    {
        /// <summary>
        /// Win32 requires this to hold the structure's size, for example from Marshal.SizeOf,
        /// before the call.
        /// </summary>
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        /// <summary>
        /// Inline fixed buffer of 128 characters.
        /// </summary>
        [MarshalAs (UnmanagedType.ByValTStr, SizeConst=128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
