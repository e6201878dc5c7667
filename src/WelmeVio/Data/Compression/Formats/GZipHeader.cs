using System;

namespace WelmeVio.Data.Compression.Formats
{
	/// <summary>
	/// Gets and sets header settings used by a GZipCompressedStream.
	/// </summary>
	public class GZipHeader
	{
		private bool m_isTextFile = false;
		private bool m_hasHeaderChecksum = false;
		/// <summary>
		/// Taken when the header object is created, not when data is written.
		/// </summary>
		private DateTime m_lastWriteDateTime = DateTime.Now;
		/// <summary>
		/// Null is never stored. Constructors and setters turn null into an empty array or string,
		/// which WriteHeader depends on when it reads Length.
		/// </summary>
		private byte[] m_extraHeader = new byte[0];
		private string m_fileName = string.Empty;
		private string m_comment = string.Empty;

		/// <summary>
		/// This flag is one-way: Lock sets it and nothing clears it. Once it is set, every setter
		/// throws InvalidOperationException.
		/// </summary>
		private	bool m_lock = false;

		/// <summary>
		/// Creates a GZipHeader object with default settings.
		/// </summary>
		public GZipHeader()
		{
		}

		/// <summary>
		/// Creates a GZipHeader with provided parameters.
		/// </summary>
		/// <param name="isTextFile">Whether or not the stream represents a textfile.</param>
		/// <param name="hasHeaderChecksum">Whether or not the header has a header checksum.</param>
		/// <param name="lastWriteDateTime">The last write date and time which will be stored with the header.</param>
		/// <param name="extraHeader">Any extra items to store with the header.</param>
		/// <param name="fileName">The name of the file which is being compressed with the stream.</param>
		/// <param name="comment">A comment to store with the header.</param>
		public GZipHeader( bool isTextFile,
			bool hasHeaderChecksum,
			DateTime lastWriteDateTime,
			byte[] extraHeader,
			string fileName,
			string comment )
		{
			// When called from the copy constructor, the template's ExtraHeader array is passed on
			// as is, so both headers share one array. A copy of a locked header starts unlocked.
			this.m_isTextFile = isTextFile;
			this.m_hasHeaderChecksum = hasHeaderChecksum;
			this.m_lastWriteDateTime = lastWriteDateTime;

			if( extraHeader != null )
				this.m_extraHeader = extraHeader;

			if( fileName != null )
				this.m_fileName = fileName;

			if( comment != null )
				this.m_comment = comment;
		}

		/// <summary>
		/// Creates a GZipHeader from another GZipHeader.
		/// </summary>
		/// <param name="template">The GZipHeader to copy header settings from.</param>
		public GZipHeader( GZipHeader template ):this( template.IsTextFile, 
			template.HasHeaderChecksum, 
			template.LastWriteDateTime,
			template.ExtraHeader,
			template.FileName,
			template.Comment )
		{
		}


		/// <summary>
		/// Gets or sets a value indicating whether the compressed stream represents a text file.
		/// </summary>
		public bool IsTextFile
		{
			get
			{
				return this.m_isTextFile;
			}
			set
			{
				this.CheckIfLocked();

				// Only the flag bit depends on this value; the data is compressed the same way
				// either way.
				this.m_isTextFile = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the header has a checksum.
		/// </summary>
		public bool HasHeaderChecksum
		{
			get
			{
				return this.m_hasHeaderChecksum;
			}
			set
			{
				this.CheckIfLocked();

				// When true, a 2-byte header CRC is written, and it is checked when reading.
				this.m_hasHeaderChecksum = value;	
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the last written date time value to store with the header.
		/// 
		/// Note: On some platforms, this value may restricted to numbers greater than zero.
		/// For example, the native Windows API restricts this value to having a signed 32-bit representation. 
		/// </summary>
		public DateTime LastWriteDateTime
		{
			get
			{
				return this.m_lastWriteDateTime;
			}
			set
			{
				this.CheckIfLocked();

				// The stream stores whole seconds since 1970 in 32 bits. Fractions of a second are
				// lost, and only values from 1970 to early 2106 survive a write and read.
				this.m_lastWriteDateTime = value;	
			}
		}

		/// <summary>
		/// Gets or sets any extra data to store with the header.
		/// </summary>
		public byte[] ExtraHeader
		{
			get
			{
				return this.m_extraHeader;
			}
			set
			{
				this.CheckIfLocked();
				
				if( value == null )
				{
					this.m_extraHeader = new byte[0];
				}
				else
				{
					this.m_extraHeader = value;	
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the file that is associated with the stream.
		/// </summary>
		public string FileName
		{
			get
			{
				return this.m_fileName;
			}
			set
			{
				this.CheckIfLocked();
				
				if( value == null )
				{
					this.m_fileName = string.Empty;
				}
				else
				{
					this.m_fileName = value;	
				}
			}
		}

		/// <summary>
		/// Gets or sets a comment to be stored with the GZipCompressedStream.
		/// </summary>
		public string Comment 
		{
			get
			{
				return this.m_comment;
			}
			set
			{
				this.CheckIfLocked();
				
				if( value == null )
				{
					this.m_comment = string.Empty;
				}
				else
				{
					this.m_comment = value;	
				}
			}
		}

		/// <summary>
		/// Locks the GZipHeader object so that it cannot be modified once data is written to the GZipCompressedStream.
		/// This assures that the values in the header are what were written to the file during the compression operation.
		/// </summary>
		internal void Lock()
		{
			// Called by GZipCompressedStream after the header has been read or written.
			this.m_lock = true;
		}

		private void CheckIfLocked()
		{
			if( this.m_lock == true )
			{
				throw new InvalidOperationException( "An attempt was made to modify the header. Once data is written to the GZipCompressedStream, the header cannot be modified." );
			}
		}
	}
}
