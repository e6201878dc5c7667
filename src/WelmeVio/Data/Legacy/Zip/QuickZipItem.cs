/*
 * Read-only view of a ZippedFile, exposing its name, attributes, dates, sizes, CRC, compression,
 * encryption and comment.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
    public class QuickZipItem
	{
		private ZippedFile m_zippedFile;

		public string Name => m_zippedFile.Name;

		public string FullName => m_zippedFile.FullName;

		public System.IO.FileAttributes Attributes => m_zippedFile.Attributes;

		public DateTime LastWriteDateTime => m_zippedFile.LastWriteDateTime;

		public DateTime LastAccessDateTime => m_zippedFile.LastAccessDateTime;

		public DateTime CreationDateTime => m_zippedFile.CreationDateTime;

		public long Size => m_zippedFile.Size;

		public long CompressedSize => m_zippedFile.CompressedSize;

		public byte CompressionRatio
		{
			get
			{
				// Whole percent of space saved, truncated: Size 200 and CompressedSize 50 give 150
				// * 100 / 200 = 75. Empty entries and entries that did not shrink give 0.
				if (Size == 0L || CompressedSize >= Size)
				{
					return 0;
				}
				return checked((byte)((Size - CompressedSize) * 100 / Size));
			}
		}

		public int Crc32 => m_zippedFile.Crc32;

		public CompressionMethod CompressionMethod => m_zippedFile.CompressionMethod;

		public bool Encrypted => m_zippedFile.Encrypted;

		public EncryptionMethod EncryptionMethod => m_zippedFile.EncryptionMethod;

		public int EncryptionStrength => m_zippedFile.EncryptionStrength;

		public string Comment => m_zippedFile.Comment;

		internal QuickZipItem(ZippedFile zippedFile)
		{
			// A null ZippedFile is rejected here because every property reads through it.
			if (zippedFile == null)
			{
				throw new ArgumentNullException("zippedFile");
			}
			m_zippedFile = zippedFile;
		}
	}
}
