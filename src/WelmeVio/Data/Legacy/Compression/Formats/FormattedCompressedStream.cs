using System;
using System.IO;

using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Streams;

namespace WelmeVio.Data.Legacy.Compression.Formats
{
	/// <summary>
	/// Creates a compressed stream in a custom format.
	/// </summary>
	public abstract class FormattedCompressedStream: Stream
	{
		#region Private Variables

		/// <summary>
		/// Each instance works in one direction only. The first Read or Write fixes it, and any
		/// later call in the other direction throws InvalidOperationException.
		/// </summary>
		private	bool	m_disposed = false;
		private	bool	m_firstRead = true;
		private	bool	m_firstWrite = true;

		/// <summary>
		/// The header stream wraps the caller's stream and carries the header and footer bytes.
		/// m_innerStream stays null until the header has been handled, and then holds the chain
		/// that moves the data.
		/// </summary>
		private	HeaderFooterStream	m_headerFooterStream;
		private	Stream				m_innerStream;
		
		#endregion

		#region Abstract Protected Methods

		/// <summary>
		/// Reads a header in a format-specific way.
		/// </summary>
		/// <param name="stream">The stream from which to read the header.</param>
		/// <returns>A newly created Stream that transforms the actual compressed data of the stream.</returns>
		protected abstract Stream ReadHeader( Stream stream );

		/// <summary>
		/// Writes a header based on the FormattedCompressedStream's configuration in a format-specific way.
		/// </summary>
		/// <param name="stream">The stream to which the header will be written.</param>
		/// <returns>A newly created Stream that will transform the actual compressed data for the stream.</returns>
		protected abstract Stream WriteHeader( Stream stream );


		/// <summary>
		/// Reads a footer and does any processing necessary based on the data in the footer.
		/// </summary>
		/// <param name="stream">The stream from which the footer will be read.</param>
		protected abstract void ReadFooter( Stream stream );

		/// <summary>
		/// Writes any format-specific footer information to the stream, and does any other processing final processing.
		/// </summary>
		/// <param name="stream">The stream to which the footer will be written.</param>
		protected abstract void WriteFooter( Stream stream );
		
		#endregion

		#region Constructors

		internal FormattedCompressedStream( Stream inner )
		{
			if( inner == null )
			{
				throw new ArgumentNullException( "inner" );
			}

			this.m_headerFooterStream = new HeaderFooterStream( inner );

			// For a read-only inner stream the header is read here, inside the base constructor.
			// The derived class's field initializers have already run at this point, but nothing
			// its constructor body assigns has.
			if( inner.CanRead && !inner.CanWrite )
			{
				this.CheckReadHeader();
			}
		}
		
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether the stream supports reading.
		/// </summary>
		public override bool CanRead
		{
			get
			{
				// Until the header is handled there is no data chain, so these capability
				// properties report the wrapping header stream instead.
				this.CheckIfDisposed();

				if( this.m_innerStream != null )
				{
					return this.m_innerStream.CanRead;
				}

				return this.m_headerFooterStream.CanRead;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the stream supports seeking.
		/// </summary>
		public override bool CanSeek
		{
			get
			{
				this.CheckIfDisposed();

				if( this.m_innerStream != null )
				{
					return this.m_innerStream.CanSeek;
				}

				return this.m_headerFooterStream.CanSeek;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the stream supports writing.
		/// </summary>
		public override bool CanWrite
		{
			get
			{
				this.CheckIfDisposed();
								
				if( this.m_innerStream != null )
				{
					return this.m_innerStream.CanWrite;
				}

				return this.m_headerFooterStream.CanWrite;
			}
		}
		
		/// <summary>
		/// Gets the length of the stream in bytes.
		/// </summary>
		public override long Length
		{
			get
			{
				this.CheckIfDisposed();

				if( this.m_innerStream != null )
				{
					return this.m_innerStream.Length;
				}

				return this.m_headerFooterStream.Length;
			}
		}

		/// <summary>
		/// Gets or sets the location in the current stream.
		/// </summary>
		public override long Position
		{
			get
			{
				this.CheckIfDisposed();

				if( this.m_innerStream != null )
				{
					return this.m_innerStream.Position;
				}

				return this.m_headerFooterStream.Position;
			}
			set
			{
				this.CheckIfDisposed();
				this.m_innerStream.Position = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not the inner stream should be closed when closing this stream.
		/// </summary>
		public bool Transient
		{
			get
			{
				this.CheckIfDisposed();
				return this.m_headerFooterStream.Transient;
			}
			set
			{
				this.CheckIfDisposed();
				this.m_headerFooterStream.Transient = value;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Clears all buffers for this stream and causes any buffered data to be written to the underlying device.
		/// </summary>
		public override void Flush()
		{
			this.CheckIfDisposed();

			if( this.m_innerStream != null )
			{
				this.m_innerStream.Flush();
			}
		}

		/// <summary>
		/// Sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A byte offset relative to the origin parameter.</param>
		/// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
		/// <returns>The new position within the current stream.</returns>
		public override long Seek( long offset, SeekOrigin origin )
		{
			this.CheckIfDisposed();

			// Before the first read or write there is no data chain, so Seek changes nothing and
			// reports 0.
			if( this.m_innerStream != null )
			{
				return this.m_innerStream.Seek( offset, origin );
			}

			return 0;
		}

		/// <summary>
		/// Sets the length of the current stream.
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes.</param>
		public override void SetLength( long value )
		{
			this.CheckIfDisposed();

			if( this.m_innerStream != null )
			{
				this.m_innerStream.SetLength( value );
			}
		}

		/// <summary>
		/// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
		public override int Read( byte[] buffer, int offset, int count )
		{
			this.CheckIfDisposed();
			this.CheckReadHeader();

			int bytesRead = this.m_innerStream.Read( buffer, offset, count );

			// A zero return marks the end of the data. The derived class checks its footer at this
			// point, against state built from every byte already read.
			if( bytesRead == 0 )
			{
				this.ReadFooter( this.m_headerFooterStream );
			}

			return bytesRead;
		}

		/// <summary>
		/// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		public override void Write( byte[] buffer, int offset, int count )
		{
			this.CheckIfDisposed();
			this.CheckWriteHeader();

			this.m_innerStream.Write( buffer, offset, count );
		}
		#endregion	

		internal Stream InnerStream
		{
			get
			{
				return this.m_innerStream;
			}
		}

		internal int FooterSize
		{
			get
			{
				return this.m_headerFooterStream.ReservedFooter;
			}
		}

		/// <summary>
		/// The footer size is set by ReadHeader only after a non-empty header. The derived
		/// ReadFooter checks only when this size is above zero.
		/// </summary>
		internal void SetReservedFooter( int reservedFooterSize )
		{
			this.m_headerFooterStream.ReservedFooter = reservedFooterSize;
		}

		internal int GetFooter( byte[] buffer, int index )
		{
			return this.m_headerFooterStream.GetFooter( buffer, index );
		}

		/// <summary>
		/// ReadHeader runs only on the first call; later calls just confirm that a data chain
		/// exists. Both flags start true and each direction clears its own, so calling this after
		/// any write throws.
		/// </summary>
		internal void CheckReadHeader()
		{
			if( this.m_firstWrite == false )
			{
				throw new InvalidOperationException( "An attempt was made to both read and write on a FormattedCompressedStream." );
			}

			if( this.m_firstRead == true )
			{
				this.m_firstRead = false;
				this.m_innerStream = this.ReadHeader( this.m_headerFooterStream );
			}
			
			// If ReadHeader returned null, every later Read fails here, not just the first one.
			if( this.m_innerStream == null )
			{
				throw new NullReferenceException( "The compressed stream was not provided by the formatted stream." );
			}
		}

		internal void CheckWriteHeader()
		{
			if( this.m_firstRead == false )
			{
				throw new InvalidOperationException( "An attempt was made to both read and write on a FormattedCompressedStream." );
			}

			if( this.m_firstWrite == true )
			{
				this.m_firstWrite = false;
				this.m_innerStream = this.WriteHeader( this.m_headerFooterStream );
			}
			
			if( this.m_innerStream == null )
			{
				throw new NullReferenceException( "The compressed stream was not provided by the formatted stream." );
			}
		}


		/// <summary>
		/// The finalizer path only drops references. Nothing is closed and no footer is written, so
		/// written output is complete only after Dispose or Close.
		/// </summary>
		~FormattedCompressedStream()
		{
			this.Dispose( false );	
		}

		protected override void Dispose( bool disposing )
		{
			if( this.m_disposed == false )
			{
				if( disposing == true )
				{
					//Dispose managed resources if calling from Dispose(), not from the finalizer
					if( this.m_innerStream != null )
					{
						// The data chain is closed before the footer is written, so the footer
						// lands after everything the chain still emits when it closes.
						this.m_innerStream.Close();
					}

					try
					{
						// Only a stream that was written to gets a footer. A stream used for
						// reading, or never used, writes nothing here.
						if( this.m_firstWrite == false )
						{
							this.WriteFooter( this.m_headerFooterStream );
						}
					}
					finally
					{
						// This runs even if WriteFooter throws, so the header stream is always
						// closed.
						this.m_headerFooterStream.Close();
					}
				}
				
				this.m_innerStream = null;
				this.m_headerFooterStream = null;

				this.m_disposed = true;
			}
		}

		private void CheckIfDisposed()
		{
			if( this.m_disposed == true )
			{
				throw new ObjectDisposedException( "FormattedCompressedStream", "Cannot access a stream once it has been closed." );
			}		
		}
	}
}
