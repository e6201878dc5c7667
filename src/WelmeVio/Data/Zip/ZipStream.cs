using System;
using System.IO;
using System.Resources;

using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Represents a temporary stream in a zip file.
	/// </summary>
	internal class ZipStream : Stream
	{
		private bool m_disposed;
		private WelmeVio.Data.FileSystem.FileSystemEventsSession m_session;
		private ZipHandler m_handler;

		// The underlying temporary file stream.
		private Stream m_innerStream;
		private bool m_writing;
		/// <summary>
		/// Counts bytes already consumed on earlier disks while reading a spanned set, so Position
		/// and Length stay continuous across disks.
		/// </summary>
		private long m_spanOffset;
		private bool m_locked;
		private long m_lockCount;
		private bool m_allowBreak = true;
		/// <summary>
		/// A value of -1 means the inner stream's own position is used. Otherwise this counts the
		/// written bytes for an inner stream that cannot seek.
		/// </summary>
		private long m_position = -1;

		/// <summary>
		/// Initializes an instance of this class on a readable Stream.
		/// </summary>
		/// <param name="session">A FileSystemEventsSession object</param>
		/// <param name="handler">The ZipHandler that handles the new stream's data.</param>
		/// <param name="readStream">A readable seekable Stream.</param>
		/// <exception cref="ArgumentNullException"><em>handler</em> or <em>readStream</em> is a null reference.</exception>
		/// <exception cref="ArgumentException"><em>readStream</em> is not readable or not seekable.</exception>
		public ZipStream(WelmeVio.Data.FileSystem.FileSystemEventsSession session, ZipHandler handler, Stream readStream)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (readStream == null)
			{
				throw new ArgumentNullException("readStream");
			}
			if (!readStream.CanRead)
			{
				throw new ArgumentException("The inner stream must be readable.");
			}
			if (!readStream.CanSeek)
			{
				throw new ArgumentException("The inner stream must be seekable.");
			}

			m_innerStream = readStream;
			m_session = session;
			m_handler = handler;
		}

		/// <summary>
		/// Initializes an instance of this class on a writable Stream.
		/// </summary>
		/// <param name="session">A FileSystemEventsSession object</param>
		/// <param name="handler">The ZipHandler that handles the new stream's data.</param>
		/// <exception cref="ArgumentNullException"><em>handler</em> is a null reference.</exception>
		public ZipStream(WelmeVio.Data.FileSystem.FileSystemEventsSession session, ZipHandler handler)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			// The writing constructor creates the current disk file if needed and opens it for
			// writing.
			WelmeVio.Data.FileSystem.AbstractFile zipFile = handler.CurrentZipFile;
			if (!zipFile.Exists)
			{
				zipFile.Create();
			}
			m_innerStream = zipFile.OpenWrite(true);

			m_session = session;
			m_handler = handler;
			m_writing = true;
			// A non-seekable inner stream cannot report a position, so position tracking starts at
			// zero here.
			if (!m_innerStream.CanSeek)
			{
				m_position = 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports reading.
		/// </summary>
		public override bool CanRead
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanRead;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports seeking.
		/// </summary>
		public override bool CanSeek
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanSeek;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current stream supports writing.
		/// </summary>
		public override bool CanWrite
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanWrite;
			}
		}

		/// <summary>
		/// Gets the length in bytes of the stream.
		/// </summary>
		public override long Length
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.Length + m_spanOffset;
			}
		}

		private long InnerPosition
		{
			get
			{
				CheckIfDisposed();
				if (m_position == -1)
				{
					return m_innerStream.Position;
				}
				else
				{
					return m_position;
				}
			}

			set
			{
				CheckIfDisposed();
				m_innerStream.Position = value;
			}
		}

		/// <summary>
		/// Gets or sets the current position within the stream.
		/// </summary>
		/// <exception cref="IOException">An I/O error occurs.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The value being assigned is negative or is greater than the maximum position of the stream.
		/// </exception>
		/// <exception cref="NotSupportedException">The stream does not support seeking.</exception>
		public override long Position
		{
			get
			{
				CheckIfDisposed();
				return InnerPosition + m_spanOffset;
			}
			set
			{
				CheckIfDisposed();
				// Once a disk change has happened while reading, absolute seeks are refused
				// because earlier disks are no longer open.
				if (m_spanOffset != 0)
				{
					throw new ZipIOException("Cannot seek within a file when reading a spanned zip file.");
				}
				InnerPosition = value;
			}
		}

		/// <summary>
		/// Gets the underlying stream.
		/// </summary>
		public Stream InnerStream
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the stream can span disks.
		/// </summary>
		public bool AllowBreak
		{
			get
			{
				CheckIfDisposed();
				return m_allowBreak;
			}
			set
			{
				CheckIfDisposed();
				m_allowBreak = value;
			}
		}

		/// <summary>
		/// Clears all buffers for this stream and causes any buffered data to be written
		/// to the underlying device.
		/// </summary>
		/// <exception cref="IOException">An I/O error occurs.</exception>
		public override void Flush()
		{
			CheckIfDisposed();
			m_innerStream.Flush();
		}

		/// <summary>
		/// Sets the current position of this stream to the given value.
		/// </summary>
		/// <param name="offset">The point relative to origin from which to begin seeking.</param>
		/// <param name="origin">
		/// Specifies the beginning, the end, or the current position as a reference point
		/// for offset, using a value of type SeekOrigin.
		/// </param>
		/// <returns>The new position in the stream.</returns>
		/// <exception cref="IOException">An I/O error occurs.</exception>
		/// <exception cref="ArgumentException">The new position is before the beginning of the stream.</exception>
		/// <exception cref="NotSupportedException">The stream does not support seeking.</exception>
		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckIfDisposed();
			return m_innerStream.Seek(offset, origin);
		}

		/// <summary>
		/// Sets the length of this stream to the given value.
		/// </summary>
		/// <param name="value">The new length of the stream.</param>
		/// <exception cref="IOException">An I/O error occurs.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The value is negative or is greater than the maximum length of the stream.
		/// </exception>
		/// <exception cref="NotSupportedException">The stream does not support both writing and seeking.</exception>
		public override void SetLength(long value)
		{
			CheckIfDisposed();
			m_innerStream.SetLength(value);
		}

		/// <summary>
		/// Reads a sequence of bytes from the current stream and advances the position within the stream by
		/// the number of bytes read.
		/// </summary>
		/// <param name="buffer">An array of unsigned bytes.</param>
		/// <param name="offset">The zero-based byte offset in <em>buffer</em> at which to begin storing the data read from the stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into <em>buffer</em>.</returns>
		/// <exception cref="IOException">An I/O error occurs.</exception>
		/// <exception cref="ArgumentNullException"><em>buffer</em> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><em>offset</em> is negative.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><em>count</em> is negative.</exception>
		/// <exception cref="ArgumentException"><em>offset</em> plus <em>count</em> is greater than the
		/// buffer length.</exception>
		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();
		
			// While locked, a read never returns more than the remaining lock count, and it
			// returns 0 once that count is used up.
			if (m_locked)
			{
				if (m_lockCount == 0)
				{
					return 0;
				}

				if (count > m_lockCount)
				{
					count = (int) m_lockCount;
				}
			}

			int read = m_innerStream.Read(buffer, offset, count);
			// End of data on a multi-disk set moves to the next disk and retries the read.
			// LastDiskNumber values of 0 and uint.MaxValue skip this step.
			if (read == 0 && count > 0 && m_handler.LastDiskNumber > 0 && m_handler.LastDiskNumber != uint.MaxValue && this.DiskNumber < m_handler.LastDiskNumber)
			{
				ChangeDisk(this.DiskNumber + 1, DiskRequiredReason.Reading);
				return Read(buffer, offset, count);
			}

			if (m_locked)
			{
				m_lockCount -= read;
			}

			return read;
		}

		/// <summary>
		/// Writes a sequence of bytes to the current stream and advances the current position within this stream by
		/// the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of unsigned bytes.</param>
		/// <param name="offset">
		/// The zero-based byte offset in <em>buffer</em> at which to begin copying bytes to the current stream.
		/// </param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		/// <exception cref="IOException">An I/O error occurs.</exception>
		/// <exception cref="ArgumentNullException"><em>buffer</em> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><em>offset</em> is negative.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><em>count</em> is negative.</exception>
		/// <exception cref="ArgumentException"><em>offset</em> plus <em>count</em> is greater than the	buffer length.</exception>
		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();

			if (m_handler.SplitSize > 0)
			{
				// The stream moves to a new disk when the current one is exactly full, or when an
				// unbreakable write would not fit on it.
				if (InnerPosition == m_handler.SplitSize || (!m_allowBreak && (InnerPosition + count > m_handler.SplitSize)))
				{
					ChangeDisk(this.DiskNumber + 1, DiskRequiredReason.SplitSizeReached);
				}
				// A write that crosses the split size is cut. The first part fills the current
				// disk and the rest goes through Write again. For example, split 100, position 90
				// and count 30 gives 10 bytes on this disk and 20 on the next.
				if (InnerPosition + count > m_handler.SplitSize)
				{
					// If an unbreakable block still does not fit after moving to a new disk, the
					// split size is smaller than the block.
					if (!m_allowBreak)
					{
						throw new ZipIOException("The split size is too small.");
					}

					int first = (int) (m_handler.SplitSize - InnerPosition);
					InternalWrite(buffer, offset, first);
					Write(buffer, offset + first, count - first);
					return;
				}
			}

			InternalWrite(buffer, offset, count);
		}

		public void WriteNoBreak(byte[] buffer, int offset, int count)
		{
			// Breaking is turned off only for this one call and restored even if the write throws.
			m_allowBreak = false;
			try
			{
				Write(buffer, offset, count);
			}
			finally
			{
				m_allowBreak = true;
			}
		}

		private void InternalWrite(byte[] buffer, int offset, int count)
		{
			bool retry;
			long position = InnerPosition;
			do
			{
				retry = false;

				try
				{
					m_innerStream.Write(buffer, offset, count);
					// When spanning is allowed, each write is flushed so a full disk raises an
					// IOException here rather than later.
					if (m_handler.AllowSpanning)
					{
						m_innerStream.Flush();
					}
					if (m_position != -1)
					{
						m_position += count;
					}
				}
				catch (IOException)
				{
					// An IOException with spanning allowed cuts the current disk back to where this
					// write started, asks for the next disk and repeats the whole write there.
					if (!m_handler.AllowSpanning)
					{
						throw;
					}

					if (m_innerStream.CanSeek)
					{
						m_innerStream.SetLength(position);
					}

					ChangeDisk(this.DiskNumber + 1, DiskRequiredReason.DiskFull);
					retry = true;
					position = InnerPosition;
				}
			}
			while (retry);
		}

		internal uint DiskNumber
		{
			get
			{
				CheckIfDisposed();
				return m_handler.CurrentDiskNumber;
			}
		}

		internal void Lock(long lockCount)
		{
			if (lockCount < 0)
			{
				ThrowException.ThrowArgumentOutOfRangeException("lockCount", lockCount, "The lock count cannot be less than zero.");
			}
			// Lock needs a known disk number.
			if (this.DiskNumber == uint.MaxValue)
			{
				throw new InvalidOperationException("Cannot lock while current disk number is unknown.");
			}

			m_locked = true;
			m_lockCount = lockCount;
		}

		internal void ChangeDisk(uint diskNumber, DiskRequiredReason reason)
		{
			bool currentFileWasEmpty = false;

			// A write stream still at position zero has written nothing to this disk, so that
			// empty file is deleted and the disk number is reused.
			if (m_writing && InnerPosition == 0)
			{
				currentFileWasEmpty = true;
			}

			if (m_writing)
			{
				m_innerStream.Close();
			}
			else
			{
				// On reading, the bytes read from this disk are added to the span offset before
				// the stream is handed back to the handler.
				m_spanOffset += m_innerStream.Position;
				m_handler.ReleaseStream(m_session, m_innerStream);
			}
			m_innerStream = null;

			if (currentFileWasEmpty)
			{
				m_handler.CurrentZipFile.Delete();
				diskNumber--;
			}

			m_handler.ChangeDisk(this.m_session as ZipEventsSession, diskNumber, reason);

			if (m_writing)
			{
				WelmeVio.Data.FileSystem.AbstractFile zipFile = m_handler.CurrentZipFile;
				if (!zipFile.Exists)
				{
					zipFile.Create();
				}
				m_innerStream = zipFile.OpenWrite(this.m_session.Events, this.m_session.UserData, true);
				// A tracked position restarts at zero on each new disk.
				if (m_position != -1)
				{
					m_position = 0;
				}
			}
			else
			{
				m_innerStream = m_handler.RawOpenRead(this.m_session);
			}
		}

		/// <summary>
		/// Releases the resources used by the ZipStream.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				// Write streams are closed directly, while read streams go back to the handler
				// that supplied them.
				if (disposing && m_innerStream != null)
				{
					if (m_writing)
					{
						m_innerStream.Close();
					}
					else
					{
						m_handler.ReleaseStream(m_session, m_innerStream);
					}
				}
				m_innerStream = null;
				m_disposed = true;
			}
		}

		/// <summary>
		/// Checks if the object has been disposed and throws an ObjectDisposedException if so.
		/// </summary>
		private void CheckIfDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("TransientStream", "Cannot access a stream once it has been closed.");
			}
		}
	}
}
