using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace WelmeVio.BA.GlobalSelections
{
	/// <summary>
	/// Connects to and disconnects from network shares (net use) and reads Win32 error texts.
	/// The calls return Win32 error codes, 0 for success. Where mpr and netapi32 are not there
	/// (not Windows) a share counts as connected when its path can be reached.
	/// </summary>
	internal static class Security
	{
		private const int RESOURCETYPE_DISK = 1;
		private const int CONNECT_UPDATE_PROFILE = 0;
		private const int ERROR_BAD_NETPATH = 53;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private class NETRESOURCE
		{
			public int dwScope;
			public int dwType = RESOURCETYPE_DISK;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string userName, int flags);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetCancelConnection2(string name, int flags, bool force);

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetUseGetInfo(string uncServerName, string useName, int level, out IntPtr bufPtr);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// Connects localPath (a drive letter, or null for none) to networkPath with the given
		/// credentials (null for the current ones).
		/// </summary>
		public static int AddNetConnection(string localPath, string networkPath, string userName, string password)
		{
			try
			{
				NETRESOURCE resource = new NETRESOURCE { lpLocalName = string.IsNullOrEmpty(localPath) ? null : localPath, lpRemoteName = networkPath };
				return WNetAddConnection2(resource, password, string.IsNullOrEmpty(userName) ? null : userName, CONNECT_UPDATE_PROFILE);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				return Directory.Exists(networkPath) ? 0 : ERROR_BAD_NETPATH;
			}
		}

		/// <summary>
		/// Drops the connection of the drive letter, or of the share itself when there is none.
		/// </summary>
		public static int RemoveNetConnection(string driveLetter, string networkPath, bool force)
		{
			try
			{
				return WNetCancelConnection2(string.IsNullOrEmpty(driveLetter) ? networkPath : driveLetter, CONNECT_UPDATE_PROFILE, force);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				return 0;
			}
		}

		public static bool IsConnected(string networkPath)
		{
			try
			{
				IntPtr buffer;
				int result = NetUseGetInfo(null, networkPath, 0, out buffer);
				if (buffer != IntPtr.Zero)
					NetApiBufferFree(buffer);
				return result == 0;
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				return Directory.Exists(networkPath);
			}
		}

		public static string GetErrorMessage(int errorCode)
		{
			return new Win32Exception(errorCode).Message;
		}
	}
}
