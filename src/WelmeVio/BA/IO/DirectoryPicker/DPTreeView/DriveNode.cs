/*
 * Builds a tree node for a drive or share root. The display text is computed by a static method
 * before the base constructor runs; the constructor then stores the path info and registers image
 * indexes for the drive type. A path starting with a backslash, other than the \\?\ form, is shown
 * as share text. An empty path is shown as the unknown label. Letters and mount points can show a
 * volume label. Details always reports text, file system and size, and the file system falls back
 * to the drive type name when unset.
 */
using System;
using System.IO;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.Images;
using WelmeVio.BA.IO;
using WelmeVio.Traverser;
using WelmeVio.IO;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	internal class DriveNode: AncestorNode
	{
		#region Static
		#region STRINGS

		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] {})]
		private static string lsShareDisplayFormat="{0} on {1}";
		
		[LocalizedSetting]
		private static string lsLocalDisk="Local Disk";

		[LocalizedSetting]
		private static string lsUnknown="Unknown";
		
		[LocalizedSetting]
		private static string lsCDDrive = "CD Drive";
		/// <summary>
		/// Loads the localized settings for this type once, before any instance exists, so the
		/// label strings that GetDriveText reads during base construction are already loaded.
		/// </summary>
		static DriveNode()
		{
			LocalizedSettings.Load(typeof(DriveNode));
		}
		#endregion
		#endregion

		/// <summary>
		/// Set by SetImage from the drive type query; read by DriveType and by the FileSystem
		/// fallback.
		/// </summary>
		private WelmeVio.IO.DriveType driveType;
		

		public DriveNode(DirectoryPickerController controller, WelmeVio.Traverser.ITreePart treePart, 
			PathInfo pathInfo, bool showDriveLabel): 
			base (controller, treePart, GetDriveText(pathInfo, showDriveLabel))
		{
			
			SetImage(pathInfo.Fullpath);
			this.pathInfo = pathInfo;
		}
		
		/// <summary>
		/// When the letter maps to a remote name, the stored path info points at that name for
		/// selections, while the text and images still come from the letter.
		/// </summary>
		public DriveNode(DirectoryPickerController controller, WelmeVio.Traverser.ITreePart treePart,
			string driveLetter, bool showDriveLabel): 
			base (controller, treePart, GetDriveText(new PathInfo(driveLetter), showDriveLabel))
		{
			// An empty driveLetter throws here, since its first character is indexed.
			string driveRemoteName= WelmeVio.IO.Drive.GetDriveRemoteName(driveLetter[0]);
			if(driveRemoteName!=string.Empty)
			{
				this.pathInfo = new PathInfo(driveRemoteName);
			}
			else
			{
				this.pathInfo = new PathInfo(driveLetter);
			}
			
			SetImage(driveLetter);
		}
		
		#region IMAGES
		/// <summary>
		/// Network drives register no indexes. CD-ROM and unknown drives set only the default
		/// image. Fixed and removable drives set one index per selection state, and their disabled
		/// index repeats the unselected one (4 or 12).
		/// </summary>
		private void SetImage(string driveLetter)
		{
			this.driveType = WelmeVio.IO.Drive.GetDriveType(driveLetter);
			switch(driveType)
			{
				case WelmeVio.IO.DriveType.Fixed:
					Images.AddImageIndex(NodeImageType.Unselected, 4);
					Images.AddImageIndex(NodeImageType.PartiallySelectedUnchecked, 5);
					Images.AddImageIndex(NodeImageType.PartiallySelectedChecked, 6);
					Images.AddImageIndex(NodeImageType.FullySelected, 7);
					Images.AddImageIndex(NodeImageType.Disabled, 4);
					break;
				case WelmeVio.IO.DriveType.Network:
					break;
				case WelmeVio.IO.DriveType.CDRom:
					Images.AddImageIndex(NodeImageType.Default, 16);
					break;
				case WelmeVio.IO.DriveType.Removable:
					Images.AddImageIndex(NodeImageType.Unselected, 12);
					Images.AddImageIndex(NodeImageType.PartiallySelectedUnchecked, 13);
					Images.AddImageIndex(NodeImageType.PartiallySelectedChecked, 14);
					Images.AddImageIndex(NodeImageType.FullySelected, 15);
					Images.AddImageIndex(NodeImageType.Disabled, 12);
					break;
				case WelmeVio.IO.DriveType.Unknown:
					Images.AddImageIndex(NodeImageType.Default, 17);
					break;
			}
		}
		#endregion

		/// <summary>
		/// For example, "C:\" with labels requested and label "Data" gives "Data (C:)". With an
		/// empty label it gives "Local Disk (C:)", and with labels off it gives just "C:".
		/// </summary>
		private static string GetDriveText(PathInfo pathInfo, bool showDriveLabel)
		{
			string logicalPath = pathInfo.Fullpath;
			// Share paths get the mapped network drive letter appended in parentheses when one
			// exists.
			if (logicalPath.StartsWith(@"\") && !logicalPath.StartsWith(@"\\?\"))
			{
				string driveText = ReverseUNCPath(logicalPath);
				if(pathInfo.NetworkPath != null && pathInfo.NetworkPath.DriveLetter != String.Empty)
				{
					driveText += " ("+ pathInfo.NetworkPath.DriveLetter + ")";
				}
				return driveText;
			}
			else if(logicalPath.Length == 0)
			{
				return lsUnknown;
			}
			else
			{
				string volumeName= String.Empty;
				// Only trailing separators are trimmed, so "C:\" becomes "C:".
				string driveLetter = logicalPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
				if(showDriveLabel)
				{
					// Mount points read the label from the local path. Letter drives prefer the
					// mapped remote name in share form and fall back to the drive label. Other
					// paths ask the volume directly, and a failure there leaves the label empty.
					if(pathInfo.IsMountPoint)
					{
						try
						{
							volumeName = WelmeVio.IO.Volume.GetVolumeLabel(pathInfo.LocalPath);

						}
						catch{}
					}
					else if(char.IsLetter(logicalPath[0]))
					{
						volumeName = WelmeVio.IO.Drive.GetDriveRemoteName(logicalPath[0]);
						if(volumeName != String.Empty)
						{
							volumeName = ReverseUNCPath(volumeName);
						}
						else
						{
							volumeName = WelmeVio.IO.Drive.GetDriveLabel(logicalPath[0]);
						}
					}
					else
					{
						try
						{
							volumeName = WelmeVio.IO.Volume.GetVolumeLabel(logicalPath);
						}
						catch{}
					}
					
					// CD-ROM drives show the fixed CD text with the letter whatever their label.
					// Mount points show only the label, falling back to the local disk text when
					// it is blank or whitespace.
					if(Drive.GetDriveType(logicalPath) == WelmeVio.IO.DriveType.CDRom)
					{
						return string.Format("{0} ({1})", lsCDDrive, driveLetter);
					}
					else if(pathInfo.IsMountPoint)
					{
						return string.Format("{0}", String.IsNullOrWhiteSpace(volumeName) ? lsLocalDisk : volumeName);
					}
					else if(volumeName==String.Empty)
					{
						return string.Format("{0} ({1})", lsLocalDisk, driveLetter);
					}
					else
					{
						return string.Format("{0} ({1})", volumeName, driveLetter);
					}
				}
				// With labels off, the trimmed path alone is shown.
				return string.Format("{0}", driveLetter);
			}			
		}
		/// <summary>
		/// Fills the share format with the last path segment first and the trimmed parent part
		/// second.
		/// </summary>
		private static string ReverseUNCPath(string path)
		{
			string driveText = WelmeVio.IO.PathHandler.TrimPath(WelmeVio.IO.PathHandler.cutBackDirectoryPath(path));
			string driveLetter = PathHandler.GetFileNameFromFullPath(path);
			return string.Format(lsShareDisplayFormat, driveLetter, driveText);
		}
		#region Properites

		public string VolumeSize
		{
			get{return this.volumeSize;}
			set{volumeSize=value;}
		}
		/// <summary>
		/// Because the field starts empty, an unassigned file system reads as the drive type enum
		/// name.
		/// </summary>
		public string FileSystem
		{
			get{
				if(string.IsNullOrEmpty(fileSystem))
					return DriveType.ToString();
				return fileSystem;
			}
			set{fileSystem=value;}
		}
		#endregion

		#region Data
		private string fileSystem="";
		private string volumeSize="";
		#endregion
		
		#region REQUIRED METHODS

		/// <summary>
		/// The getter builds a fresh array of text, file system and size on each read and does not
		/// read the stored details.
		/// </summary>
		public override string[] Details
		{
			get
			{
				return new string[] { Text, this.FileSystem, this.VolumeSize};
			}
			protected set {
				details = value;
			}
		}

		public WelmeVio.IO.DriveType DriveType { get
		{
			return driveType;
		} }
		
		public bool DriveBelongsToAllCritical
		{
			get
			{
				// The drive's full path is passed for both arguments.
				bool belongs = Controller.IsDriveBelongsToAllCritical(pathInfo.Fullpath, pathInfo.Fullpath);
				return belongs;
			}
		}

		#region Selections

		#region Checked
		public void AddSelection(bool selected)
		{
			AddSelection(pathInfo, selected, true);
		}
		#endregion
		#endregion
		#endregion

		#region Node Virtual Methods


		public override bool IsDirectory()
		{
			return true;
		}

		public override NodeType GetNodeType()
		{
			return NodeType.Root;
		}

		#region Populating

		public override void DirPopulate(AncestorNode[] childDirNodes)
		{
			base.DirPopulate (childDirNodes);
		}
		internal override void FilePopulate(FileNode[] childFileNodes)
		{
			base.FilePopulate (childFileNodes);
		}

		#endregion
		
		
		/// <summary>
		/// An enabled node stays enabled, and a disabled node without a parent stays disabled.
		/// Otherwise the node counts as enabled only when its checked state differs from its
		/// parent's.
		/// </summary>
		protected override bool CheckIsEnabled()
		{
			if(this.Enabled)
				return true;

			if(this.Parent==null)
				return this.Enabled;
			
			return (this.Parent.Checked != this.Checked);
		}

		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
			return base.GetCheckedStateFromSelections (pathinfo);
		}

		#endregion
	}
}
