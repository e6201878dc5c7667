using System;

using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Contains info about a file in a zip file.
	/// </summary>
	public class QuickZipItem : AbstractQuickActionItem
	{
        /// <summary>
        /// The base constructor runs before this null check.
        /// </summary>
        internal QuickZipItem( ZippedFile zippedFile ) : base( zippedFile )
        {
            if ( zippedFile == null )
            {
                throw new ArgumentNullException( "zippedFile" );
            }
        }

        /// <summary>
        /// The compressed size.
        /// </summary>
        public long CompressedSize
        {
            get
            {
                return ( ( ZippedFile )m_abstractFile ).CompressedSize;
            }
        }

        /// <summary>
        /// The compression ratio.
        /// </summary>
        public byte CompressionRatio
        {
            get
            {
                // Files that are empty or did not shrink report a ratio of 0, which also keeps the
                // division by Size and the result within 0 to 100.
                if ( Size == 0 || CompressedSize >= Size ) 
                {
                    return 0;
                }

                // Saved space as a whole percent, rounded down; for example a size of 1000
                // compressed to 250 gives (750 * 100) / 1000 = 75.
                return checked( (byte) ( ( Size - CompressedSize ) * 100 / Size ) );
            }
        }

        /// <summary>
        /// The entry's crc32.
        /// </summary>
        public int Crc32
        {
            get
            {
                return ( ( ZippedFile )m_abstractFile ).Crc32;
            }
        }

        /// <summary>
        /// Gets a value indicating the compression method used by the entry.
        /// </summary>
        public CompressionMethod CompressionMethod
        {
            get
            {
                return ( ( ZippedFile )m_abstractFile ).CompressionMethod;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file is encrypted.
        /// </summary>
        public bool Encrypted
        {
            get
            {
                return ( ( ZippedFile )m_abstractFile ).Encrypted;
            }
        }

        /// <summary>
        /// Gets a value indicating the encryption method used to encrypt the file.
        /// </summary>
        public EncryptionMethod EncryptionMethod
        {
            get
            {
                return ( ( ZippedFile ) m_abstractFile ).EncryptionMethod;
            }
        }

        /// <summary>
        /// Gets a value indicating the strength of the encryption (if enabled) for the file.
        /// </summary>
        public int EncryptionStrength
        {
            get
            {
                return ( ( ZippedFile ) m_abstractFile ).EncryptionStrength;
            }
        }

        /// <summary>
        /// Gets the comment assigned to the file.
        /// </summary>
        public string Comment
        {
            get
            {
                return ( ( ZippedFile ) m_abstractFile ).Comment;
            }
        }
	}
}
