using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>
	/// Represents a stream class for reading and writing data over FTP.
	/// </summary>
	internal class FtpStream: Stream
    {
		private bool m_disposed = false;
		private FtpConnection m_connection;
		private string m_folder = String.Empty;
		private string m_name = String.Empty;
		private FtpFile m_sourceFile;
		private RepresentationType m_representationType = RepresentationType.Binary;
		private Stream m_innerStream;
		/// <summary>
		/// Int64.MinValue means the size was never asked for; -1 means it was asked for and no item
		/// info came back.
		/// </summary>
		private long m_length = Int64.MinValue;
		private long m_position;
	
		/// <summary>
		/// Initializes a new instance of the <see cref="FtpStream"/> class.
		/// </summary>
		/// <param name="connection">The FTP connection to use for reading the file.</param>
		/// <param name="representationType">The representation type to use when reading the file.</param>
		/// <param name="workingFolder">The FTP folder where the file is stored.</param>
		/// <param name="name">The name of the file to be downloaded.</param>
		/// <param name="sourceFile">The original FTP file object for this stream.</param>
		public FtpStream(FtpConnection connection, RepresentationType representationType,
			string workingFolder, string name, FtpFile sourceFile)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (!Enum.IsDefined(typeof(RepresentationType), representationType))
            {
                throw new ArgumentException("Invalid enumeration value.", "representationType");
            }

            if (workingFolder == null)
            {
                throw new ArgumentNullException("workingFolder");
            }

            if (workingFolder.Length == 0)
            {
                throw new ArgumentException("The workingFolder cannot be empty.", "workingFolder");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException("The name cannot be empty.", "name");
            }

			if (sourceFile == null)
			{
				throw new ArgumentNullException("sourceFile");
			}

            m_connection = connection;
            m_representationType = representationType;
            m_folder = workingFolder;
            m_name = name;
			m_sourceFile = sourceFile;

            // The download is opened right away, so failures in opening it surface from the
            // constructor rather than on the first Read.
            UpdateStream();
        }

        #region [Instance Properties]

        /// <summary>
        /// Returns a value indicating whether this stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return (true);
            }
        }

        /// <summary>
        /// Returns a value indicating whether this stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                // Seeking is not directly supported but
                // it can be emulated.
				return (this.UpdateLength() != -1L);
            }
        }

        /// <summary>
        /// Returns a value indicating whether this stream supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return (false);
            }
        }

        /// <summary>
        /// Returns the size of the file to be downloaded.
        /// </summary>
        public override long Length
        {
            get
            {
                this.CheckIfDisposed();
				// Returns -1 when no size is available for the file, instead of throwing.
				return (this.UpdateLength());
            }
        }

		/// <summary>
		/// Returns or sets the current position of the file pointer.
		/// </summary>
		public override long Position
        {
			get
			{
                this.CheckIfDisposed();
				return (m_position);
			}
			set
			{
				// This goes through Seek, so setting it throws NotSupportedException when the size
				// is unknown, and values outside 0..Length are clamped.
				this.Seek(value, SeekOrigin.Begin);
			}
        }

		/// <summary>
		/// Sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A value between 0 and <see cref="Length"/>.</param>
		/// <param name="origin">One of <b>SeekOrigin</b> values.</param>
		/// <returns>
		/// The new position within the stream.
		/// </returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
            this.CheckIfDisposed();

			long length = this.UpdateLength();

			if (length == -1L)
			{
				throw new NotSupportedException("This Stream does not support seeking.");
			}

			switch (origin)
			{
				case SeekOrigin.Current:
					offset += m_position;
					break;
				case SeekOrigin.End:
					offset = length + offset;
					break;
			}

			// Out-of-range targets are clamped, not rejected: with a length of 5000, Seek(-200,
			// SeekOrigin.Begin) lands on 0 and Seek(100, SeekOrigin.End) lands on 5000.
			if (offset < 0)
			{
				offset = 0;
			}
			else if (offset > length)
			{
				offset = length;
			}

			if (m_innerStream != null)
			{
				// Example: at position 1000, a seek to 4800 reads and discards 3800 bytes from the
				// open download, while a seek to 40000 or back to 500 closes it instead. The 32768
				// cap also keeps the Convert.ToInt32 below in range.
				if ((offset >= m_position) && ((offset - m_position) <= 32768L))
				{
					// If the seek request refers to a position that is
					// after the current position and within 32 kb, then
					// the best approach is to continue reading from the
					// current position up to the point where the seek
					// request was issued.
					int bytesToDiscard = Convert.ToInt32(offset - m_position);

					if (bytesToDiscard > 0)
					{
						byte[] buffer = new byte[bytesToDiscard];

						while (bytesToDiscard > 0)
						{
							int count = m_innerStream.Read(buffer, 0, bytesToDiscard);

							if (count == 0)
							{
								// This should not happen unless the server
								// returns a size higher that it actually is.
								offset -= bytesToDiscard;

								// Closing raises ClosingStream, which hands the client back to the
								// connection; the next Read reopens the download at the reduced
								// offset.
								m_innerStream.Close();
								m_innerStream = null;
								break;
							}

							bytesToDiscard -= count;
						}
					}
				}
				else
				{
					// The inner stream cannot continue seeking from
					// the current position, so we'll close it and it
					// will be re-opened the next time we need it.
					m_innerStream.Close();
					m_innerStream = null;
				}
			}

			// No request is sent here; if the inner stream was closed, the next Read resumes the
			// download from this position.
			m_position = offset;

			return (offset);
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public override void SetLength(long value)
		{
			throw new NotSupportedException("This Stream does not support writing.");
		}

		#endregion

		#region [Instance Methods]

		/// <summary>
		/// Not supported.
		/// </summary>
		public override void Flush()
		{
			// Nothing is buffered for writing, so this only rejects use after disposal.
			this.CheckIfDisposed();
		}

		/// <summary>
		/// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			this.CheckIfDisposed();

			// Make sure that we open the input stream.
			Stream stream = this.UpdateStream();
			// This may return fewer bytes than asked for; the position advances by the actual
			// count, and a return of 0 at the end of the file leaves it unchanged.
			int countRead = stream.Read(buffer, offset, count);

			m_position += countRead;

			return (countRead);
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("This Stream does not support writing.");
		}

		/// <summary>
		/// The size is looked up at most once per stream; later calls return the cached value.
		/// </summary>
		private long UpdateLength()
		{
			if (m_length == Int64.MinValue)
			{
				FtpItemInfo itemInfo = m_connection.GetItemInfo(m_folder, m_name);

				if (itemInfo == null)
				{
					// We'll set a negative value to signal that the
					// length was actually requested but is unavailable.
					m_length = -1L;
				}
				else
				{
					m_length = itemInfo.Size;
				}
			}

			return (m_length);
		}
	
		/// <summary>
		/// Returns the open download, opening one first if needed. Position zero starts a plain
		/// download; any other position asks for a resume there, which is how seeks outside the 32
		/// KB window are served.
		/// </summary>
		private Stream UpdateStream()
		{
			if (m_innerStream == null)
			{
				// If no file is currently being read, then we need
				// to download a new file or resume downloading from
				// the last position.
				this.UpdateLength();
				AsyncFtpClient client = null;

				try
				{
					client = m_connection.AcquireConnection(m_folder);

					client.RepresentationType = m_representationType;

					Stream stream = null;

					if (m_position == 0L)
					{
						stream = client.GetDownloadStream(m_name);
					}
					else
					{
						stream = client.GetDownloadStream(m_name, m_position);
					}

					// The client travels as the NotifyStream's user data so OnReadStreamClosed can
					// return it to the connection when the stream closes.
					m_innerStream = new NotifyStream(stream, client);
					((NotifyStream) m_innerStream).ClosingStream += new ClosingStreamEventHandler(OnReadStreamClosed);
				}
				catch (FtpIOException except)
				{
					// The client is released before rethrowing; errors from the release are
					// swallowed so the opening error is the one reported.
					if (client != null)
					{
						try
						{
							m_connection.ReleaseConnection(client);
						}
						catch {}
					}

					// FTP I/O failures become FileSystemIOException and any other failure becomes
					// FileSystemException, both carrying the source file.
					throw new FileSystemIOException("An error occurred while opening a file for reading.", m_sourceFile, except);
				}
				catch (Exception except)
				{
					if (client != null)
					{
						try
						{
							m_connection.ReleaseConnection(client);
						}
						catch {}
					}

					throw new FileSystemException("An error occurred while opening a file for reading.", m_sourceFile, except);
				}
			}

			return (m_innerStream);
		}

		/// <summary>
		/// Runs when an inner stream closes, from Seek or Dispose, and returns its client to the
		/// connection; release errors are ignored.
		/// </summary>
		private void OnReadStreamClosed(object sender, NotifyStreamArgs e)
		{
			NotifyStream stream = sender as NotifyStream;
			stream.ClosingStream -= new ClosingStreamEventHandler(OnReadStreamClosed);

            AsyncFtpClient client = e.UserData as AsyncFtpClient;
            
            if (client != null)
			{
			    try
			    {
					m_connection.ReleaseConnection(client);
			    }
			    catch {}
			}
		}

		#endregion

		#region [IDispose Interface]

		/// <summary>
		/// Closes the current stream and releases any resources associated with the current stream.
		/// </summary>
		public override void Close()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Finalizes the current <see cref="FtpStream"/> instance.
		/// </summary>
		~FtpStream()
		{
			// The finalizer path leaves the inner stream alone, so its client goes back to the
			// connection only through Close or Dispose.
			this.Dispose(false);
		}
	
		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="FtpStream"/>
		/// and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><i>true</i>  to release both managed and
		/// unmanaged resources; <i>false</i>  to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (m_innerStream != null)
					{
						m_innerStream.Close();
					}
				}

				m_innerStream = null;
				m_disposed = true;
			}
		}

		private void CheckIfDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("FtpStream", "Cannot access a stream once it has been closed.");
			}
		}

		#endregion
	}
}
