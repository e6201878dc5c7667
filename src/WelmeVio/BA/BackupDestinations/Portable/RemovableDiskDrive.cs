using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// A drive whose medium is a cartridge or disk put in and taken out (REV, QuikStor): a hard
	/// drive pool chosen by drive letter, or reached through a network share.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Storage)]
	public abstract class RemovableDiskDrive : HardDrivePool
	{
		public RemovableDiskDrive(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{
		}

		public RemovableDiskDrive(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The drive letter of a local destination path; '\0' where none is set or the path is a
		/// network share.
		/// </summary>
		public char DriveLetter
		{
			get
			{
				string destinationPath = this.DestinationPath;
				if (!IsLocal() || string.IsNullOrEmpty(destinationPath) || !char.IsLetter(destinationPath[0]))
				{
					return '\0';
				}
				return char.ToUpperInvariant(destinationPath[0]);
			}
		}

		/// <summary>
		/// The network share the backups go to; empty for a local drive.
		/// </summary>
		public string NetworkShare
		{
			get { return IsLocal() ? string.Empty : this.DestinationPath; }
			set { this.DestinationPath = value; }
		}

		/// <summary>
		/// The logon used for the network share.
		/// </summary>
		public LogonUPD Logon
		{
			get { return this.logon; }
			set { this.logon = value; }
		}

		/// <summary>
		/// The letters of the drives that take removable media, in order.
		/// </summary>
		public char[] DetectDrives()
		{
			List<char> drives = new List<char>();
			foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
			{
				if (drive.Name.Length < 2 || drive.Name[1] != ':')
				{
					continue;
				}
				if (Drive.GetDriveType(drive.Name) == WelmeVio.IO.DriveType.Removable)
				{
					drives.Add(char.ToUpperInvariant(drive.Name[0]));
				}
			}
			drives.Sort();
			return drives.ToArray();
		}

		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
			return new RemovableDiskDriveOptionsControl(this);
		}
	}
}
