using System;
using System.IO;

namespace WelmeVio.IO
{
	/// <summary>
	/// A stream that passes every call on to the stream it wraps, for subclasses to change single
	/// calls; closing it closes the wrapped stream.
	/// </summary>
	public class DecoratedStream : Stream
	{
		private Stream _innerStream;

		public DecoratedStream(Stream innerStream)
		{
			if (innerStream == null)
			{
				throw new ArgumentNullException("innerStream");
			}
			_innerStream = innerStream;
		}

		protected Stream InnerStream
		{
			get { return _innerStream; }
		}

		public override bool CanRead { get { return _innerStream.CanRead; } }
		public override bool CanSeek { get { return _innerStream.CanSeek; } }
		public override bool CanWrite { get { return _innerStream.CanWrite; } }
		public override long Length { get { return _innerStream.Length; } }

		public override long Position
		{
			get { return _innerStream.Position; }
			set { _innerStream.Position = value; }
		}

		public override void Flush()
		{
			_innerStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _innerStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _innerStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			_innerStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_innerStream.Write(buffer, offset, count);
		}

		public override void Close()
		{
			_innerStream.Close();
			base.Close();
		}
	}
}
