using System;
using System.IO;

namespace WelmeVio.Zip.Pipe
{
	/// <summary>
	/// A pipe seen as a stream: written from its start by a compressor (the position is the
	/// length written), then read from its start by the output streamer.
	/// </summary>
	public class PipeStream : Stream
	{
		private readonly Pipe pipe;
		private long readPosition;

		public PipeStream(Pipe pipe)
		{
			this.pipe = pipe;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (offset == 0)
				pipe.Write(buffer, count);
			else
			{
				byte[] part = new byte[count];
				Array.Copy(buffer, offset, part, 0, count);
				pipe.Write(part, count);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			bool lastBlock = false;
			int read;
			if (offset == 0)
				read = pipe.Read(buffer, count, ref lastBlock);
			else
			{
				byte[] part = pipe.Read(count, ref lastBlock);
				Array.Copy(part, 0, buffer, offset, part.Length);
				read = part.Length;
			}
			readPosition += read;
			return read;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return pipe.Length; } }

		public override long Position
		{
			get { return readPosition > 0 ? readPosition : pipe.Length; }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}
