using System;
using System.IO;

namespace WelmeVio.Core.Streams
{
    /// <summary>
    /// A stream handed to code that may close it (an upload client, a throttle): every call goes to
    /// the underlying stream, but closing this one leaves the underlying stream open for its owner.
    /// </summary>
    public class ManagedStream : Stream
    {
        protected readonly Stream _underlyingStream;

        public ManagedStream(Stream underlyingStream)
        {
            if (underlyingStream == null)
            {
                throw new ArgumentNullException(nameof(underlyingStream));
            }
            _underlyingStream = underlyingStream;
        }

        public override bool CanRead => _underlyingStream.CanRead;
        public override bool CanSeek => _underlyingStream.CanSeek;
        public override bool CanWrite => _underlyingStream.CanWrite;
        public override long Length => _underlyingStream.Length;

        public override long Position
        {
            get { return _underlyingStream.Position; }
            set { _underlyingStream.Position = value; }
        }

        public override void Flush()
        {
            _underlyingStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _underlyingStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _underlyingStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _underlyingStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _underlyingStream.Write(buffer, offset, count);
        }
    }
}
