using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WelmeVio.Windows.Forms
{
	/// <summary>
	/// What the shell tells about a file, for the file lists: its type name as Explorer shows it.
	/// </summary>
	public static class ShellHelper
	{
		/// <summary>
		/// The registered description of the file's extension (HKEY_CLASSES_ROOT\.ext -> class -> name);
		/// for an extension nobody registered, "EXT File"; for no extension, "File".
		/// </summary>
		public static string GetFileTypeName(string path)
		{
			string extension = Path.GetExtension(path);
			if (string.IsNullOrEmpty(extension) || extension == ".")
			{
				return "File";
			}
			try
			{
				using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey(extension))
				{
					string className = extensionKey == null ? null : extensionKey.GetValue(null) as string;
					if (!string.IsNullOrEmpty(className))
					{
						using (RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(className))
						{
							string typeName = classKey == null ? null : classKey.GetValue(null) as string;
							if (!string.IsNullOrEmpty(typeName))
							{
								return typeName;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// an unreadable registry leaves the plain name below
			}
			return extension.Substring(1).ToUpperInvariant() + " File";
		}
	

		private const uint SHGFI_ICON = 0x000000100;
		private const uint SHGFI_SMALLICON = 0x000000001;
		private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO info, uint size, uint flags);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr icon);

		/// <summary>
		/// The icon Explorer shows for a file of this name or extension (the file need not
		/// exist), small (16x16) or large; throws where the shell has none.
		/// </summary>
		public static Icon GetIcon(string fileNameOrExtension, bool small)
		{
			SHFILEINFO info = new SHFILEINFO();
			uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (small ? SHGFI_SMALLICON : 0);
			SHGetFileInfo(fileNameOrExtension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
			if (info.hIcon == IntPtr.Zero)
			{
				throw new FileNotFoundException("The shell has no icon for " + fileNameOrExtension);
			}
			Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
			DestroyIcon(info.hIcon);
			return icon;
		}
	}
}
