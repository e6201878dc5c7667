using System;
using Microsoft.Win32;
using WelmeVio.Logging;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// The registry keys under which Windows' backup tools (VSS, wbadmin) are told which paths to
	/// leave out: HKLM\SYSTEM\CurrentControlSet\Control\BackupRestore\FilesNotToBackup and
	/// FilesNotToSnapshot, one multi-string value of paths per name.
	/// </summary>
	public static class BackupPathExclusionHelper
	{
		private const string BackupRestoreKey = @"SYSTEM\CurrentControlSet\Control\BackupRestore\";

		/// <summary>
		/// The key opened for writing, made where it is missing (the caller disposes it); null,
		/// logged, where it cannot be opened (e.g. without administrator rights).
		/// </summary>
		public static RegistryKey GetKeyForWriting(BackupPathExclusionRegistryKey key)
		{
			try
			{
				return Registry.LocalMachine.CreateSubKey(BackupRestoreKey + key, RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.High, "BackupPathExclusionHelper", "GetKeyForWriting",
					string.Format("Cannot open the {0} registry key for writing", key), e);
				return null;
			}
		}
	}
}
