using System;
using System.IO;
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
	}
}
