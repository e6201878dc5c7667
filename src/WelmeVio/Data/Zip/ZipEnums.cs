using System;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// How a zip item is encrypted: traditional PKZip encryption or WinZip AES.
	/// </summary>
	public enum EncryptionMethod
	{
		Compatible = 0,
		WinZipAes = 1
	}

	/// <summary>
	/// How the parts of a split zip file are named.
	/// </summary>
	public enum SplitNameFormat
	{
		None = 0,
		PkZip = 1,
		WinZip = 2,
		XceedZipActiveX = 3
	}

	/// <summary>
	/// Why a new disk or part of a spanned or split zip file is needed.
	/// </summary>
	public enum DiskRequiredReason
	{
		Reading = 0,
		Updating = 1,
		SplitSizeReached = 2,
		DiskFull = 3,
		Deleting = 4
	}

	/// <summary>
	/// What a DiskRequired handler answers.
	/// </summary>
	public enum DiskRequiredAction
	{
		Continue = 0,
		Retry = 1,
		Fail = 2,
		Abort = 3,
		Cancel = 4
	}

	/// <summary>
	/// The extra headers a zip file writes with its items.
	/// </summary>
	[Flags]
	public enum ExtraHeaders
	{
		None = 0,
		FileTimes = 1,
		Unicode = 2,
		ExtendedTimeStamp = 4
	}

	/// <summary>
	/// The compression method field of the zip headers.
	/// </summary>
	internal enum ZipCompressionMethod : ushort
	{
		Stored = 0,
		Deflated = 8,
		Deflated64 = 9,
		BZip2 = 12,
		BWT = 21,
		PPMd = 98,
		Unknown = 0xFFFF
	}

	/// <summary>
	/// The "version made by" and "version needed" fields of the zip headers.
	/// </summary>
	internal enum ZipVersionField : ushort
	{
		VerRecent = 20,
		VerDeflate64 = 21,
		VerZip64 = 45,
		VerBZip2 = 46
	}

	/// <summary>
	/// The general purpose bit flags of the zip headers.
	/// </summary>
	[Flags]
	internal enum ZipGeneralBitFlags : ushort
	{
		Encrypted = 0x0001,
		NormalCompLevel = 0x0000,
		MaxCompLevel = 0x0002,
		LowCompLevel = 0x0004,
		LowestCompLevel = 0x0006,
		DescriptorHeader = 0x0008
	}

	/// <summary>
	/// The internal file attributes of the zip central header.
	/// </summary>
	[Flags]
	internal enum ZipInternalFlags : ushort
	{
		TextFile = 0x0001
	}

	/// <summary>
	/// The DOS attributes kept in the external attributes of the zip central header.
	/// </summary>
	[Flags]
	internal enum ZipDOSAttributes : uint
	{
		ReadOnly = 0x01,
		Hidden = 0x02,
		System = 0x04,
		Directory = 0x10,
		Archive = 0x20,
		Normal = 0x80,
		Compressed = 0x800
	}
}
