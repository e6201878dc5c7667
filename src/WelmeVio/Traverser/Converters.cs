/*
 * Converts between 64-bit values and their 32-bit halves, and turns Windows FILETIME tick counts
 * into DateTime values. Signed halves are packed through an explicit-layout overlay that accounts
 * for byte order. The FILETIME helpers call one another down to DateTime.FromFileTimeUtc and fall
 * back to a caller-chosen default when the tick count is out of range.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Traverser {
	public static class Converters {
		/// <summary>
		/// Every field starts at byte 0 or 4, so writing one view and reading another reinterprets
		/// the same eight bytes; on little-endian machines offset 0 holds the low half.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		[CoverageExclude]
		private struct LongConverter {
			[FieldOffset(0)]
			public Int64 longVal;
			[FieldOffset(0)]
			public UInt64 ulongVal;
			[FieldOffset(0)]
			public Int32 firstInt;
			[FieldOffset(4)]
			public Int32 secondInt;
			[FieldOffset(0)]
			public UInt32 firstUInt;
			[FieldOffset(4)]
			public UInt32 secondUInt;

			/// <summary>
			/// Puts lo in the low-order half on either byte order, so lo's bits are copied without
			/// sign extension.
			/// </summary>
			public LongConverter (Int32 lo, Int32 hi) : this()
			{
				if (BitConverter.IsLittleEndian) {
					firstInt = lo;
					secondInt = hi;
				}
				else {
					firstInt = hi;
					secondInt = lo;
				}
			}

			public LongConverter (UInt64 n) : this()
			{
				ulongVal = n;
			}
		}

		public static UInt64 UintsToUlong (UInt32 lo, UInt32 hi)
		{
			// Arithmetic packing: hi = 1, lo = 2 gives 4294967298.
			return ((UInt64)hi << 32) + lo;
		}

		public static void UlongToUints (UInt64 n, out UInt32 lo, out UInt32 hi)
		{
			LongConverter converter = new LongConverter(n);
			if (BitConverter.IsLittleEndian) {
				lo = converter.firstUInt;
				hi = converter.secondUInt;
			}
			else {
				hi = converter.firstUInt;
				lo = converter.secondUInt;
			}
		}

		/// <summary>
		/// Example: lo = -1, hi = 0 yields 4294967295, because lo's bits fill the low half
		/// unchanged.
		/// </summary>
		public static Int64 IntsToLong (Int32 lo, Int32 hi)
		{
			return new LongConverter(lo, hi).longVal;
		}

		public static DateTime FileTimeToDateTime (Int64 fileTime, DateTime defaultTimeUtc)
		{
			try {
				// FromFileTimeUtc throws ArgumentOutOfRangeException for negative or too-large
				// tick counts, and that exception selects the default.
				return DateTime.FromFileTimeUtc(fileTime);
			}
			catch (ArgumentOutOfRangeException) {
				return defaultTimeUtc;
			}
		}

		public static DateTime FileTimeToDateTime (System.Runtime.InteropServices.ComTypes.FILETIME fileTime, DateTime defaultTimeUtc)
		{
			return FileTimeToDateTime(IntsToLong(fileTime.dwLowDateTime, fileTime.dwHighDateTime), defaultTimeUtc);
		}

		public static DateTime FileCreationTimeToDateTime (System.Runtime.InteropServices.ComTypes.FILETIME fileTime)
		{
			return FileTimeToDateTime(fileTime, DateTimeEx.UtcMinFileTime);
		}

		public static DateTime FileLastWriteTimeToDateTime (System.Runtime.InteropServices.ComTypes.FILETIME fileTime)
		{
			return FileTimeToDateTime(fileTime, DateTimeEx.UtcNow);
		}

		public static DateTime FromFileTime (Int64 fileTime, DateTime defaultTimeUtc)
		{
			return FileTimeToDateTime(fileTime, defaultTimeUtc).ToLocalTime();
		}


		public static DateTime FromFileCreationTime (Int64 fileTime)
		{
			return FromFileTime(fileTime, DateTimeEx.UtcMinFileTime);
		}

		public static DateTime FromFileLastWriteTime (Int64 fileTime)
		{
			return FromFileTime(fileTime, DateTimeEx.UtcNow);
		}
	}
}
