using System;

namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// Contains a filename and compression level for the ZipReader and ZipWriter.
	/// </summary>	
	public class ZipItemLocalHeader
	{
		private Compression.CompressionMethod m_compressionMethod = Data.Compression.CompressionMethod.Deflated64;
		private Compression.CompressionLevel m_compressionLevel = Data.Compression.CompressionLevel.Normal;
		private string m_encryptionPassword;
		private EncryptionMethod m_encryptionMethod = WelmeVio.Data.Zip.EncryptionMethod.Compatible;
		private string m_fileName;

		/// <summary>
		/// Initializes a new instance of the zip compression item. This info is later passed to the Zip Writer or Reader.
		/// </summary>
		public ZipItemLocalHeader(string fileName) : this(fileName, Data.Compression.CompressionMethod.Deflated, Data.Compression.CompressionLevel.Normal)
		{}

		/// <summary>
		/// Initializes a new instance of the zip compression item. This info is later passed to the Zip Writer or Reader.
		/// </summary>
		/// <param name="fileName">The internal name of the file.</param>
		/// <param name="compressionMethod">The method to use in compressing this stream.</param>
		/// <param name="compressionLevel">The level of compression to use.</param>
		public ZipItemLocalHeader(string fileName, Data.Compression.CompressionMethod compressionMethod, Data.Compression.CompressionLevel compressionLevel) : this(fileName,compressionMethod,compressionLevel,WelmeVio.Data.Zip.EncryptionMethod.Compatible,string.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the zip compression item. This info is later passed to the Zip Writer or Reader.
		/// </summary>
		/// <param name="fileName">The internal name of the file.</param>
		/// <param name="compressionMethod">The method to use in compressing this stream.</param>
		/// <param name="compressionLevel">The level of compression to use.</param>
		/// <param name="encryptionMethod">The method to encrypt the file.</param>
		/// <param name="encryptionPassword">The password of the encrypted file.</param>
		public ZipItemLocalHeader(string fileName, Data.Compression.CompressionMethod compressionMethod, Data.Compression.CompressionLevel compressionLevel, EncryptionMethod encryptionMethod, string encryptionPassword) 
		{
			// Every name gets a single leading separator, but unlike FixFilename '/' is not
			// converted and an existing leading separator is not prefixed with a dot.
			if(fileName.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
			{
				fileName = System.IO.Path.DirectorySeparatorChar+fileName;
			}
			m_fileName = fileName;
			// Stored and None are refused only here; the property setters and the
			// ReaderWriterItemInfo constructor still accept them.
			if(compressionMethod == Data.Compression.CompressionMethod.Stored)
			{
				throw new NotSupportedException("Compression method Stored is not supported by Real-Time Zip.");
			}
			if(compressionLevel == Data.Compression.CompressionLevel.None)
			{
				throw new NotSupportedException("Compression level None is not supported by Real-Time Zip.");
			}
			m_compressionMethod = compressionMethod;
			m_compressionLevel = compressionLevel;
			m_encryptionMethod = encryptionMethod;
			m_encryptionPassword = encryptionPassword;
		}

		/// <summary>
		/// Creates a ZipItemLocalHeader based on ReaderWriterItemInfo.
		/// </summary>
		/// <param name="streamingInfo"></param>
		internal ZipItemLocalHeader(ReaderWriterItemInfo streamingInfo)
		{
			m_fileName = streamingInfo.FileName;
			// This value is always overwritten by the flag switch below, which derives the level
			// from the same bits.
			m_compressionLevel = streamingInfo.CompressionLevel;
			switch(streamingInfo.CompressionMethod)
			{
				case ZipCompressionMethod.BWT:
					m_compressionMethod = Compression.CompressionMethod.BWT;
					break;
				case ZipCompressionMethod.BZip2:
					m_compressionMethod = Compression.CompressionMethod.BZip2;
					break;
                case ZipCompressionMethod.Deflated:
                    m_compressionMethod = Compression.CompressionMethod.Deflated;
                    break;
				case ZipCompressionMethod.Stored:
					m_compressionMethod = Compression.CompressionMethod.Stored;
					break;
				case ZipCompressionMethod.PPMd:
					m_compressionMethod = Compression.CompressionMethod.PPMd;
					break;
				// Method values not listed here, including Deflated64, make the header
				// unconstructible and abort reading of the item.
				default:
					throw new ZipReaderException("CompressionMethod "+streamingInfo.CompressionMethod+" not supported by ZipReader.");
			}
			switch(streamingInfo.GeneralBitFlags & ZipGeneralBitFlags.LowestCompLevel)
			{
				case ZipGeneralBitFlags.LowestCompLevel:
					m_compressionLevel = Compression.CompressionLevel.Lowest;
					break;
				// Low and Lowest bits both map to Lowest, matching
				// ReaderWriterItemInfo.CompressionLevel.
				case ZipGeneralBitFlags.LowCompLevel:
					m_compressionLevel = Compression.CompressionLevel.Lowest;
					break;
				case ZipGeneralBitFlags.MaxCompLevel:
					m_compressionLevel = Compression.CompressionLevel.Highest;
					break;
				default:
					if(m_compressionMethod == Compression.CompressionMethod.Stored)
					{
						m_compressionLevel = Compression.CompressionLevel.None;
					}
					else
					{
						m_compressionLevel = Compression.CompressionLevel.Normal;
					}
					break;							
			}
            // The password is not copied and stays null; the reader must supply it separately.
            m_encryptionMethod = streamingInfo.EncryptionMethod;
		}

		/// <summary>
		/// The compression method to be used.
		/// </summary>
		public WelmeVio.Data.Compression.CompressionMethod CompressionMethod
		{
			get {return m_compressionMethod;}
			set {m_compressionMethod = value;}
		}

		/// <summary>
		/// The compression level to be used.
		/// </summary>
		public WelmeVio.Data.Compression.CompressionLevel CompressionLevel
		{
			get {return m_compressionLevel;}
			set {m_compressionLevel = value;}
		}

		/// <summary>
		/// Get/Sets the password for this file.
		/// Only read for ZipReader. Only set for ZipWriter.
		/// </summary>
		public string EncryptionPassword
		{
			get {return m_encryptionPassword;}
			set {m_encryptionPassword = value;}
		}

        /// <summary>
        /// The method used to encrypt this file.
        /// </summary>
        public EncryptionMethod EncryptionMethod
        {
            get {return m_encryptionMethod;}
            set {m_encryptionMethod = value;}
        }

		/// <summary>
		/// The internal filename of this item.
		/// </summary>
		public string FileName
		{
			get {return m_fileName;}
			set {m_fileName = value;}
		}

		/// <summary>
		/// True if this file is a folder. False otherwise.
		/// </summary>
		public bool IsFolder
		{
			// A folder is recognised only by a trailing directory separator; names ending in '/'
			// are not treated as folders.
			get {return m_fileName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString());}
		}

		/// <returns>String representation of the zip item.</returns>
		public override string ToString()
		{
			return FileName;
		}
	}
}
