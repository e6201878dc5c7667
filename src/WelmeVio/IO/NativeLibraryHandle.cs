namespace WelmeVio.IO
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using Microsoft.Win32.SafeHandles;

	/// <summary>
	/// Helper class for native libraries
	/// </summary>
	public class NativeLibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Constructs a new handle to a native library.
		/// </summary>
		/// <exception cref="Win32Exception">The library could not be loaded.</exception>
		public NativeLibraryHandle(string filename, LoadLibraryFlags flags) : base(true)
		{
			// The handle is stored before the validity check, so a zero or -1 result is seen as
			// invalid by the base class and is never released.
			IntPtr pHandle = Kernel32Native.LoadLibraryEx(filename, IntPtr.Zero, flags);
			SetHandle(pHandle);
			if (this.IsInvalid)
			{
				// This must run straight after the load so the last Win32 error still belongs to
				// LoadLibraryEx.
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		/// <summary>
		/// Releases the handle to the native library.
		/// </summary>
		/// <returns>False to indicate release failed.</returns>

		protected override bool ReleaseHandle()
		{
			// Runs once, only for a valid handle, when the handle is disposed or finalised.
			// Returning false reports that the release failed.
			return Kernel32Native.FreeLibrary(handle);
		}
	}
}
