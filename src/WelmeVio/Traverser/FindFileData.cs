/*
 * Mirrors the Unicode form of the native Win32 find-data record field by field, so it can be
 * filled in by platform-invoke calls. Because the layout is sequential, the field order must not
 * change.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WelmeVio.Traverser {
	// See MSDN:
	//  Intro page: http://msdn.microsoft.com/en-us/library/windows/desktop/aa364418(v=vs.85).aspx
	//  WIN32_FIND_DATA record: http://msdn.microsoft.com/en-us/library/windows/desktop/aa365740(v=vs.85).aspx
	
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct FindFileData {
		public System.IO.FileAttributes dwFileAttributes;
		
		public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
		
		/// <summary>
		/// The 64-bit size is split into two halves: size = ((ulong)high &lt;&lt; 32) | low. For
		/// example, high 1 and low 0 gives 4294967296.
		/// </summary>
		public uint nFileSizeHigh;
		public uint nFileSizeLow;
		
		public int dwReserved0;
		public int dwReserved1;
		
		/// <summary>
		/// The name is marshalled as an inline buffer of 260 characters rather than a pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string cFileName;
		
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)]
		public string cAlternate;
	}
}
