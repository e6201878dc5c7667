namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// Where a ZipReader stands in the zip stream it reads through once.
	/// </summary>
	internal enum ZipReaderState
	{
		INTIALIZE_ZIP_READER,
		READ_LOCAL_HEADER,
		READING_DATA,
		READ_DATA_DESCRIPTOR,
		READ_CENTRAL_HEADER
	}

	/// <summary>
	/// Where a ZipWriter stands in the zip stream it writes once.
	/// </summary>
	internal enum ZipWriterState
	{
		WRITE_LOCAL_HEADER,
		WRITE_DATA,
		WRITE_DATA_DESCRIPTOR,
		WRITE_CENTRAL_DIRECTORY
	}

	/// <summary>
	/// The headers a zip stream holds, told apart by their signatures.
	/// </summary>
	internal enum ZipSignatureType
	{
		LocalHeader,
		CentralHeader,
		DataDescriptor
	}
}

namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// The signatures the ZipWriter writes (values of ReaderWriterConstants).
	/// </summary>
	internal enum ZipSignature : uint
	{
		LocalHeader = ReaderWriterConstants.LocalSignature,
		CentralHeader = ReaderWriterConstants.CentralSignature,
		DataDescriptor = ReaderWriterConstants.DescriptorSignature,
		Zip64EndHeader = ReaderWriterConstants.Zip64EndHeaderSignature,
		Zip64EndHeaderLocator = ReaderWriterConstants.Zip64EndHeaderLocatorSignature,
		EndHeader = ReaderWriterConstants.EndHeaderSignature,
		WinZipAesVendorID = (uint)ReaderWriterConstants.AesVendorID
	}

	/// <summary>
	/// The ids of the extra fields the ZipWriter writes.
	/// </summary>
	internal enum ZipHeaderId : ushort
	{
		Zip64 = (ushort)ReaderWriterConstants.Zip64ExtraHeaderSignature,
		WinZipAes = ReaderWriterConstants.AesExtraHeaderSignature
	}

	/// <summary>
	/// The version of the WinZip AES extra field (AE-2 keeps no CRC).
	/// </summary>
	internal enum ZipAESVersion : ushort
	{
		VERSION_1 = 1,
		VERSION_2 = (ushort)ReaderWriterConstants.AesVendorVersion
	}

	/// <summary>
	/// The key size ids of the WinZip AES extra field.
	/// </summary>
	internal static class EncryptionStream
	{
		public const int KEY_SIZE_128_ID = 1;
		public const int KEY_SIZE_192_ID = 2;
		public const int KEY_SIZE_256_ID = 3;
	}
}
