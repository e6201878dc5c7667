/*
 * Lists the kernel device drivers currently loaded, by their load addresses, and looks up each
 * driver's base name and file name through psapi when asked. EnumerateLoadedDeviceDrivers first
 * asks for the needed buffer size, allocates one pointer slot per IntPtr.Size bytes, fills the
 * array with a second call, and wraps each address. The name properties call psapi only on first
 * read and cache the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WelmeVio.Win32
{
    public class DeviceDriverInfo
    {
        private IntPtr pAddr;
        private string baseName;
        private string fileName;

        [DllImport("psapi", EntryPoint = "EnumDeviceDrivers")]
        private static extern bool EnumDeviceDrivers([In][Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt)]IntPtr[] ddAddresses, uint arraySizeBytes, [MarshalAs(UnmanagedType.U4)]out uint bytesNeeded);

        [DllImport("psapi", EntryPoint = "GetDeviceDriverBaseName")]
        private static extern int GetDeviceDriverBaseName(IntPtr ddAddress, StringBuilder ddBaseName, int baseNameStringSizeChars);

        [DllImport("psapi", EntryPoint = "GetDeviceDriverFileName")]
        private static extern int GetDeviceDriverFileName(IntPtr ddAddress, StringBuilder ddFileName, int baseNameStringSizeChars);

        private DeviceDriverInfo(IntPtr pAddr)
        {
            this.pAddr = pAddr;
        }

        public static ICollection<DeviceDriverInfo> EnumerateLoadedDeviceDrivers()
        {
            uint cbNeeded;
            bool retVal;

            List<DeviceDriverInfo> ddi = new List<DeviceDriverInfo>();

            // With a null array and a size of 0, this call only reports in cbNeeded how many bytes
            // the address list takes.
            retVal = EnumDeviceDrivers(null, 0u, out cbNeeded);

            if (!retVal)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // When no drivers are reported, the method returns an empty list rather than making a
            // second call with a zero-length array.
            if (cbNeeded == 0) return ddi;

            // For example, cbNeeded of 1600 in a 64-bit process, where IntPtr.Size is 8, gives 200
            // slots.
            uint arrayLength = cbNeeded / (uint)IntPtr.Size;
            uint arraySizeBytes = cbNeeded;
            IntPtr[] myArray = new IntPtr[arrayLength];

            // Fills myArray. The loop below reads arrayLength entries, the count taken from the
            // first call.
            retVal = EnumDeviceDrivers(myArray, arraySizeBytes, out cbNeeded);

            if (!retVal)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            for (int i = 0; i < arrayLength; i++)
            {
                ddi.Add(new DeviceDriverInfo(myArray[i]));
            }

            return ddi;
        }

        public string BaseName
        {
            get
            {
                // Caches only a non-empty result, so a driver whose name comes back empty is
                // queried again on each read. The 1000-character buffer is passed with its
                // capacity as the size.
                if (string.IsNullOrEmpty(baseName))
                {
                    StringBuilder baseNamechars = new StringBuilder(1000);
                    int rv = GetDeviceDriverBaseName(pAddr, baseNamechars, baseNamechars.Capacity);
                    baseName = baseNamechars.ToString();
                }
                return baseName;
            }
        }
        public string FileName
        {
            get
            {
                // Same on-demand lookup as BaseName, but it returns the driver's file path as
                // psapi reports it.
                if (string.IsNullOrEmpty(fileName))
                {
                    StringBuilder fileNamechars = new StringBuilder(1000);
                    int rc = GetDeviceDriverFileName(pAddr, fileNamechars, fileNamechars.Capacity);
                    fileName = fileNamechars.ToString();
                }
                return fileName;
            }
        }
    }
}
