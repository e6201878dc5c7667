namespace WelmeVio.Tape
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Writing to the tape drive: whole blocks and filemarks (the zip engine's tape streams).
    /// </summary>
    public partial class Tape
    {
        private const uint TapeFilemarks = 1;

        /// <summary>
        /// Writes count bytes of buffer as the next block(s).
        /// </summary>
        public void WriteBlock(byte[] buffer, int count)
        {
            uint written;
            if (!WriteNative.WriteFile(handle, buffer, (uint)count, out written, IntPtr.Zero) || written != count)
            {
                throw TapeWin32Exception.FromError(Marshal.GetLastWin32Error(), "Tape drive " + symbolicName);
            }
        }

        /// <summary>
        /// Ends the file written with a filemark.
        /// </summary>
        public void WriteFilemark()
        {
            uint result = WriteNative.WriteTapemark(handle, TapeFilemarks, 1, false);
            if (result != 0)
            {
                throw TapeWin32Exception.FromError((int)result, "Tape drive " + symbolicName);
            }
        }

        private static class WriteNative
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool WriteFile(SafeFileHandle file, byte[] buffer, uint bytesToWrite, out uint bytesWritten, IntPtr overlapped);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern uint WriteTapemark(SafeFileHandle device, uint tapemarkType, uint tapemarkCount, bool immediate);
        }
    }
}
