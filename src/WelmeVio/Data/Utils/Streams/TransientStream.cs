using System;
using System.IO;

namespace WelmeVio.Data.Utils.Streams
{
	/// <summary>
	/// Passes every call to the inner stream; when Transient is set (the default here), closing
	/// this stream leaves the inner one open, so a header or footer can still be read or
	/// written after a chain of streams is closed.
	/// </summary>
	internal class TransientStream : Stream
	{
		private Stream m_inner;
		private bool m_transient = true;
		private bool m_closed;

		public TransientStream(Stream inner)
		{
			if (inner == null)
				throw new ArgumentNullException("inner");

			m_inner = inner;
		}

		public Stream InnerStream
		{
			get { return m_inner; }
		}

		public bool Transient
		{
			get { return m_transient; }
			set { m_transient = value; }
		}

		protected Stream Inner
		{
			get
			{
				if (m_closed)
					throw new ObjectDisposedException("TransientStream", "Cannot access a stream once it has been closed.");

				return m_inner;
			}
		}

		public override bool CanRead
		{
			get { return !m_closed && m_inner.CanRead; }
		}

		public override bool CanSeek
		{
			get { return !m_closed && m_inner.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return !m_closed && m_inner.CanWrite; }
		}

		public override long Length
		{
			get { return Inner.Length; }
		}

		public override long Position
		{
			get { return Inner.Position; }
			set { Inner.Position = value; }
		}

		public override void Flush()
		{
			Inner.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return Inner.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			Inner.Write(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return Inner.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			Inner.SetLength(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !m_closed)
			{
				m_closed = true;

				if (!m_transient)
					m_inner.Close();
			}

			base.Dispose(disposing);
		}
	}
}
