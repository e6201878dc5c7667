using System;

namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// Events for the raw zip reader.
	/// </summary>
	public class ZipReaderByteProgressionEventArgs : EventArgs
	{
		private long m_bytesProcessed;
		private long m_uncompressedSize;
		private ZipItemLocalHeader m_zipItemLocalHeader;

		/// <summary>
		/// Creates byte progression event args for zip reader.
		/// </summary>
		/// <param name="zipItemLocalHeader"></param>
		/// <param name="bytesProcessed"></param>
		public ZipReaderByteProgressionEventArgs(ZipItemLocalHeader zipItemLocalHeader, long bytesProcessed) : this(zipItemLocalHeader,bytesProcessed,-1)
		{
		}

		/// <summary>
		/// Creates byte progression event args for zip reader.
		/// </summary>
		/// <param name="zipItemLocalHeader"></param>
		/// <param name="bytesProcessed"></param>
		/// <param name="totalBytesCount"></param>
		public ZipReaderByteProgressionEventArgs(ZipItemLocalHeader zipItemLocalHeader, long bytesProcessed, long totalBytesCount) 
		{
			m_bytesProcessed = bytesProcessed;
			// A total of -1 means the size is unknown and makes Percent return -1; a total of 0
			// also makes Percent return -1.
			m_uncompressedSize = totalBytesCount;
			m_zipItemLocalHeader = zipItemLocalHeader;
		}

		/// <summary>
		/// The total bytes processed.
		/// </summary>
		public long BytesProcessed
		{
			get {return m_bytesProcessed;}
		}

		/// <summary>
		/// The size of the original file.
		/// </summary>
		public long UncompressedSize
		{
			get {return m_uncompressedSize;}
		}

		/// <summary>
		/// Gets the progress as a percentage.
		/// </summary>
		public short Percent
		{
			get
			{
				// -1 is the marker set by the two-argument constructor when the total size is
				// unknown, and a total of 0 gives no ratio, so no percentage can be computed.
				if(m_uncompressedSize == -1 || m_uncompressedSize == 0)
				{
					return -1;
				}
				else
				{
					// The checked byte cast throws OverflowException once the ratio passes 255,
					// e.g. 3000 bytes processed of 1000 gives 300; values 0 to 100 pass unchanged.
					return checked((byte)((m_bytesProcessed*100)/m_uncompressedSize)); 
				}
			}
		}

		/// <summary>
		/// The item that is currently being read.
		/// </summary>
		public ZipItemLocalHeader ZipItemLocalHeader
		{
			get
			{
				// Fails on access rather than at construction, so args built with a null header
				// only throw when a handler reads the item.
				if(m_zipItemLocalHeader == null)
				{
					throw new NullReferenceException("ZipItemLocalHeader is null.");
				}
				return m_zipItemLocalHeader;
			}
		}
	}

	/// <summary>
	/// A zip password has been denied. 
	/// Event Args used to show if this should be aborted or to supply a new password 
	/// if this is wrong.
	/// </summary>
	public class ZipReaderInvalidPasswordEventArgs : EventArgs
	{
		private ZipItemLocalHeader m_zipItemLocalHeader;
		private string m_newPassword;
		private bool m_abort;

		/// <summary>
		/// Creates a new instance of ZipReaderInvalidPasswordEventArgs.
		/// </summary>
		/// <param name="zipItemLocalHeader">The current password is in the supplied localHeader.</param>
		public ZipReaderInvalidPasswordEventArgs(ZipItemLocalHeader zipItemLocalHeader)
		{
			m_zipItemLocalHeader = zipItemLocalHeader;
			// Starts empty rather than null, so a handler that sets nothing leaves an empty
			// NewPassword the reader can tell apart from a supplied one.
			m_newPassword = string.Empty;
		}

		/// <summary>
		/// The zipItemLocalHeader with the incorrect password.
		/// </summary>
		public ZipItemLocalHeader ZipItemLocalHeader
		{
			get
			{
				if(m_zipItemLocalHeader == null)
				{
					throw new NullReferenceException("ZipItemLocalHeader is null.");
				}
				return m_zipItemLocalHeader;
			}
		}

		/// <summary>
		/// Set to true if you would like the ZipReader to abort the current item.
		/// </summary>
		public bool Abort
		{
			get {return m_abort;}
			set {m_abort = value;}
		}

		/// <summary>
		/// Gets/Sets the new password that ZipReader should try.
		/// Note that setting this value will clear the current LocalHeader's
		/// password and any old passwords that have been cached for future
		/// rereading of the current file.
		/// </summary>
		public string NewPassword
		{	
			get {return m_newPassword;}
			set 
			{
				// Null and empty are rejected, so a handler can only replace the password with a
				// non-empty string; to give up it must set Abort instead.
				if(value == null || value == string.Empty)
				{
					throw new ArgumentException("New password can't be null or empty.");
				}
                else
                {
                    m_newPassword = value;
                }
			}
		}

		/// <summary>
		/// Gets the old password from the ZipReaderCurrentItem.
		/// </summary>
		public string OldPassword
		{
			get
			{
				// Reads straight from the header, so this throws NullReferenceException if the
				// args were built with a null header, unlike ZipItemLocalHeader which throws with
				// a message.
				return m_zipItemLocalHeader.EncryptionPassword;		
			}
		}
	}

	/// <summary>
	/// Events for the zip writer.
	/// </summary>
	public class ZipWriterByteProgressionEventArgs : EventArgs
	{
		private long m_bytesProcessed;
		private ZipItemLocalHeader m_zipItemLocalHeader;

		/// <summary>
		/// Creates byte progression event args for zip writer.
		/// </summary>
		/// <param name="zipItemLocalHeader"></param>
		/// <param name="bytesProcessed"></param>
		public ZipWriterByteProgressionEventArgs(ZipItemLocalHeader zipItemLocalHeader, long bytesProcessed) 
		{
			m_bytesProcessed = bytesProcessed;
			m_zipItemLocalHeader = zipItemLocalHeader;
		}

		/// <summary>
		/// The total bytes processed.
		/// </summary>
		public long BytesProcessed
		{
			get {return m_bytesProcessed;}
		}

		/// <summary>
		/// The item that is currently being written.
		/// </summary>
		public ZipItemLocalHeader ZipItemLocalHeader
		{
			get
			{
				if(m_zipItemLocalHeader == null)
				{
					throw new NullReferenceException("ZipItemLocalHeader is null.");
				}
				return m_zipItemLocalHeader;
			}
		}
	}

	#region Exceptions
	/// <summary>
	/// An error occured in ZipReader.
	/// </summary>
	public class ZipReaderException : Exception
	{
		private Exception m_innerException;
		private string m_message;

		/// <summary>
		/// Creates a new ZipReaderException.
		/// </summary>
		/// <param name="message">Error message.</param>
		public ZipReaderException(string message) : this(message,null)
		{}

		/// <summary>
		/// Creates a new ZipReaderException.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="innerException">ZipReaderException innerException.</param>
		public ZipReaderException(string message, Exception innerException) : base(message,innerException)
		{
			// A null message is stored as an empty string, while the base Exception still receives
			// the original value.
			if(message == null)
			{
				m_message = string.Empty;
			}
			else
			{
				m_message = message;
			}
			m_innerException = innerException;
		}
	}

	/// <summary>
	/// An error occured in ZipWriter.
	/// </summary>
	public class ZipWriterException : Exception
	{
		private Exception m_innerException;
		private string m_message;

		/// <summary>
		/// Creates a new ZipWriterException.
		/// </summary>
		/// <param name="message">Error message.</param>
		public ZipWriterException(string message) :this(message,null) 
		{}

		/// <summary>
		/// Creates a new ZipWriterException.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="innerException">ZipWriterException innerException.</param>
		public ZipWriterException(string message, Exception innerException) : base(message,innerException)
		{
			if(message == null)
			{
				m_message = string.Empty;
			}
			else
			{
				m_message = message;
			}
			m_innerException = innerException;
		}
	}
	#endregion
}
