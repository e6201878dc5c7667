/*
 * Types for calling the Windows file and tape APIs: CreateFile dispositions and access and share
 * flags with their Win32 values, tape prepare and erase operations, drive and media parameter
 * structs, and a small error code enum.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.Tape {
	internal enum CreationDisposition:uint {
		New=1,
		CreateAlways=2,
		OpenExisting=3,
		OpenAlways=4,
		TruncateExisting=5
	}

	[Flags]
	internal enum FileAccessMode:uint {
		GenericRead=0x80000000,
		GenericWrite=0x40000000,
		GenericExecute=0x20000000,
		GenericAll=0x10000000
	}

	[Flags]
	internal enum FileShareMode:uint {
		None=0x0,
		Read=0x00000001,
		Write=0x00000002,
		Delete=0x00000004
	}

	internal enum PrepareTapeOperation:uint {
		TapeLoad=0,
		TapeUnload=1,
		TapeTension=2,
		TapeLock=3,
		TapeUnlock=4,
		TapeFormat=5
	}

	/// <summary>
	/// Field order and sizes follow the native tape structure through the struct's default
	/// sequential layout; reordering fields or widening a byte would misplace the data passed to
	/// the driver.
	/// </summary>
	public struct SetTapeDriveParameters {
		public byte ECC;
		public byte Compression;
		public byte DataPadding;
		public byte ReportSetmarks;
		public UInt32 EOTWarningZoneSize;
	}

	internal enum TapeEraseOperation:uint {
		TapeEraseShort=0,
		TapeEraseLong=1
	}
		
	public struct TapeParameters {
		public UInt64 Capacity;
		public UInt64 Remaining;
		public UInt32 BlockSize;
		public UInt32 PartitionCount;
		public byte WriteProtected;
	}
		
	public struct TapeSetMediaParameters {
		public UInt32 BlockSize;
	}
	
	internal enum WinError {
		ERROR_SUCCESS=0,
		INVALID_HANDLE_VALUE=6
	}
}
