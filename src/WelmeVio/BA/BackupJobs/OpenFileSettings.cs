/*
 * Holds the serializable open-file options of a backup job: the manager type, the VSS backup type,
 * copy and writer flags, and the working directory for copied open files.
 */
using System;
using System.IO;
using WelmeVio.Preferences;
using VssBackupType = WelmeVio.VSSInterop.VssBackupType;

namespace WelmeVio.BA.BackupJobs
{
	[Serializable]
	public class OpenFileSettings
	{
		public OpenFileManagerType OFM;
		/// <summary>
		/// An unset value (VSS_BT_UNDEFINED) reads as a copy backup (VSS_BT_COPY).
		/// </summary>
		public VssBackupType VssBackupType
		{
			get
			{
				if (this.vssBackupType == VssBackupType.VSS_BT_UNDEFINED)
				{
					return VssBackupType.VSS_BT_COPY;
				}
				return this.vssBackupType;
			}
			set
			{
				this.vssBackupType = value;
			}
		}

		public bool FileCopy;

		public bool EnableVssWriters;
		private bool IncludeVssFiles = true;
		
		/// <summary>
		/// Defaults to the Open Files folder under the preferences temp path. The static folder
		/// name is set before any instance field initialiser runs.
		/// </summary>
		public string OpenFileWorkingDirectory = Path.Combine(BasicPreferences.GetInstance().TempPath, OpenFileSettings.openFilesCopyDirectory);
		private VssBackupType vssBackupType = VssBackupType.VSS_BT_COPY;
		private static readonly string openFilesCopyDirectory = "Open Files\\";
	}
}
