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
		/// An unset value (none) reads as copy.
		/// </summary>
		public VssBackupType VssBackupType
		{
			get
			{
				if (this.vssBackupType == VssBackupType.none)
				{
					return VssBackupType.copy;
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
		/// Evaluated when an instance is created, under the temp path from preferences.
		/// </summary>
		public string OpenFileWorkingDirectory = Path.Combine(BasicPreferences.GetInstance().TempPath, OpenFileSettings.openFilesCopyDirectory);
		private VssBackupType vssBackupType = VssBackupType.copy;
		private static readonly string openFilesCopyDirectory = "Open Files\\";
	}
}
