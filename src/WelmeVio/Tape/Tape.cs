namespace WelmeVio.Tape
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// A tape drive opened by its device name (\\.\tape0) through the Windows tape functions:
    /// loading, unloading, retensioning, rewinding, moving to the end of the data, and the size and
    /// block size of the tape in it. A failed call throws a Win32Exception with the drive's error.
    /// </summary>
    public partial class Tape : IDisposable
    {
        private const uint GetTapeMediaInformation = 0;
        private const uint TapeRewind = 0;
        private const uint TapeSpaceEndOfData = 4;
        private const uint TapeSpaceFilemarks = 6;
        private const int ErrorEndOfMedia = 1100;
        private const int ErrorFilemarkDetected = 1101;
        private const int ErrorNoDataDetected = 1104;

        private readonly string symbolicName;
        private SafeFileHandle handle;

        public Tape(string symbolicName)
        {
            this.symbolicName = symbolicName;
        }

        public string SymbolicName
        {
            get { return symbolicName; }
        }

        public bool IsOpen
        {
            get { return handle != null && !handle.IsInvalid && !handle.IsClosed; }
        }

        public void Open()
        {
            if (IsOpen)
            {
                return;
            }
            handle = Native.CreateFile(symbolicName, FileAccessMode.GenericRead | FileAccessMode.GenericWrite, FileShareMode.None, IntPtr.Zero, CreationDisposition.OpenExisting, 0, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                int error = Marshal.GetLastWin32Error();
                handle = null;
                throw new Win32Exception(error, "Cannot open tape drive " + symbolicName);
            }
        }

        public void Close()
        {
            if (handle != null)
            {
                handle.Close();
                handle = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Load()
        {
            Prepare(PrepareTapeOperation.TapeLoad);
        }

        public void Unload()
        {
            Prepare(PrepareTapeOperation.TapeUnload);
        }

        /// <summary>
        /// Winds the tape to its end and back, so it runs evenly.
        /// </summary>
        public void Retension()
        {
            Prepare(PrepareTapeOperation.TapeTension);
        }

        public void Rewind()
        {
            Check(Native.SetTapePosition(handle, TapeRewind, 0, 0, 0, false));
        }

        public void MoveToTheEndOfDataset()
        {
            Check(Native.SetTapePosition(handle, TapeSpaceEndOfData, 0, 0, 0, false));
        }

        /// <summary>
        /// Moves the given number of filemarks on (back where negative).
        /// </summary>
        public void MoveToFilemarksRelative(long count)
        {
            Check(Native.SetTapePosition(handle, TapeSpaceFilemarks, 0, (uint)(count & 0xFFFFFFFF), (uint)(count >> 32), false));
        }

        /// <summary>
        /// Reads the next block; empty where a filemark or the end of the data comes first.
        /// </summary>
        public byte[] ReadBlock()
        {
            uint blockSize = TapeBlockSize;
            byte[] buffer = new byte[blockSize == 0 ? 64 * 1024 : blockSize];
            uint read;
            if (!Native.ReadFile(handle, buffer, (uint)buffer.Length, out read, IntPtr.Zero))
            {
                int error = Marshal.GetLastWin32Error();
                if (error == ErrorFilemarkDetected || error == ErrorNoDataDetected || error == ErrorEndOfMedia)
                {
                    return new byte[0];
                }
                throw new Win32Exception(error, "Tape drive " + symbolicName);
            }
            if (read < buffer.Length)
            {
                Array.Resize(ref buffer, (int)read);
            }
            return buffer;
        }

        /// <summary>
        /// Size, room left, block size and write protection of the tape in the drive.
        /// </summary>
        public TapeParameters GetMediaParameters()
        {
            TapeParameters parameters = new TapeParameters();
            uint size = (uint)Marshal.SizeOf(typeof(TapeParameters));
            Check(Native.GetTapeParameters(handle, GetTapeMediaInformation, ref size, ref parameters));
            return parameters;
        }

        public ulong Capacity
        {
            get { return GetMediaParameters().Capacity; }
        }

        public uint TapeBlockSize
        {
            get { return GetMediaParameters().BlockSize; }
        }

        /// <summary>
        /// The part of the tape written, in percent (0 where the drive gives no capacity).
        /// </summary>
        public double UsedSpacePercentage
        {
            get
            {
                TapeParameters parameters = GetMediaParameters();
                return parameters.Capacity == 0 ? 0.0 : 100.0 * (parameters.Capacity - Math.Min(parameters.Remaining, parameters.Capacity)) / parameters.Capacity;
            }
        }

        private void Prepare(PrepareTapeOperation operation)
        {
            Check(Native.PrepareTape(handle, (uint)operation, false));
        }

        private void Check(uint result)
        {
            if (result != (uint)WinError.ERROR_SUCCESS)
            {
                throw new Win32Exception((int)result, "Tape drive " + symbolicName);
            }
        }

        private static class Native
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern SafeFileHandle CreateFile(string fileName, FileAccessMode access, FileShareMode share, IntPtr securityAttributes, CreationDisposition creationDisposition, uint flags, IntPtr template);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool ReadFile(SafeFileHandle file, byte[] buffer, uint bytesToRead, out uint bytesRead, IntPtr overlapped);

            [DllImport("kernel32.dll")]
            public static extern uint PrepareTape(SafeFileHandle device, uint operation, bool immediate);

            [DllImport("kernel32.dll")]
            public static extern uint SetTapePosition(SafeFileHandle device, uint positionMethod, uint partition, uint offsetLow, uint offsetHigh, bool immediate);

            [DllImport("kernel32.dll")]
            public static extern uint GetTapeParameters(SafeFileHandle device, uint operation, ref uint size, ref TapeParameters parameters);
        }
    }
}
