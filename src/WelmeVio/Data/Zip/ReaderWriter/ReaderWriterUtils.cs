using System;

namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// Contains some helper methods for reading/writing Zip files.
	/// </summary>
	internal class ReaderWriterUtils
	{
		/// <summary>
		/// Converts a file name (Files/image.jpeg) to an internal filename
		/// that uses the directory separator and starts with it (\Files\image.jpeg).
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string FixFilename(string filename)
		{
			//
			// We convert all / to the directory separator and add a leading separator.
			// If the first char is already a separator then we add a leading separator and a . in front of it.
			//
			// The counterpart to this method is UnfixFilename.
			//
			filename = filename.Replace('/', System.IO.Path.DirectorySeparatorChar);

			// A name that already starts with a separator gets a separator and a dot in front,
			// e.g. "/a.txt" becomes "\.\a.txt" on Windows, so the leading separator survives
			// UnfixFilename.
			if(filename.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				return System.IO.Path.DirectorySeparatorChar+"."+filename;
			}
			// Example on Windows: "Files/image.jpeg" becomes "\Files\image.jpeg".
			return System.IO.Path.DirectorySeparatorChar+filename ;
		}

		/// <summary>
		/// Converts an internal filename (\Files\image.jpeg) to a zip filename
		/// (Files/image.jpeg).
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string UnfixFilename(string filename)
		{
			//
			// We remove the leading directory separator and convert all separators back to /
			//
			// The counterpart to this method is FixFilename.
			//
			if( filename.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()) )
			{
				// Only one leading separator is dropped, so "\.\a.txt" comes back as "./a.txt",
				// not the original "/a.txt".
				return filename.Substring(1).Replace(System.IO.Path.DirectorySeparatorChar,'/');
			}
			return filename.Replace(System.IO.Path.DirectorySeparatorChar,'/');
		}

		/// <summary>
		/// Converts the long to a UInt16 safely.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static UInt16 SafeUInt16(Int64 value)
		{
			// Values above 65535 clamp to the maximum; negative values are not clamped and wrap,
			// e.g. -1 becomes 65535.
			if(value > 65535)
			{
				return UInt16.MaxValue;
			}
			else
			{
				return (UInt16)value;
			}			
		}

		/// <summary>
		/// Converts the ulong to a UInt16 safely.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static UInt16 SafeUInt16(UInt64 value)
		{
			if(value > 65535)
			{
				return UInt16.MaxValue;
			}
			else
			{
				return (UInt16)value;
			}			
		}

		/// <summary>
		/// Converts the uint to a UInt16 safely.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static UInt16 SafeUInt16(UInt32 value)
		{
			if(value > 65535)
			{
				return UInt16.MaxValue;
			}
			else
			{
				return (UInt16)value;
			}			
		}

		/// <summary>
		/// Converts the value to a UInt32 safely.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static UInt32 SafeUInt32(Int64 value)
		{
			// Clamps large values to UInt32.MaxValue, e.g. 5000000000 gives 4294967295; negative
			// values wrap instead of clamping.
			if(value > UInt32.MaxValue)
			{
				return UInt32.MaxValue;
			}
			else
			{
				return (UInt32)value;
			}			
		}
		/// <summary>
		/// Converts the value to a UInt32 safely.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static UInt32 SafeUInt32(UInt64 value)
		{
			if(value > UInt32.MaxValue)
			{
				return UInt32.MaxValue;
			}
			else
			{
				return (UInt32)value;
			}			
		}
	}
}
