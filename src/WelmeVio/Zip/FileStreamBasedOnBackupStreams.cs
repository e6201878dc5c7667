using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.Zip
{
    /// <summary>
    /// The file a restored entry is written to: its data goes through a FileStream; on Close the
    /// entry's other NTFS streams (security, alternate data streams; WIN32_STREAM_ID records as
    /// BackupRead gave them) are written back with BackupWrite. A directory gets its streams only.
    /// </summary>
    public class FileStreamBasedOnBackupStreams : Stream
    {
        private readonly string path;
        private readonly byte[] ntfsNonData;
        private readonly FileStream dataStream;
        private bool closed;

        public FileStreamBasedOnBackupStreams(string path, byte[] ntfsNonData, long length)
        {
            this.path = path;
            this.ntfsNonData = ntfsNonData;
            if (!Directory.Exists(path))
            {
                dataStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                dataStream.SetLength(length);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            dataStream.Write(buffer, offset, count);
        }

        public override void Close()
        {
            if (!closed)
            {
                closed = true;
                if (dataStream != null)
                {
                    dataStream.SetLength(dataStream.Position);
                    dataStream.Close();
                }
                if (ntfsNonData != null && ntfsNonData.Length > 0)
                    WriteNonDataStreams();
            }
            base.Close();
        }

        private void WriteNonDataStreams()
        {
            using (SafeFileHandle handle = CreateFile(path, GENERIC_WRITE | WRITE_DAC | WRITE_OWNER, 0, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), path);
                IntPtr context = IntPtr.Zero;
                uint written;
                try
                {
                    if (!BackupWrite(handle, ntfsNonData, (uint)ntfsNonData.Length, out written, false, true, ref context))
                        throw new Win32Exception(Marshal.GetLastWin32Error(), path);
                }
                finally
                {
                    BackupWrite(handle, null, 0, out written, true, true, ref context);
                }
            }
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return dataStream != null; } }
        public override bool CanWrite { get { return dataStream != null; } }
        public override long Length { get { return dataStream.Length; } }
        public override long Position { get { return dataStream.Position; } set { dataStream.Position = value; } }
        public override void Flush() { if (dataStream != null) dataStream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { return dataStream.Seek(offset, origin); }
        public override void SetLength(long value) { dataStream.SetLength(value); }

        private const uint GENERIC_WRITE = 0x40000000;
        private const uint WRITE_DAC = 0x00040000;
        private const uint WRITE_OWNER = 0x00080000;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool BackupWrite(SafeFileHandle file, byte[] buffer, uint bytesToWrite, out uint bytesWritten, bool abort, bool processSecurity, ref IntPtr context);
    }
}
