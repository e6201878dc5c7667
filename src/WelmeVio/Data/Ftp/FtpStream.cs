using System;
using System.IO;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Represents a Stream for accessing a remote file on an FTP server.
	/// </summary>
	internal class FtpStream : Stream
	{
		bool m_disposed;
		FtpConnection m_connection;
		FtpFile m_sourceFile;
		Stream m_innerStream;
		long m_position;

		string m_folder = string.Empty;
		string m_name = string.Empty;
		RepresentationType m_representationType = RepresentationType.Binary;
		/// <summary>
		/// long.MinValue means the size has not been asked for yet. -1 means the item lookup
		/// returned null, which also makes CanSeek false.
		/// </summary>
		long m_length = long.MinValue;

		/// <summary>
		/// Creates a new FtpStream instance.
		/// </summary>
		/// <param name="connection">The FTP connection to use for file transfer.</param>
		/// <param name="representationType">One of the RepresentationType enumeration values.</param>
		/// <param name="workingFolder">The working folder for the remote file.</param>
		/// <param name="name">The name of the remote file.</param>
		/// <param name="sourceFile">The source file for this stream.</param>
		[CLSCompliant(false)]
		public FtpStream(FtpConnection connection, RepresentationType representationType, string workingFolder, string name, FtpFile sourceFile)
		{
			if(connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if(!Enum.IsDefined(typeof(RepresentationType), representationType))
			{
				throw new ArgumentException("Invalid enumeration value.", "representationType");
			}
			if(workingFolder == null)
			{
				throw new ArgumentNullException("workingFolder");
			}
			if(workingFolder.Length == 0)
			{
				throw new ArgumentException("The workingFolder cannot be empty.", "workingFolder");
			}
			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException("The name cannot be empty.", "name");
			}
			if(sourceFile == null)
			{
				throw new ArgumentNullException("sourceFile");
			}

			m_connection = connection;
			m_representationType = representationType;
			m_folder = workingFolder;
			m_name = name;
			m_sourceFile = sourceFile;

			// Opening the transfer here makes an unreachable or unreadable file fail in the
			// constructor, as a FileSystemException, rather than on the first Read.
			UpdateStream();
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
		/// </summary>
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
		/// </summary>
		public override bool CanSeek
		{
			get
			{
				// The first call here queries the server. The result is cached for the life of the
				// stream.
				return (this.UpdateLength() != -1);
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
		/// </summary>
		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets the length in bytes of the stream.
		/// </summary>
		public override long Length
		{
			get
			{
				this.CheckIfDisposed();
				return this.UpdateLength();
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets or sets the position within the current stream.
		/// </summary>
		[CLSCompliant(false)]
		public override long Position
		{
			get
			{
				this.CheckIfDisposed();
				return m_position;
			}
			set
			{
				Seek(value, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// When overridden in a derived class, sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A byte offset relative to the origin parameter. Cannot be negative.</param>
		/// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
		[CLSCompliant(false)]
		public override long Seek(long offset, SeekOrigin origin)
		{
			this.CheckIfDisposed();

			long length = this.UpdateLength();
			if(length == -1)
			{
				throw new NotSupportedException("This Stream does not support seeking.");
			}

			switch(origin)
			{
				case SeekOrigin.Current:
					offset += m_position;
					break;
				case SeekOrigin.End:
					offset = length + offset;
					break;
			}
			// The target is clamped rather than rejected. With length 1000, Seek(-50, End) gives
			// 950, Seek(200, End) gives 1000, and any negative result gives 0.
			if(offset < 0)
			{
				offset = 0;
			}
			else if(offset > length)
			{
				offset = length;
			}
			if(m_innerStream != null)
			{
				// A forward skip of up to 32768 bytes reads and discards data from the open
				// transfer. For example, from 1000 to 5000 it discards 4000 bytes. A backward or
				// longer jump closes the transfer, and the next Read reopens it at m_position.
				if(offset >= m_position && offset - m_position <= 32768)
				{
					int seekLength = (int)(offset - m_position);
					if(seekLength > 0)
					{
						byte[] seekBuffer = new byte[seekLength];
						while(seekLength > 0)
						{
							int bytesRead = m_innerStream.Read(seekBuffer, 0, seekLength);
							if(bytesRead == 0)
							{
								// The stream prematurely closed. Reset and reopen if possible.
								offset = offset - seekLength;
								m_innerStream.Close();
								m_innerStream = null;
								break;
							}
							seekLength = seekLength - bytesRead;
						}
					}
				}
				else
				{
					m_innerStream.Close();
					m_innerStream = null;
				}
			}
			m_position = offset;

			return offset;
		}

		/// <summary>
		/// When overridden in a derived class, sets the length of the current stream.
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes.</param>
		public override void SetLength(long value)
		{
			throw new NotSupportedException("This Stream does not support writing.");
		}

		/// <summary>
		/// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
		/// </summary>
		public override void Flush()
		{
			CheckIfDisposed();
		}

		/// <summary>
		/// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into the buffer. This is either the number of bytes requested, or zero if the end of the stream has been reached.</returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			this.CheckIfDisposed();

			Stream stream = UpdateStream();
			int bytesRead = stream.Read(buffer, offset, count);
			// Only the bytes actually returned advance the position, because a reopened transfer
			// restarts at m_position.
			m_position = m_position + bytesRead;
			return bytesRead;
		}

		/// <summary>
		/// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("This Stream does not support writing.");
		}

		/// <summary>
		/// The size is fetched at most once per stream. Later changes on the server are not seen.
		/// </summary>
		long UpdateLength()
		{
			if(m_length == long.MinValue)
			{
				FtpItemInfo info = m_connection.GetItemInfo(m_folder, m_name);
				if(info == null)
				{
					m_length = -1;
				}
				else
				{
					m_length = info.Size;
				}
			}
			return m_length;
		}

		/// <summary>
		/// Opens the transfer lazily. Position 0 uses a plain download, and any other position uses
		/// a restart at m_position. The client travels with the NotifyStream so that closing the
		/// stream returns it to the connection.
		/// </summary>
		Stream UpdateStream()
		{
			if(m_innerStream == null)
			{
				this.UpdateLength();

				AsyncFtpClient client = null;
				Stream s = null;
				try
				{
					client = m_connection.AcquireConnection(m_folder);
					client.RepresentationType = m_representationType;
					if(m_position == 0)
					{
						s = client.GetDownloadStream(m_name);
					}
					else
					{
						s = client.GetDownloadStream(m_name, m_position);
					}
					NotifyStream ns = new NotifyStream(s, client);
					ns.ClosingStream += new ClosingStreamEventHandler2(OnReadStreamClosed);
					m_innerStream = ns;
				}
				catch(FtpIOException fioe)
				{
					// The client is released before rethrowing so the acquired connection is not
					// held. Release errors are swallowed so the open failure stays the reported
					// cause.
					if(client != null)
					{
						try
						{
							m_connection.ReleaseConnection(client);
						}
						catch
						{
						}
					}

					throw new FileSystemIOException("An error occurred while opening a file for reading.", m_sourceFile, fioe);
				}
				catch(Exception ex)
				{
					if(client != null)
					{
						try
						{
							m_connection.ReleaseConnection(client);
						}
						catch
						{
						}
					}

					throw new FileSystemException("An error occurred while opening a file for reading.", m_sourceFile, ex);
				}
			}

			return m_innerStream;
		}

		void OnReadStreamClosed(object sender, NotifyStreamArgs e)
		{
			NotifyStream s = sender as NotifyStream;
			// Unhooking first ensures each inner stream releases its client only once.
			s.ClosingStream -= new ClosingStreamEventHandler2(OnReadStreamClosed);
			AsyncFtpClient client = e.UserData as AsyncFtpClient;
			if(client != null)
			{
				try
				{
					m_connection.ReleaseConnection(client);
				}
				catch
				{
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the resources used by the object.
		/// </summary>
		~FtpStream() 
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Releases the resources used by the Stream.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!m_disposed)
			{
				// On the finalizer path the inner stream is not closed, since it may already be
				// finalized. Only the reference is dropped.
				if(disposing)
				{
					// get rid of managed resources
					if(m_innerStream != null)
					{
						m_innerStream.Close();
					}
				}
				// get rid of unmanaged resources
				m_innerStream = null;

				m_disposed = true;
			}
		}

		void CheckIfDisposed()
		{
			if(m_disposed)
			{
				throw new ObjectDisposedException("FtpStream", "Cannot access a stream once it has been closed.");
			}
		}
		#endregion
	}
}
