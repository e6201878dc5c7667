using System;
using System.IO;

namespace WelmeVio.Data.Utils.Streams
{
	/// <summary>
	/// Keeps the position of a stream that cannot seek (a stream being written in one pass),
	/// counting from a given start.
	/// </summary>
	internal class PositionedStream : TransientStream
	{
		private long m_position;

		public PositionedStream(Stream inner)
			: this(inner, 0)
		{
		}

		public PositionedStream(Stream inner, long startPosition)
			: base(inner)
		{
			m_position = startPosition;
			Transient = false;
		}

		public override long Position
		{
			get { return m_position; }
			set
			{
				if (value != m_position)
					throw new NotSupportedException("The stream cannot seek.");
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = base.Read(buffer, offset, count);
			m_position += read;
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			base.Write(buffer, offset, count);
			m_position += count;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (origin == SeekOrigin.Current && offset == 0 || origin == SeekOrigin.Begin && offset == m_position)
				return m_position;

			throw new NotSupportedException("The stream cannot seek.");
		}
	}

	/// <summary>
	/// Lets a stream that cannot seek be read with forward seeks: seeking ahead reads and drops
	/// the bytes in between.
	/// </summary>
	internal class ForwardSeekableStream : TransientStream
	{
		private long m_position;

		public ForwardSeekableStream(Stream inner)
			: base(inner)
		{
			Transient = false;
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override long Position
		{
			get { return m_position; }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = base.Read(buffer, offset, count);
			m_position += read;
			return read;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long target;
			switch (origin)
			{
				case SeekOrigin.Begin:
					target = offset;
					break;
				case SeekOrigin.Current:
					target = m_position + offset;
					break;
				default:
					throw new NotSupportedException("The stream cannot seek from its end.");
			}

			if (target < m_position)
				throw new NotSupportedException("The stream can only seek forward.");

			byte[] buffer = new byte[65536];
			while (m_position < target)
			{
				int read = Read(buffer, 0, (int)Math.Min(buffer.Length, target - m_position));
				if (read == 0)
					throw new EndOfStreamException("The stream ended before the position sought.");
			}

			return m_position;
		}
	}

	/// <summary>
	/// Finds bytes in a seekable stream and leaves the stream just after them.
	/// </summary>
	internal class StreamSearcher
	{
		private const int BlockSize = 65536;

		private Stream m_stream;
		private long m_lastMatch = -1;

		public StreamSearcher(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (!stream.CanSeek)
				throw new ArgumentException("The stream must be seekable.", "stream");

			m_stream = stream;
		}

		/// <summary>
		/// Searches forward from the current position for the pattern.
		/// </summary>
		public bool Find(byte[] pattern)
		{
			if (pattern == null || pattern.Length == 0)
				throw new ArgumentException("The pattern is empty.", "pattern");

			long start = m_stream.Position;
			byte[] buffer = new byte[BlockSize + pattern.Length - 1];

			while (start < m_stream.Length)
			{
				m_stream.Position = start;
				int read = ReadFully(buffer, (int)Math.Min(buffer.Length, m_stream.Length - start));
				int index = IndexOf(buffer, read, pattern, false);
				if (index >= 0)
				{
					m_lastMatch = start + index;
					m_stream.Position = m_lastMatch + pattern.Length;
					return true;
				}

				if (read < buffer.Length)
					break;

				start += BlockSize;
			}

			return false;
		}

		public bool Find(ushort value)
		{
			return Find(BitConverter.GetBytes(value));
		}

		public bool Find(short value)
		{
			return Find(BitConverter.GetBytes(value));
		}

		public bool Find(uint value)
		{
			return Find(BitConverter.GetBytes(value));
		}

		public bool ReverseFind(int signature)
		{
			return ReverseFind(signature, false);
		}

		/// <summary>
		/// Searches backward for the little-endian signature: from the current position, or with
		/// beforeLastMatch from the start of the previous match.
		/// </summary>
		public bool ReverseFind(int signature, bool beforeLastMatch)
		{
			byte[] pattern = BitConverter.GetBytes(signature);
			long end = (beforeLastMatch && m_lastMatch >= 0) ? m_lastMatch : m_stream.Position;
			byte[] buffer = new byte[BlockSize + pattern.Length - 1];

			while (end >= pattern.Length)
			{
				long start = Math.Max(0, end - buffer.Length);
				m_stream.Position = start;
				int read = ReadFully(buffer, (int)(end - start));
				int index = IndexOf(buffer, read, pattern, true);
				if (index >= 0)
				{
					m_lastMatch = start + index;
					m_stream.Position = m_lastMatch + pattern.Length;
					return true;
				}

				if (start == 0)
					break;

				end = start + pattern.Length - 1;
			}

			return false;
		}

		private int ReadFully(byte[] buffer, int count)
		{
			int total = 0;
			while (total < count)
			{
				int read = m_stream.Read(buffer, total, count - total);
				if (read == 0)
					break;

				total += read;
			}

			return total;
		}

		private static int IndexOf(byte[] buffer, int length, byte[] pattern, bool last)
		{
			int from = last ? length - pattern.Length : 0;
			int step = last ? -1 : 1;

			for (int i = from; i >= 0 && i <= length - pattern.Length; i += step)
			{
				int j = 0;
				while (j < pattern.Length && buffer[i + j] == pattern[j])
					j++;

				if (j == pattern.Length)
					return i;
			}

			return -1;
		}
	}
}
