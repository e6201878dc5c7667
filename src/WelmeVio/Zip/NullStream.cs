using System;
using System.IO;

namespace WelmeVio.Zip
{
    /// <summary>
    /// A writable stream that drops what it is given and counts it (a dry run's target).
    /// </summary>
    public class NullStream : Stream
    {
        private long length;
        private long position;

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return length; } }

        public override long Position
        {
            get { return position; }
            set { position = value; }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("A NullStream can not be read.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? position + offset : length + offset;
            return position;
        }

        public override void SetLength(long value)
        {
            length = value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            position += count;
            if (position > length)
                length = position;
        }
    }
}
