/*
 * Exposes native zlib routines from two native libraries, zlibr64 and zlibr32, by importing each
 * entry point twice under _64 and _32 names, with public wrappers that pick one through the static
 * is64Bit flag. CheckCPUVersion sets that flag, and every wrapper reads it again on each call. A
 * deflate session runs InitDeflateState for a thread slot, then DeflateBlock with flush 0 as often
 * as needed, one DeflateBlock with flush 4, and DeflateEnd for the same slot, as ZLibDeflate does.
 * Each wrapper returns the native ZLibError unchanged and leaves checking it to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Zip
{
	/// <summary>
	/// This contains many functions inherited from windows dll
	/// Cannot be used directly
	/// </summary>
	public static class ZLibWin32
	{
		/// <summary>
		/// Defaults to 64-bit until CheckCPUVersion runs, so call it before any wrapper to pick the
		/// right native library.
		/// </summary>
		static private bool is64Bit= true;
		#region Simple functions

		/// <summary>
		/// The version is imported as a raw pointer rather than a string return, so the marshaller
		/// does not take ownership of the native buffer.
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "zlibVersion")]
		private static extern IntPtr zlibVersion_64Ptr();

		/// <summary>
		/// This wrapper reads the version from the 64-bit library whatever is64Bit holds;
		/// zlibVersion_32 reads it from the 32-bit library.
		/// </summary>
		public static string zlibVersion()
		{
			// PtrToStringAnsi copies the characters into a new managed string and leaves the
			// native buffer where it is.
			return Marshal.PtrToStringAnsi(zlibVersion_64Ptr());
		}

		[DllImport("zlibr32", EntryPoint = "zlibVersion")]
		private static extern IntPtr zlibVersion_32Ptr();

		public static string zlibVersion_32()
		{
			return Marshal.PtrToStringAnsi(zlibVersion_32Ptr());
		}

		/// <summary>
		/// Under zlib's compress contract, destLength holds the capacity of dest on input and the
		/// number of bytes written on return.
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "compress")]
		public static extern ZLibError compress_64(byte[] dest, ref int destLength, byte[] source, int sourceLength );

		[DllImport("zlibr32", EntryPoint = "compress")]
		public static extern ZLibError compress_32(byte[] dest, ref int destLength, byte[] source, int sourceLength );

		/// <summary>
		/// Same as compress, with an explicit compression level passed through as the enum value.
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "compress2")]
		public static extern ZLibError compress2_64(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level );

		[DllImport("zlibr32", EntryPoint = "compress2")]
		public static extern ZLibError compress2_32(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level );

		/// <summary>
		/// The decompressed size is not stored in the data, so dest has to be large enough for all
		/// of it; destLength returns the number of bytes actually written.
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "uncompress")]
		public static extern ZLibError uncompress_64(byte[] dest, ref int destLen, byte[] source, int sourceLen);

		[DllImport("zlibr32", EntryPoint = "uncompress")]
		public static extern ZLibError uncompress_32(byte[] dest, ref int destLen, byte[] source, int sourceLen);

		[DllImport("zlibr64", EntryPoint = "blockCompress")]
		public static extern ZLibError blockCompress_64(byte[] dest, ref int destLen, byte[] source, int sourceLen, int level, int step );

		[DllImport("zlibr32", EntryPoint = "blockCompress")]
		public static extern ZLibError blockCompress_32(byte[] dest, ref int destLen, byte[] source, int sourceLen, int level, int step );
		#endregion
		
		#region More Advanced Functions

		[DllImport("zlibr64", EntryPoint = "def")]
		public static extern ZLibError def_64(char[] source, char[] dest, int level );

		[DllImport("zlibr32", EntryPoint = "def")]
		public static extern ZLibError def_32(char[] source, char[] dest, int level );

		[DllImport("zlibr64", EntryPoint = "def1")]
		public static extern ZLibError def1_64(char[] sourceName, char[] destName, int level);

		[DllImport("zlibr32", EntryPoint = "def1")]
		public static extern ZLibError def1_32(char[] sourceName, char[] destName, int level);

		[DllImport("zlibr64", EntryPoint = "StartDeflateEngine")]
		public static extern ZLibError StartDeflateEngine_64(int thread);

		[DllImport("zlibr32", EntryPoint = "StartDeflateEngine")]
		public static extern ZLibError StartDeflateEngine_32(int thread);

		/// <summary>
		/// Here m is the thread slot whose state the later DeflateBlock and DeflateEnd calls pass
		/// as thread.
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "InitDeflateState")]
		public static extern ZLibError InitDeflateState_64(int m, int level);

		[DllImport("zlibr32", EntryPoint = "InitDeflateState")]
		public static extern ZLibError InitDeflateState_32(int m, int level);

		[DllImport("zlibr64", EntryPoint = "CloseDeflateEngine")]
		public static extern ZLibError CloseDeflateEngine_64();

		[DllImport("zlibr32", EntryPoint = "CloseDeflateEngine")]
		public static extern ZLibError CloseDeflateEngine_32();

		/// <summary>
		/// This lets you compress a bunch of bytes
		/// flush=0 more bytes will come
		/// flush=4 last block of data
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "DeflateBlock")]
		public static extern ZLibError DeflateBlock_64(byte[] dest, ref uint destLen, byte[] source, uint sourceLen, int flush, int thread);

		/// <summary>
		/// destLen is passed by reference. ZLibDeflate sets it to its buffer size before each call
		/// and reads the produced byte count afterwards.
		/// </summary>
		[DllImport("zlibr32", EntryPoint = "DeflateBlock")]
		public static extern ZLibError DeflateBlock_32(byte[] dest, ref uint destLen, byte[] source, uint sourceLen, int flush, int thread);
				
		/// <summary>
		/// Frees the state of one thread slot. ZLibDeflate calls it only after the final flush-4
		/// block.
		/// </summary>
		[DllImport("zlibr64", EntryPoint = "DeflateEnd")]
		public static extern ZLibError DeflateEnd_64(int thread);

		[DllImport("zlibr32", EntryPoint = "DeflateEnd")]
		public static extern ZLibError DeflateEnd_32(int thread);

		#endregion

		/// <summary>
		/// Sets the process-wide library choice from the OS bitness reported by WindowsInfo and the
		/// bitness of the current process. The
		/// result is global to every caller.
		/// </summary>
		static public void CheckCPUVersion()
		{
			// Both tests must hold. A 64-bit OS running a 32-bit process reports IntPtr.Size 4 and
			// gets the 32-bit library, because a process can load only native libraries of its own
			// bitness. Only true and 8 select zlibr64.
			if(WelmeVio.SupportedApplications.WindowsInfo.Instance.Is64Bit && IntPtr.Size == 8)
			{
				is64Bit = true;
			}
			else
			{
				is64Bit = false;
			}
		}

		#region More Advanced Functions Wrap up functions

		/// <summary>
		/// The ref length is passed straight through, so the caller sees the value the native call
		/// wrote back.
		/// </summary>
		static public ZLibError compress(byte[] dest, ref int destLength, byte[] source, int sourceLength )
		{
			if(is64Bit)
			{
				return compress_64(dest,ref destLength, source,sourceLength);
			}
			else
			{
				return compress_32(dest,ref destLength, source,sourceLength);
			}
		}
		
		static public ZLibError compress2(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level )
		{
			if(is64Bit)
			{
				return compress2_64(dest, ref destLength, source, sourceLength,level);
			}
			else
			{
				return compress2_32(dest, ref destLength, source, sourceLength,level);
			}
		}

		static public ZLibError uncompress(byte[] dest, ref int destLength, byte[] source, int sourceLength)
		{
			if(is64Bit)
			{
				return uncompress_64(dest, ref destLength, source,sourceLength);
			}
			else
			{
				return uncompress_32(dest, ref destLength, source,sourceLength);
			}
		}

		static public ZLibError blockCompress(byte[] dest, ref int destLength, byte[] source, int sourceLength, int level, int step)
		{
			if(is64Bit)
			{
				return blockCompress_64(dest,ref destLength,source,sourceLength,level,step);
			}
			else
			{
				return blockCompress_32(dest,ref destLength,source,sourceLength,level,step);
			}
		}
		
		static public ZLibError def( char[] source, char[] dest, int level )
		{
			if(is64Bit)
			{
				return def_64(source, dest, level);
			}
			else
			{
				return def_32(source, dest, level);
			}
		}

		static public ZLibError def1(char[] source, char[] dest, int level)
		{
			if(is64Bit)
			{
				return def1_64(source,dest,level);
			}
			else
			{
				return def1_32(source,dest,level);
			}
		}
		static public ZLibError StartDeflateEngine(int thread)
		{
			if(is64Bit)
			{
				return StartDeflateEngine_64(thread);
			}
			else
			{
				return StartDeflateEngine_32(thread);
			}
		}
		
		/// <summary>
		/// Must run before any DeflateBlock on the same slot. ZLibDeflate skips it for level 0,
		/// where no native call is made.
		/// </summary>
		static public ZLibError InitDeflateState(int m, int level)
		{
			if(is64Bit)
			{
				return InitDeflateState_64(m,level);
			}
			else
			{
				return InitDeflateState_32(m,level);
			}
		}
		
		static public ZLibError CloseDeflateEngine()
		{
			if(is64Bit)
			{
				return CloseDeflateEngine_64();
			}
			else
			{
				return CloseDeflateEngine_32();
			}
		}
		
		/// <summary>
		/// The flush values follow the summary above: 0 when more data follows, 4 for the final
		/// call.
		/// </summary>
		static public ZLibError DeflateBlock(byte[] dest, ref uint destLen, byte[] source, uint sourceLen, int flush, int thread)
		{
			// The call goes to whichever library is64Bit selects at this moment. If the flag
			// changed after InitDeflateState, this call and DeflateEnd would reach a library that
			// never set up the slot.
			if(is64Bit)
			{
				return DeflateBlock_64(dest,ref destLen,source,sourceLen,flush,thread);
			}
			else
			{
				return DeflateBlock_32(dest,ref destLen,source,sourceLen,flush,thread);
			}
		}
		
		/// <summary>
		/// The slot must be the same one given to InitDeflateState. Per ZLibDeflate's contract, a
		/// released slot should not get further DeflateBlock calls until it is set up again.
		/// </summary>
		static public ZLibError DeflateEnd(int thread)
		{
			if(is64Bit)
			{
				return DeflateEnd_64(thread);
			}
			else
			{
				return DeflateEnd_32(thread);
			}
		}

		#endregion

	}
}
