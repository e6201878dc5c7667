/*
 * Abstract Stream base that forwards every read, write, seek, length and capability member to a
 * wrapped inner stream. Each override first calls CheckIfDisposed, so any use after Close throws
 * ObjectDisposedException. Close and the finalizer both go through Dispose. Close passes true,
 * which closes the inner stream, and then suppresses finalization. The finalizer passes false and
 * only drops the reference.
 */
using System;
using System.IO;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Provides an abstract class for the data stream.
	/// </summary>
	internal abstract class FtpDataStream : Stream
	{
		#region Constructors
		public FtpDataStream(Stream innerStream)
		{
			if(innerStream == null)
				throw new ArgumentNullException("innerStream");

			m_innerStream = innerStream;
		}

		/// <summary>
		/// Being private, this constructor cannot be reached by derived classes, so they must
		/// supply an inner stream through the constructor above.
		/// </summary>
		private FtpDataStream()
		{
		}

		/// <summary>
		/// Runs only when Close was never called. With disposing false, the inner stream is not
		/// closed here.
		/// </summary>
		~FtpDataStream()
		{
			Dispose(false);
		}
		#endregion
		#region Overrides
		//---------------------------------------------------------------------
		/// <summary>
		/// returns true if the stream can be read.
		/// </summary>
		//---------------------------------------------------------------------
		public override bool CanRead	
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanRead;
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// returns true if the stream can be seek.
		/// </summary>
		//---------------------------------------------------------------------
		public override bool CanSeek
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanSeek;
			}
		}
  
		//---------------------------------------------------------------------
		/// <summary>
		/// returns true if the stream can be written.
		/// </summary>
		//---------------------------------------------------------------------
		public override bool CanWrite
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.CanWrite;
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// returns the length of the stream.
		/// </summary>
		//---------------------------------------------------------------------
		public override long Length
		{
			get
			{
				CheckIfDisposed();
				return m_innerStream.Length;
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// The current position in the stream to read or write.
		/// </summary>
		//---------------------------------------------------------------------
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

		#region Methods
		public override void Flush()
		{
			CheckIfDisposed();
			m_innerStream.Flush();
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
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
			return m_innerStream.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckIfDisposed();
			m_innerStream.Write(buffer, offset, count);
		}

		public override int ReadByte()
		{
			CheckIfDisposed();
			return m_innerStream.ReadByte();
		}

		public override void WriteByte(byte value)
		{
			CheckIfDisposed();
			m_innerStream.WriteByte(value);
		}

		/// <summary>
		/// Stream.Dispose() calls Close, so a using block also ends up here, and later finalization
		/// is cancelled.
		/// </summary>
		public override void Close()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if(!m_disposed)
			{
				// Flush runs before m_disposed is set, so its disposal check still passes. Any
				// exception it throws, for example from a broken connection, is swallowed so the
				// inner stream still gets closed.
				try { Flush(); } catch { }

				if(disposing)
					m_innerStream.Close();

				// Once this runs, later Dispose or Close calls do nothing, and every member throws
				// through CheckIfDisposed.
				m_innerStream = null;
				m_disposed = true;
			}
		}
		#endregion
		#endregion

		#region Members
		private void CheckIfDisposed()
		{
			// The object name in the exception is the fixed text shown, whatever the derived type
			// is.
			if(m_disposed)
				throw new ObjectDisposedException("TransientStream", "Cannot access a stream once it has been closed.");
		}

		#endregion
		#region Variables
		private bool m_disposed = false;
		private System.IO.Stream m_innerStream;
		#endregion
	}
}
