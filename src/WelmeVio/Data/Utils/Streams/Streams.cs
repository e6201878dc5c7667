using System;
using System.IO;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Utils.Streams
{
	#region WindowStream Class

	/// <summary>
	/// Shows the slice of the inner stream that starts at the begin offset. A length of -1 leaves
	/// the end open, and Length then follows the inner stream. All positions are relative to the
	/// begin offset.
	/// </summary>
	internal class WindowStream : Stream
	{
		private bool m_disposed;
		private Stream m_innerStream;
		private long m_beginOffset;
		private long m_length;

		public WindowStream(Stream inner, long offset, long length)
		{
			if (inner == null)
				throw new ArgumentNullException("inner");

			m_innerStream = inner;
			m_beginOffset = offset;
			m_length = length;

			// A seekable inner stream is moved into the window, either to its start or to its
			// fixed end. A non-seekable one must already lie inside the window, or the check below
			// throws.
			if (m_innerStream.CanSeek)
			{
				if (m_innerStream.Position < offset)
				{
					// Shift the stream position ahead to the window:
					m_innerStream.Position = offset;
				}
				else if ((length != -1) &&
					(m_innerStream.Position > (offset + length)))
				{
					/*
					 * Prevent the window from being initialized to a position
					 * beyond its own length:
					 */
					m_innerStream.Position = offset + length;
				}
			}

			CheckInnerStream();
		}

		public WindowStream(Stream inner, long length)
			: this(inner, inner.Position, length) {}

		/// <summary>
		/// Fixes the length at whatever is left of the inner stream at construction. This needs a
		/// seekable inner stream.
		/// </summary>
		public WindowStream(Stream inner)
			: this(inner, inner.Position, inner.Length - inner.Position) {}

		public override bool CanRead
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanWrite;
			}
		}

		public override long Length
		{
			get
			{
				CheckIfDisposed();

				/*
				 * If the length was initialized to a value then it was
				 * intentionally left fixed to that value - unless SetLength(long)
				 * is called on the stream. Otherwise, the length is calculated
				 * from the length of the inner stream minus the window's
				 * beginning offset.
				 */

				if (m_length == -1)
				{
					if (m_innerStream.CanSeek)
						return (m_innerStream.Length - m_beginOffset);
					else
						throw new NotSupportedException("Cannot get the length of this non-seekable stream.");
				}
				else
				{
					return m_length;
				}
			}
		}

		public override long Position
		{
			get
			{
				CheckIfDisposed();
				CheckInnerStream();
				return m_innerStream.Position - m_beginOffset;
			}
			set
			{
				CheckIfDisposed();
				
				if (value < 0)
					ThrowException.ThrowArgumentOutOfRangeException("Position", value,
						"The posision in the stream cannot be set to a negative value.");

				if ((m_length != -1) && (value > m_length))
					ThrowException.ThrowArgumentOutOfRangeException("Position", value,
						"The position in the stream cannot be set beyond the end of the stream.");

				m_innerStream.Position = value + m_beginOffset;
			}
		}

		public override void Flush()
		{
			CheckIfDisposed();
			m_innerStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckIfDisposed();
			CheckInnerStream();

			// This method makes sure to restrict the stream to its bounds:

			if (!Enum.IsDefined(typeof(SeekOrigin), origin))
				ThrowException.ThrowArgumentOutOfRangeException("origin", origin,
					"The seek origin is not a valid SeekOrigin member.");

			long newPos = 0;

			switch (origin)
			{
				case SeekOrigin.Begin:
					newPos = offset;
					offset += m_beginOffset;
					break;
				case SeekOrigin.Current:
					newPos = (m_innerStream.Position - m_beginOffset) + offset;
					break;
				case SeekOrigin.End:
					if (m_length != -1)
					{
						newPos = m_length + offset;
						// Turn the offset from the window end into one from the inner stream end,
						// so the inner Seek can keep the End origin. With an inner length of 100,
						// a begin offset of 10 and a length of 50, this subtracts 40: Seek(-5,
						// End) becomes an inner Seek(-45, End), which lands on inner position 55,
						// window position 45.
						offset -= m_innerStream.Length - m_beginOffset - m_length;
					}
					else
					{
						newPos = (m_innerStream.Length - m_beginOffset) + offset;
					}
					break;
			}

			// Both clamps shift the inner offset by the overshoot, whatever the origin. Seek(-3,
			// Begin) with a begin offset of 10 first becomes 7, then 10, which is the window
			// start. Seeking past a fixed end lands exactly on the end.
			if (newPos < 0)
			{
				offset -= newPos;
			}
			else if ((m_length != -1) && (newPos > m_length))
			{
				offset -= (newPos - m_length);
			}

			return m_innerStream.Seek(offset, origin) - m_beginOffset;
		}

		public override void SetLength(long value)
		{
			CheckIfDisposed();
			CheckInnerStream();
			// An open-ended window stays open-ended; only a fixed length takes the new value.
			m_innerStream.SetLength(m_beginOffset + value);

			/*
			 * Check to see if SetLength() is being called after the length
			 * was initilized to some value. If so, we must reset the length
			 * to this new value:
			 */

			if (m_length != -1)
				m_length = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();
			CheckInnerStream();

			if (!CanRead)
				throw new NotSupportedException("The WindowStream object does not support reading.");
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0)
				ThrowException.ThrowArgumentOutOfRangeException("offset", offset,
					"The offset cannot be less than zero.");
			if (count < 0)
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"The count cannot be less than zero.");
			if (count > (buffer.Length - offset))
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"The count exceeds the buffer's remaining length after offset.");

			// Clamp the read so it never crosses the window end. With a length of 50 and the
			// window position at 40, a request for 20 bytes becomes 10; at the end it becomes 0
			// and the inner read returns 0.
			if ((m_length != -1) &&
				((m_innerStream.Position - m_beginOffset) + count) > m_length)
			{
				count = (int)(m_length - (m_innerStream.Position - m_beginOffset));
			}

			return m_innerStream.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();
			CheckInnerStream();

			if (!CanWrite)
				throw new NotSupportedException("The WindowStream object does not support writing.");
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0)
				ThrowException.ThrowArgumentOutOfRangeException("offset", offset,
					"The offset cannot be less than zero.");
			if (count < 0)
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"The count cannot be less than zero.");
			if (count > (buffer.Length - offset))
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"The count exceeds the buffer's remaining length after offset.");

			// Only the growth of the inner stream adds to the fixed length. Overwriting bytes that
			// already exist leaves it unchanged, and an open-ended (-1) window reads its length
			// live, so it needs no snapshot.
			long oldLength = ((m_length != -1) ? m_innerStream.Length : 0);

			m_innerStream.Write(buffer, offset, count);

			/*
			 * If the length was initilized to a fixed value, then we must
			 * increment it accordingly. This is done by taking the current
			 * length of the wrapped stream minus what it was before and adding
			 * this difference to the WindowStream's fixed length:
			 */

			if (m_length != -1)
				m_length += (m_innerStream.Length - oldLength);
		}

		/// <summary>
		/// Closes the stream.
		/// </summary>
		/// <remarks>
		/// Conceptually, this performs the same function as <see cref="WindowStream.Dispose(bool)">Dispose</see>.
		/// Closing the window also closes the wrapped stream.
		/// </remarks>
		public override void Close()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Only an explicit close touches the inner stream. On the finalizer path it
					// may already have been finalized.
					m_innerStream.Close();
				}

				m_innerStream = null;
				m_disposed = true;
			}
		}

		private void CheckIfDisposed()
		{
			if (m_disposed)
				throw new ObjectDisposedException("WindowStream",
					"Cannot access a stream once it has been closed.");
		}

		private WindowStream() {}

		~WindowStream()
		{
			Dispose(false);
		}

		/// <summary>
		/// Every read, write, seek and length change goes through this check, so moving the inner
		/// stream outside the window makes the next such call throw. Setting Position does not
		/// check, so it can bring the stream back inside.
		/// </summary>
		private void CheckInnerStream()
		{
			/*
			 * If the inner stream's position is outside the bounds of the
			 * window then this WindowStream no longer has control of the inner
			 * stream:
			 */

			if ((m_innerStream.Position < m_beginOffset) ||
				((m_length != -1) && (m_innerStream.Position > m_beginOffset + m_length)))
			{
				throw new IOException("The inner stream of the WindowStream has " +
					"been accessed directly, preventing the WindowStream from " +
					"working properly.");
			}
		}
	}

	#endregion
	#region CombinedStream Class

	/// <summary>
	/// Reads the leading bytes first, then the inner stream from the position it had at
	/// construction. Positions and Length count the leading bytes as part of the stream.
	/// </summary>
	internal class CombinedStream : Stream
	{
		private bool m_disposed;
		private Stream m_innerStream;
		private byte[] m_leadingBytes;
		private long m_initialPosition;
		private int m_leadingBytesRead;

		public CombinedStream(byte[] buffer, Stream inner)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (inner == null)
				throw new ArgumentNullException("inner");

			m_innerStream = inner;

			// A stream without a usable Position leaves the initial position at 0. Length and
			// Position then assume the inner data starts at 0.
			try
			{
				m_initialPosition = inner.Position;
			}
			catch {}

			m_leadingBytes = buffer;
		}

		public override bool CanRead
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				// The CombinedStream does not allow writing.
				return false;
			}
		}

		public override long Length
		{
			get
			{
				CheckIfDisposed();

				if (m_innerStream.Length < m_initialPosition)
					throw new NotSupportedException("The length of the inner stream " +
						"must be greater than its initial position.");

				return m_leadingBytes.Length + (m_innerStream.Length - m_initialPosition);
			}
		}

		public override long Position
		{
			get
			{
				CheckIfDisposed();
				if (!CanSeek)
					throw new NotSupportedException("The inner stream is not seekable");

				long position = m_innerStream.Position;

				if (position < m_initialPosition)
					throw new NotSupportedException("The inner stream's current " +
						"position must be greater than its initial position.");

				/*
				 * The leading bytes are still being read, so use the number of
				 * bytes read only:
				 */

				if (m_leadingBytesRead != m_leadingBytes.Length)
					return m_leadingBytesRead;

				/*
				 * The leading bytes have all been read, so add the leading
				 * bytes' length to the inner stream's position:
				 */

				return m_leadingBytesRead + (position - m_initialPosition);
			}
			set
			{
				CheckIfDisposed();
				if (!CanSeek)
					throw new NotSupportedException("The inner stream is not seekable");

				if (value < 0)
					throw new NotSupportedException("Cannot seek before " +
						"the beginning of the stream.");

				// Seeking into the leading bytes moves the leading-bytes counter and returns
				// the inner stream to its initial position.
				if (value < m_leadingBytes.Length)
				{
					// Seek in the leading bytes:
					m_leadingBytesRead = (int)value;
					m_innerStream.Position = m_initialPosition;
				}
				else
				{
					// Past leading bytes, seek within inner stream:
					m_leadingBytesRead = m_leadingBytes.Length;
					m_innerStream.Position =
						(value - m_leadingBytes.Length) + m_initialPosition;
				}
			}
		}

		public override void Flush()
		{
			CheckIfDisposed();
			m_innerStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckIfDisposed();
			if (!CanSeek)
				throw new NotSupportedException("The inner stream is not seekable");

			switch (origin)
			{
				case SeekOrigin.Begin:
					Position = offset;
					break;
				case SeekOrigin.End:
					Position = Length + offset;
					break;
				case SeekOrigin.Current:
					Position = Position + offset;
					break;
			}

			return Position;
		}

		public override void SetLength(long value)
		{
			CheckIfDisposed();
			if (value < 0)
				ThrowException.ThrowArgumentOutOfRangeException("value", value,
					"The length of the stream must be greater than zero.");

			// Shrinking into the leading bytes cuts the inner data back to its initial position
			// and copies the first value bytes into a new array. A length of 0 leaves an empty
			// array. The read counter is clamped to fit.
			if (value < m_leadingBytes.Length)
			{
				m_innerStream.SetLength(m_initialPosition);
				byte[] ar = new byte[value];

				if (value > 0)
					Array.Copy(m_leadingBytes, 0, ar, 0, (int)value);

				m_leadingBytes = ar;

				if (value < m_leadingBytesRead)
					m_leadingBytesRead = (int)value;
			}
			else
			{
				m_innerStream.SetLength(
					(value - m_leadingBytes.Length) + m_initialPosition);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();
			if (!CanRead)
				throw new NotSupportedException("The inner stream does not support reading.");
			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (offset < 0)
				ThrowException.ThrowArgumentOutOfRangeException("offset", offset,
					"The offset must be greater than zero.");
			if (count < 0)
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"Count must be greater than zero.");
			if ((buffer.Length - offset) < count)
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"Count must be less than the buffer's remaining length after the "
						+ "specified offset.");

			// One call never spans both sources. With 3 leading bytes left, a request for 10
			// returns 3, and the next call reads from the inner stream.
			if (m_leadingBytesRead < m_leadingBytes.Length)
			{
				if ((m_leadingBytes.Length - m_leadingBytesRead) < count)
					count = (m_leadingBytes.Length - m_leadingBytesRead);

				Array.Copy(m_leadingBytes, m_leadingBytesRead, buffer, offset, count);
				m_leadingBytesRead += count;

				return count;
			}
			else
			{
				return m_innerStream.Read(buffer, offset, count);
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("A CombinedStream object does not support writing.");
		}

		public override void Close()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				// Flush errors are swallowed so closing still releases the inner stream.
				try
				{
					Flush();
                }
				catch { }

				if (disposing)
					m_innerStream.Close();
					
				m_innerStream = null;
				m_leadingBytes = null;
				m_disposed = true;
			}
		}

		private void CheckIfDisposed()
		{
			if (m_disposed)
				throw new ObjectDisposedException("CombinedStream",
					"Cannot access a stream once it has been closed.");
		}

		private CombinedStream() {}

		~CombinedStream()
		{
			Dispose(false);
		}
	}

	#endregion


    #region NotifyStream Class

	/// <summary>
	/// Passes every call through to the inner stream and raises events for reads, writes and
	/// closing. PreventRead and PreventWrite only turn their operation off and have no way to turn
	/// it back on.
	/// </summary>
	internal class NotifyStream : Stream
	{
		#region Fields

		private bool m_preventRead;
		private bool m_preventWrite;

		private bool m_disposed;
		private Stream m_innerStream;
		private DataNotifyStreamArgs m_notifyStreamArgs;
		/// <summary>
		/// When set, closing this stream leaves the inner stream open, but ClosingStream is still
		/// raised.
		/// </summary>
		private bool m_transient;

		#endregion
		#region Constructors

		public NotifyStream(Stream inner, object userData)
		{
			if (inner == null)
				throw new ArgumentNullException("inner");

			m_innerStream = inner;
			m_notifyStreamArgs = new DataNotifyStreamArgs(userData);
		}

		public void PreventRead()
		{
			m_preventRead = true;
		}
 
		#endregion
		#region Stream Implementation

		public override bool CanRead
		{
			get
			{
				CheckIfDisposed();
				return !m_preventRead && m_innerStream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanSeek;
			}
		}

		public void PreventWrite()
		{
			m_preventWrite = true;
		}

		public override bool CanWrite
		{
			get
			{
				CheckIfDisposed();
				return !m_preventWrite && m_innerStream.CanWrite;
			}
		}

		public override long Length
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.Length;
			}
		}

		public override long Position
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.Position;
			}
			set
			{
				CheckIfDisposed();
				m_innerStream.Position = value;
			}
		}

		public Stream InnerStream
		{
			get { return m_innerStream; }
		}

		public bool Transient
		{
			get { return m_transient; }
			set
			{
				CheckIfDisposed();
				m_transient = value;
			}
		}

		public override void Flush()
		{
			CheckIfDisposed();
			m_innerStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckIfDisposed();
			return m_innerStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			CheckIfDisposed();
			m_innerStream.SetLength(value);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();

			if (!CanRead)
				throw new NotSupportedException("The NotifyStream object does not support reading.");

			// Arguments are checked only by the inner stream. The event reports the bytes actually
			// read, which is 0 at the end of the stream.
			int n = m_innerStream.Read(buffer, offset, count);
			OnReadingFromStream(buffer, offset, n);
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();

			if (!CanWrite)
				throw new NotSupportedException("The NotifyStream object does not support writing.");
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0)
				ThrowException.ThrowArgumentOutOfRangeException("offset", offset,
					"The offset cannot be less than zero.");
			if (count < 0)
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"The count cannot be less than zero.");
			if (count > (buffer.Length - offset))
				ThrowException.ThrowArgumentOutOfRangeException("count", count,
					"The count exceeds the buffer's remaining length after offset.");

			// The event is raised before the inner write. If the inner write throws, handlers have
			// already seen the data.
			OnWritingToStream(buffer, offset, count);
			m_innerStream.Write(buffer, offset, count);
		}

		#endregion
		#region Events

		/// <summary>
		/// Occurs when data is read from the stream.
		/// </summary>
		/// <remarks>
		/// The <see cref="DataNotifyStreamArgs">DataNotifyStreamArgs</see> passed to
		/// the event handler contains the buffer containing the data as well
		/// as the offset and count of valid data contained in the buffer.
		/// These values should not be modified.
		/// </remarks>
		public event ReadingFromStreamEventHandler ReadingFromStream;
		
		/// <summary>
		/// Occurs when data is written to the stream.
		/// </summary>
		/// <remarks>
		/// The <see cref="DataNotifyStreamArgs">DataNotifyStreamArgs</see> passed to
		/// the event handler contains the buffer containing the data as well
		/// as the offset and count of valid data contained in the buffer.
		/// These values should not be modified.
		/// </remarks>
		public event WritingToStreamEventHandler WritingToStream;

		/// <summary>
		/// Occurs when the stream is closing.
		/// </summary>
		/// <remarks>
		/// The <see cref="DataNotifyStreamArgs">DataNotifyStreamArgs</see> passed to the event handler
		/// simply contains the <see cref="NotifyStreamArgs.UserData">user data</see>
		/// object of the stream.
		/// </remarks>
		public event ClosingStreamEventHandler2 ClosingStream;

		#endregion
		#region IDisposable

		/// <summary>
		/// Closes the stream.
		/// </summary>
		public override void Close()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~NotifyStream()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// The inner stream is closed before ClosingStream is raised. The event is
					// raised only on an explicit close, never from the finalizer.
					if (!m_transient)
						m_innerStream.Close();

					OnClosingStream();
				}

				m_innerStream = null;
				m_disposed = true;
			}
		}

		#endregion
		#region Implementation

		private void CheckIfDisposed()
		{
			if (m_disposed)
				throw new ObjectDisposedException("NotifyStream",
					"Cannot access a stream once it has been closed.");
		}

		/// <summary>
		/// Raises the <see cref="ReadingFromStream"/> event for inheriting classes.
		/// </summary>
		/// <param name="buffer">The buffer receiving the data read from the stream.</param>
		/// <param name="offset">The offset where the data starts in the buffer.</param>
		/// <param name="count">The amount of valid data in the buffer.</param>
		protected virtual void OnReadingFromStream(byte[] buffer, int offset, int count)
		{
			// A single args object is reused for every event of this stream. Its buffer is the
			// caller's array itself, and it is cleared once the handlers return, so handlers must
			// copy any data they want to keep.
			if (ReadingFromStream != null)
            {
                m_notifyStreamArgs.SetBuffer(buffer, offset, count);
				ReadingFromStream(this, m_notifyStreamArgs);
                m_notifyStreamArgs.ResetBuffer();
            }
		}

		/// <summary>
		/// Raises the <see cref="WritingToStream"/> event for inheriting classes.
		/// </summary>
		/// <param name="buffer">The buffer containing the data being written.</param>
		/// <param name="offset">The offset where the data starts in the buffer.</param>
		/// <param name="count">The amount of valid data in the buffer.</param>
		protected virtual void OnWritingToStream(byte[] buffer, int offset, int count)
		{
			if (WritingToStream != null)
            {
                m_notifyStreamArgs.SetBuffer(buffer, offset, count);
                WritingToStream(this, m_notifyStreamArgs);
                m_notifyStreamArgs.ResetBuffer();
            }
		}

		/// <summary>
		/// Raises the <see cref="ClosingStream"/> event for inheriting classes.
		/// </summary>
		protected virtual void OnClosingStream()
		{
			if (ClosingStream != null)
				ClosingStream(this, m_notifyStreamArgs);
		}

		#endregion
	}

	#endregion
	#region NotifyStreamArgs Class

	internal class NotifyStreamArgs : EventArgs
	{
		#region Fields

		private object m_userData;

		#endregion
		#region Constructors

		public NotifyStreamArgs(object userData)
		{
			m_userData = userData;
		}

		#endregion
		#region Attributes

		/// <summary>
		/// Gets or sets the stream's user data object.
		/// </summary>
		public object UserData
		{
			get { return m_userData; }
			set { m_userData = value; }
		}

		#endregion
	}

	#endregion
	#region DataNotifyStreamArgs Class

	/// <summary>
	/// Provides information when handling the <see cref="NotifyStream.ReadingFromStream">ReadingFromStream</see>
	/// and <see cref="NotifyStream.WritingToStream">WritingToStream</see> events.
	/// </summary>
	internal class DataNotifyStreamArgs : NotifyStreamArgs
	{
		#region Fields

		private byte[] m_buffer;
		private int m_offset;
		private int m_count;

		#endregion
		#region Constructors

		public DataNotifyStreamArgs(object userData) : base(userData)
		{
		}

		#endregion
		#region Attributes

		/// <summary>
		/// Gets the buffer containing the data read from or being written to the stream.
		/// </summary>
		public byte[] Buffer
		{
			get { return m_buffer; }
		}

		/// <summary>
		/// Gets the offset from the beginning of the buffer
		/// where the valid data in the buffer starts.
		/// </summary>
		public int Offset
		{
			get { return m_offset; }
		}

		/// <summary>
		/// Gets the amount of valid data in the buffer.
		/// </summary>
		public int Count
		{
			get { return m_count; }
		}

		#endregion
		#region Implementation

		internal void SetBuffer(byte[] buffer, int offset, int count)
		{
			m_buffer = buffer;
			m_offset = offset;
			m_count = count;
		}

        /// <summary>
        /// Drops the reference to the caller's buffer, so the args object does not hold it between
        /// events.
        /// </summary>
        internal void ResetBuffer()
        {
			m_buffer = null;
			m_offset = 0;
			m_count = 0;
        }

		#endregion
	}

	#endregion
}

namespace WelmeVio.Data.Utils.Streams
{
	internal delegate void ReadingFromStreamEventHandler(object sender, DataNotifyStreamArgs e);

	internal delegate void WritingToStreamEventHandler(object sender, DataNotifyStreamArgs e);

	internal delegate void ClosingStreamEventHandler2(object sender, NotifyStreamArgs e);
}
