/*
 * Holds the transfer settings for one FtpEngine and turns a connected SecureSocket into the stream
 * a transfer should read or write. The four setters accept only named members of their enums.
 * RepresentationType starts as Binary, and the other three settings start at their enum's default
 * value. GetStream stacks layers over the socket: first a SecureNetworkStream, then an optional
 * CombinedStream carrying a starting buffer, then an FtpAsciiDataStream when the representation is
 * Ascii. Close only drops the engine reference.
 */
using System;
using System.IO;
using WelmeVio.Data.Utils.Security.Ssl;
using WelmeVio.Data.Legacy.Utils.Streams;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Other supplemental types relevant to FTP.
	/// </summary>
	internal class FtpDataFormat
	{
		#region Constructor
		//---------------------------------------------------------------------
		/// <summary>
		/// Initializes the data format class.
		/// </summary>
		//---------------------------------------------------------------------
		public FtpDataFormat(FtpEngine engine)
		{
			// The engine is required here, and Engine returns it non-null until Close is called.
			if(engine == null)
				throw new ArgumentNullException("engine");

			m_engine = engine;
		}
		#endregion
		#region Properties
		//---------------------------------------------------------------------
		/// <summary>
		/// Gets the engine assoicated with the data format.
		/// </summary>
		//---------------------------------------------------------------------
		public FtpEngine			Engine { get { return m_engine; } }

		//---------------------------------------------------------------------
		/// <summary>
		/// The encoding format.
		/// </summary>
		//---------------------------------------------------------------------
		public WelmeVio.Data.Legacy.Ftp.RepresentationType RepresentationType
		{
			get { return m_representationType; }
			set 
			{ 
				// Enum.IsDefined rejects integers cast to the enum that match no named member, so
				// (RepresentationType)99 throws and the field keeps its old value.
				if(!Enum.IsDefined(typeof(WelmeVio.Data.Legacy.Ftp.RepresentationType), value))
					throw new ArgumentException("Invalid encoding format.", "RepresentationType");

				m_representationType = value; 
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// The encoding format option.
		/// </summary>
		//---------------------------------------------------------------------
		public RepresentationTypeOption RepresentationTypeOption
		{
			get { return m_encodingOption; }
			set 
			{ 
				// Same check as RepresentationType. An undefined option throws ArgumentException
				// and leaves the stored option unchanged.
				if(!Enum.IsDefined(typeof(RepresentationTypeOption), value))
					throw new ArgumentException("Invalid encoding format option.", "RepresentationTypeOption");

				m_encodingOption = value; 
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// The structure type option.
		/// </summary>
		//---------------------------------------------------------------------
		public StructureType StructureType
		{
			get { return m_structureType; }
			set 
			{ 
				// An undefined structure value throws before anything is stored.
				if(!Enum.IsDefined(typeof(StructureType), value))
					throw new ArgumentException("Invalid structure type.", "StructureType");

				m_structureType = value; 
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// The transfer mode option.
		/// </summary>
		//---------------------------------------------------------------------
		public TransferMode TransferMode
		{
			get { return m_transferMode; }
			set 
			{ 
				// An undefined transfer mode throws before anything is stored.
				if(!Enum.IsDefined(typeof(TransferMode), value))
					throw new ArgumentException("Invalid transfer mode.", "TransferMode");

				m_transferMode = value; 
			}
		}
		#endregion
		#region Methods
		//---------------------------------------------------------------------
		/// <summary>
		/// Gets the expected stream based on the data format.
		/// </summary>
		//---------------------------------------------------------------------
		public Stream GetStream(SecureSocket socket)
		{
			// Passes null, so no starting buffer is layered in and the result wraps the socket
			// alone.
			return GetStream(socket, null);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Gets the expected stream based on the data format.
		/// </summary>
		//---------------------------------------------------------------------
		public Stream GetStream(SecureSocket socket, byte[] startingBuffer)
		{
			if(socket == null)
				throw new ArgumentNullException("socket");

			// The socket stream is the bottom layer, so the ASCII layer, when added, reads through
			// the starting buffer's CombinedStream rather than straight from the socket.
			// PassiveFtpDataChannel passes the bytes returned by the proxy handshake as that
			// buffer.
			Stream stream = new SecureNetworkStream(socket, true);
			if(startingBuffer != null)
				stream = new CombinedStream(startingBuffer, stream);

			if(RepresentationType == WelmeVio.Data.Legacy.Ftp.RepresentationType.Ascii)
				return new FtpAsciiDataStream(stream);

            // Binary returns the stacked stream unchanged. Any other named representation passes
            // the setter but reaches the throw below.
            if (RepresentationType == WelmeVio.Data.Legacy.Ftp.RepresentationType.Binary)
                return stream;

			throw new FtpInternalException("This encoding format is not supported.");
		}
		#endregion
		#region Internal Methods
		//---------------------------------------------------------------------
		/// <summary>
		/// Used for internal purposes.
		/// </summary>
		//---------------------------------------------------------------------
		public void Close()
		{
			// Clears only the engine link. Engine returns null afterwards, and the format settings
			// stay as they were.
			m_engine = null;
		}
		#endregion
		#region Variables
		private FtpEngine			m_engine;
		/// <summary>
		/// Binary is the default, so GetStream adds no ASCII layer unless the representation is
		/// changed.
		/// </summary>
		private WelmeVio.Data.Legacy.Ftp.RepresentationType			m_representationType = WelmeVio.Data.Legacy.Ftp.RepresentationType.Binary;
		private RepresentationTypeOption	m_encodingOption;
		private StructureType			m_structureType;
		private TransferMode			m_transferMode;
		#endregion
	}
}
