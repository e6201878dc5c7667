using System;
using System.IO;

using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Utils.Streams
{
	/// <summary>
	/// Computes the CRC32 or Adler32 of the bytes read or written through it. Given the expected
	/// checksum, it checks it once the whole stream has been read.
	/// </summary>
	internal class ChecksumStream : Stream
	{
		private static readonly uint[] CrcTable = BuildCrcTable();

		private Stream m_inner;
		private ChecksumType m_type;
		private uint m_checksum;
		private bool m_verify;
		private uint m_expected;
		private bool m_transient;
		private bool m_closed;

		public ChecksumStream(Stream inner, ChecksumType type)
			: this(inner, type, 0, 0)
		{
		}

		/// <summary>
		/// A stream that checks, at the end of the reading, the checksum against the expected one.
		/// </summary>
		public ChecksumStream(Stream inner, ChecksumType type, int expectedChecksum)
			: this(inner, type, expectedChecksum, 0)
		{
			m_verify = true;
		}

		/// <summary>
		/// A stream whose checksum starts at initialChecksum (0 for the usual start); a nonzero
		/// expectedChecksum is checked at the end of the reading.
		/// </summary>
		public ChecksumStream(Stream inner, ChecksumType type, int expectedChecksum, int initialChecksum)
		{
			if (inner == null)
				throw new ArgumentNullException("inner");

			if (!Enum.IsDefined(typeof(ChecksumType), type))
				throw new ArgumentException("Unknown checksum type.", "type");

			m_inner = inner;
			m_type = type;
			m_expected = (uint)expectedChecksum;
			m_verify = expectedChecksum != 0;

			if (initialChecksum != 0)
				m_checksum = (uint)initialChecksum;
			else
				m_checksum = (type == ChecksumType.Adler32) ? 1u : 0u;
		}

		public int Checksum
		{
			get { return (int)m_checksum; }
		}

		public bool Transient
		{
			get { return m_transient; }
			set { m_transient = value; }
		}

		public override bool CanRead
		{
			get { return !m_closed && m_inner.CanRead; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !m_closed && m_inner.CanWrite; }
		}

		public override long Length
		{
			get { throw new NotSupportedException("A checksum stream cannot seek."); }
		}

		public override long Position
		{
			get { throw new NotSupportedException("A checksum stream cannot seek."); }
			set { throw new NotSupportedException("A checksum stream cannot seek."); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			int read = m_inner.Read(buffer, offset, count);

			if (read > 0)
			{
				Update(buffer, offset, read);
			}
			else if (count > 0 && m_verify)
			{
				m_verify = false;
				if (m_checksum != m_expected)
					throw new IOException("The calculated checksum differs from the stored checksum.");
			}

			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			m_inner.Write(buffer, offset, count);
			Update(buffer, offset, count);
		}

		public override void Flush()
		{
			CheckOpen();
			m_inner.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("A checksum stream cannot seek.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("A checksum stream cannot seek.");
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

		private void CheckOpen()
		{
			if (m_closed)
				throw new ObjectDisposedException("ChecksumStream", "Cannot access a stream once it has been closed.");
		}

		private void Update(byte[] buffer, int offset, int count)
		{
			if (m_type == ChecksumType.CRC32)
				m_checksum = (uint)CalculateCrc32(buffer, offset, count, (int)m_checksum);
			else
				m_checksum = Adler32(buffer, offset, count, m_checksum);
		}

		/// <summary>
		/// Continues a CRC32 (as zip and gzip store it) over more bytes.
		/// </summary>
		public static int CalculateCrc32(byte[] buffer, int offset, int count, int crc)
		{
			uint value = ~(uint)crc;
			for (int i = offset; i < offset + count; i++)
				value = CrcTable[(value ^ buffer[i]) & 0xFF] ^ (value >> 8);

			return (int)~value;
		}

		public static uint CalculateCrc32(byte[] buffer, int offset, int count, uint crc)
		{
			return (uint)CalculateCrc32(buffer, offset, count, (int)crc);
		}

		/// <summary>
		/// One step of the CRC32 register without the inversions, as the zip encryption keys use it.
		/// </summary>
		public static uint UniqueCrc32(uint crc, uint b)
		{
			return CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}

		private static uint Adler32(byte[] buffer, int offset, int count, uint adler)
		{
			uint a = adler & 0xFFFF;
			uint b = adler >> 16;
			for (int i = offset; i < offset + count; i++)
			{
				a = (a + buffer[i]) % 65521;
				b = (b + a) % 65521;
			}

			return (b << 16) | a;
		}

		private static uint[] BuildCrcTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);

				table[n] = c;
			}

			return table;
		}
	}

	/// <summary>
	/// Copies bytes from one stream to another.
	/// </summary>
	internal static class StreamCopy
	{
		/// <summary>
		/// Copies count bytes, or up to the end of the source when count is -1, and returns the
		/// number copied.
		/// </summary>
		public static long Copy(Stream source, Stream destination, long count)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (destination == null)
				throw new ArgumentNullException("destination");

			byte[] buffer = new byte[65536];
			long copied = 0;

			while (count < 0 || copied < count)
			{
				int wanted = (count < 0) ? buffer.Length : (int)Math.Min(buffer.Length, count - copied);
				int read = source.Read(buffer, 0, wanted);
				if (read == 0)
				{
					if (count >= 0)
						throw new EndOfStreamException("The source stream ended before the bytes to copy.");

					break;
				}

				destination.Write(buffer, 0, read);
				copied += read;
			}

			return copied;
		}
	}
}
