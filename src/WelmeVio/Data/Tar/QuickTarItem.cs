using System;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;



namespace WelmeVio.Data.Tar
{
	/// <summary>
	/// This class is used to get specific information about a file or folder to add or
	/// remove.
	/// </summary>
	public class QuickTarItem : AbstractQuickActionItem
	{
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="tarredFile">The file associated with this item.</param>
		internal QuickTarItem(TarredFile tarredFile)
			: base(tarredFile)
		{
			// The base constructor runs first, so it receives null before this check can throw.
			if(tarredFile == null)
				throw new ArgumentNullException("tarredFile");
		}



		/// <summary>
		/// Gets the device major number of the device on which the tarred file is stored.
		/// </summary>
		public int DeviceMajorNumber
		{
			get
			{
				// The cast never fails because the only constructor takes a TarredFile.
				return ((TarredFile)m_abstractFile).DeviceMajorNumber;
			}
		}

		/// <summary>
		/// Gets the device minor number of the device on which the tarred file is stored.
		/// </summary>
		public int DeviceMinorNumber
		{
			get
			{
				// Same cast as above, since m_abstractFile is always the TarredFile given to the
				// constructor.
				return ((TarredFile)m_abstractFile).DeviceMinorNumber;
			}
		}

		/// <summary>
		/// Gets the group ID of the file or folder.
		/// </summary>
		public int GroupID
		{
			get
			{
				// Numeric group ID read straight from the entry.
				return ((TarredFile)m_abstractFile).GroupID;
			}
		}

		/// <summary>
		/// Gets the name of the group to which the tarred file belongs.
		/// </summary>
		public string GroupName
		{
			get
			{
				// Group name read straight from the entry.
				return ((TarredFile)m_abstractFile).GroupName;
			}
		}

		/// <summary>
		/// Gets the type of header used to tar this fil or folder.
		/// </summary>
		public HeaderType HeaderType
		{
			get
			{
				// Header type read straight from the entry.
				return ((TarredFile)m_abstractFile).HeaderType;
			}
		}

		/// <summary>
		/// Gets the name of the link referenced by a symlink or hardlink item.
		/// </summary>
		public string LinkName
		{
			get
			{
				// For links this is the target read from the entry.
				return ((TarredFile)m_abstractFile).LinkName;
			}
		}

		/// <summary>
		/// Gets the Unix file mode permissions.
		/// </summary>
		public Permission Permissions
		{
			get
			{
				// Unix mode bits read straight from the entry.
				return ((TarredFile)m_abstractFile).Permissions;
			}
		}

		/// <summary>
		/// Gets the user ID of the file or folder.
		/// </summary>
		public int UserID
		{
			get
			{
				// Numeric user ID read straight from the entry.
				return ((TarredFile)m_abstractFile).UserID;
			}
		}

		/// <summary>
		/// Gets the name of the user to which the stored file or folder belongs.
		/// </summary>
		public string UserName
		{
			get
			{
				// User name read straight from the entry.
				return ((TarredFile)m_abstractFile).UserName;
			}
		}
	}
}
