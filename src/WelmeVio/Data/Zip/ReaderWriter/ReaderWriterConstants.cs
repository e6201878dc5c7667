using System;

namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// Contains constants to make reading and writing Zip files easier.
	/// </summary>
	/// <remarks>For more information see <a href="http://www.pkware.com/appnote.html">the official ZIP file specification.</a> </remarks>
	internal class ReaderWriterConstants
	{
		/// <summary>
		/// Marks Zip files entry headers to indicate central file header. 
		/// </summary>
		public const UInt32 CentralSignature = 0x02014B50;

		/// <summary>
		/// Marks Zip files entry headers to indicateds local file header. 
		/// </summary>
		public const UInt32 LocalSignature = 0x04034b50;

		/// <summary>
		/// Marks Zip files entry headers to indicateds descriptor header. 
		/// </summary>
		public const UInt32 DescriptorSignature = 0x08074B50;

		/// <summary>
		/// Marks Zip files entry headers to indicated zip64 end of central dir.
		/// </summary>
		public const UInt32 Zip64EndHeaderSignature = 0x06064B50;

		/// <summary>
		/// Marks Zip files entry headers to indicated zip64 end of central dir locator.
		/// </summary>
		public const UInt32 Zip64EndHeaderLocatorSignature = 0x07064B50;

		/// <summary>
		/// Marks Zip files entry headers to indicated end of central dir.
		/// </summary>
		public const UInt32 EndHeaderSignature = 0x06054B50;

		/// <summary>
		/// The AES extra header signature.
		/// </summary>
		public const UInt16 AesExtraHeaderSignature = 0x9901;

		/// <summary>
		/// The vendor version (used in AES extra header).
		/// </summary>
		public const Int16 AesVendorVersion = 0x02;

		/// <summary>
		/// The vendor ID (used in the AES extra header).
		/// </summary>
		public const Int16 AesVendorID = 0x4541;

		/// <summary>
		/// The zip64 extra header signature.
		/// </summary>
		public const Int16 Zip64ExtraHeaderSignature = 0x0001;
	}
}
