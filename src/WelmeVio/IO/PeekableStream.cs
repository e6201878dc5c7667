using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace WelmeVio.IO
{
    /// <summary>
    /// A stream whose first bytes can be looked at (and rewritten) before anyone reads them, so a
    /// listener can tell what kind of connection arrived and still hand the whole stream on.
    /// Reads return the peeked bytes first, then carry on from the inner stream.
    /// </summary>
    public class PeekableStream : Stream
    {
        readonly Stream inner;
        byte[] peeked = new byte[0];
        int peekedOffset;

        public PeekableStream(Stream inner, int maxPeekBytes)
        {
            this.inner = inner;
            MaxPeekBytes = maxPeekBytes;
        }

        /// <summary>
        /// The most bytes Peek looks ahead.
        /// </summary>
        public int MaxPeekBytes { get; private set; }

        int PeekedCount
        {
            get { return peeked.Length - peekedOffset; }
        }

        /// <summary>
        /// Copies up to count of the next bytes into buffer without consuming them; when none are
        /// held yet it waits for the first that arrive. Returns how many were copied (0 at the end
        /// of the stream).
        /// </summary>
        public int Peek(byte[] buffer, int offset, int count)
        {
            count = Math.Min(count, MaxPeekBytes);
            if (PeekedCount < count)
            {
                byte[] more = new byte[count - PeekedCount];
                int read = inner.Read(more, 0, more.Length);
                byte[] held = new byte[PeekedCount + read];
                Array.Copy(peeked, peekedOffset, held, 0, PeekedCount);
                Array.Copy(more, 0, held, PeekedCount, read);
                peeked = held;
                peekedOffset = 0;
            }
            int copied = Math.Min(count, PeekedCount);
            Array.Copy(peeked, peekedOffset, buffer, offset, copied);
            return copied;
        }

        /// <summary>
        /// Replaces the first occurrence of oldText by newText in the bytes peeked and not yet
        /// read (as ASCII text), so the reader gets the changed content.
        /// </summary>
        public void ModifyContent(string oldText, string newText)
        {
            string held = Encoding.ASCII.GetString(peeked, peekedOffset, PeekedCount);
            int at = held.IndexOf(oldText, StringComparison.Ordinal);
            if (at < 0)
                return;
            peeked = Encoding.ASCII.GetBytes(held.Substring(0, at) + newText + held.Substring(at + oldText.Length));
            peekedOffset = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (PeekedCount > 0)
            {
                int copied = Math.Min(count, PeekedCount);
                Array.Copy(peeked, peekedOffset, buffer, offset, copied);
                peekedOffset += copied;
                return copied;
            }
            return inner.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A peekable stream over a TCP connection; it looks ahead as far as one TCP receive buffer.
    /// </summary>
    public class PeekableNetworkStream : PeekableStream
    {
        public PeekableNetworkStream(NetworkStream networkStream)
            : base(networkStream, 8192)
        {
        }
    }
}
