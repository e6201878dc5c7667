/*
 * Exposes four native entry points of the BALib library as static methods, each choosing between
 * two DllImport sets that differ only in library name. The static constructor runs before any
 * member is first used and asks FileRoutines to put both library files in place. Every public call
 * then reads Use64BitLibrary again and forwards its arguments unchanged through a private wrapper
 * to the matching import. The native int is returned as it comes, and the class keeps no state of
 * its own.
 */
namespace WelmeVio.IO
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

	/// <summary>
	/// Routes each native call to balib.dll or balib64.dll, chosen at run time by the 64-bit flag
	/// on the Windows info instance and the process bitness, so one build works in either process
	/// bitness.
	/// </summary>
	public class BALib
	{
		#region Dll Static Constructor
		/// <summary>
		/// The runtime runs this once, before the first access to any static member, so both files
		/// are handled before any import below can be bound.
		/// </summary>
		static BALib()
		{
			WelmeVio.IO.FileRoutines.CopyFileFromParentIfDoesntExist("balib.dll");
			WelmeVio.IO.FileRoutines.CopyFileFromParentIfDoesntExist("balib64.dll");
		}
		#endregion

		#region Dll Imports
		/// <summary>
		/// These imports bind the 32-bit library; the name has no extension, so the Windows loader
		/// looks for BALib.dll, which matches balib.dll because Windows file names ignore case.
		/// </summary>
		[DllImport("BALib", EntryPoint="RemoveByDriveLetter", CharSet=CharSet.Unicode)]   
		private static extern int RemoveByDriveLetter32Import(System.Char driveLetter);
		[DllImport("BALib", EntryPoint="EjectVolume", CharSet=CharSet.Unicode)]   
		private static extern int EjectVolume32Import(System.Char driveLetter);
		/// <summary>
		/// The three StringBuilders are output buffers: marshalling hands native code each one's
		/// capacity as the space it may fill and copies the text back after the call, so callers
		/// must size them beforehand.
		/// </summary>
		[DllImport("BALib", EntryPoint="GetDeviceInstanceID", CharSet=CharSet.Unicode)]   
		private static extern int GetDeviceInstanceID32Import(System.Char driveLetter, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID);
		/// <summary>
		/// Same outputs as GetDeviceInstanceID, but the device is named by a volume string, passed
		/// as a UTF-16 pointer because of CharSet.Unicode.
		/// </summary>
		[DllImport("BALib", EntryPoint="GetDeviceInstanceIDByVol", CharSet=CharSet.Unicode)]
		private static extern int GetDeviceInstanceIDByVol32Import(string volume, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID);

		/// <summary>
		/// These imports bind the same entry points in BALib64; their signatures must match the
		/// 32-bit ones, because each public method passes identical arguments to either set.
		/// </summary>
		[DllImport("BALib64", EntryPoint="RemoveByDriveLetter", CharSet=CharSet.Unicode)]   
		private static extern int RemoveByDriveLetter64Import(System.Char driveLetter);
		[DllImport("BALib64", EntryPoint="EjectVolume", CharSet=CharSet.Unicode)]   
		private static extern int EjectVolume64Import(System.Char driveLetter);
		[DllImport("BALib64", EntryPoint="GetDeviceInstanceID", CharSet=CharSet.Unicode)]   
		private static extern int GetDeviceInstanceID64Import(System.Char driveLetter, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID);
		[DllImport("BALib64", EntryPoint="GetDeviceInstanceIDByVol", CharSet=CharSet.Unicode)]
		private static extern int GetDeviceInstanceIDByVol64Import(string volume, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID);
		#endregion		

		#region Unmanged Wrappers
		#region Wrapper around function RemoveByDriveLetter native method with native dll import of BALib.dll for 32-bit applications
		/// <summary>
		/// Each wrapper keeps one import call in its own non-inlined method; a DllImport library is
		/// loaded on the first call that reaches it, so a process that only takes the other branch
		/// does not load this library through these calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int RemoveByDriveLetter32(System.Char driveLetter)
		{
			return RemoveByDriveLetter32Import(driveLetter);
		}
		#endregion

		#region Wrapper around function EjectVolume native method with native dll import of BALib.dll for 32-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int EjectVolume32(System.Char driveLetter)
		{
			return EjectVolume32Import(driveLetter);
		}
		#endregion

		#region Wrapper around function GetDeviceInstanceID native method with native dll import of BALib.dll for 32-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetDeviceInstanceID32(System.Char driveLetter, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID)
		{
			return GetDeviceInstanceID32Import(driveLetter, deviceID, deviceInstanceID, parentDeviceInstanceID);
		}
		#endregion

		#region Wrapper around function GetDeviceInstanceIDByVol native method with native dll import of BALib.dll for 32-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetDeviceInstanceIDByVol32(string volume, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID)
		{
			return GetDeviceInstanceIDByVol32Import(volume, deviceID, deviceInstanceID, parentDeviceInstanceID);
		}
		#endregion


		#region Wrapper around function RemoveByDriveLetter native method with native dll import of BALib64.dll for 64-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int RemoveByDriveLetter64(System.Char driveLetter)
		{
			return RemoveByDriveLetter64Import(driveLetter);
		}
		#endregion

		#region Wrapper around function EjectVolume native method with native dll import of BALib64.dll for 64-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int EjectVolume64(System.Char driveLetter)
		{
			return EjectVolume64Import(driveLetter);
		}
		#endregion

		#region Wrapper around function GetDeviceInstanceID native method with native dll import of BALib64.dll for 64-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetDeviceInstanceID64(System.Char driveLetter, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID)
		{
			return GetDeviceInstanceID64Import(driveLetter, deviceID, deviceInstanceID, parentDeviceInstanceID);
		}
		#endregion

		#region Wrapper around function GetDeviceInstanceIDByVol native method with native dll import of BALib64.dll for 64-bit applications
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetDeviceInstanceIDByVol64(string volume, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID)
		{
			return GetDeviceInstanceIDByVol64Import(volume, deviceID, deviceInstanceID, parentDeviceInstanceID);
		}
		#endregion
		#endregion

		/// <summary>
		/// Whether the balib64.dll imports are used. This must match the process bitness, since a
		/// 64-bit process can load only balib64.dll and a 32-bit one only balib.dll.
		/// </summary>
		private static bool Use64BitLibrary
		{
			// The OS flag alone is not enough, because a 32-bit process on 64-bit Windows has
			// IntPtr.Size 4. For example, Is64Bit true with size 4 gives false and the balib.dll
			// imports are used; only true with size 8 selects balib64.dll.
			get { return WelmeVio.SupportedApplications.WindowsInfo.Instance.Is64Bit && IntPtr.Size == 8; }
		}

		#region Public Methods
		#region RemoveByDriveLetter
		public static int RemoveByDriveLetter(System.Char driveLetter)
		{
			// The choice is made on every call rather than cached, so the singleton's Is64Bit is
			// read each time.
			if (Use64BitLibrary)
			{
				return RemoveByDriveLetter64(driveLetter);
			}
			else
			{
				return RemoveByDriveLetter32(driveLetter);
			}
		}
		#endregion

		#region EjectVolume
		public static int EjectVolume(System.Char driveLetter)
		{
			if (Use64BitLibrary)
			{
				return EjectVolume64(driveLetter);
			}
			else
			{
				return EjectVolume32(driveLetter);
			}
		}
		#endregion

		#region GetDeviceInstanceID
		/// <summary>
		/// The caller's buffers are forwarded untouched, so whatever the native side writes into
		/// them is what the caller sees.
		/// </summary>
		public static int GetDeviceInstanceID(System.Char driveLetter, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID)
		{
			if (Use64BitLibrary)
			{
				return GetDeviceInstanceID64(driveLetter, deviceID, deviceInstanceID, parentDeviceInstanceID);
			}
			else
			{
				return GetDeviceInstanceID32(driveLetter, deviceID, deviceInstanceID, parentDeviceInstanceID);
			}
		}
		#endregion

		#region GetDeviceInstanceIDByVol
		public static int GetDeviceInstanceIDByVol(string volume, [Out] StringBuilder deviceID, [Out] StringBuilder deviceInstanceID, [Out] StringBuilder parentDeviceInstanceID)
		{
			if (Use64BitLibrary)
			{
				return GetDeviceInstanceIDByVol64(volume, deviceID, deviceInstanceID, parentDeviceInstanceID);
			}
			else
			{
				return GetDeviceInstanceIDByVol32(volume, deviceID, deviceInstanceID, parentDeviceInstanceID);
			}
		}
		#endregion
		#endregion
	}
}
