namespace WelmeVio.Windows.Forms.Validation.Converters
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Turns a path on a mapped network drive, such as Z:\Backups, into the UNC path the drive
	/// stands for, such as \\server\share\Backups, by asking Windows what the drive is mapped
	/// to. A local drive, a UNC path, or a system with no mapped drives leaves the text as it is.
	/// </summary>
	[Serializable]
	public class MappedToUNCConverter : IConverter
	{
		private const int NO_ERROR = 0;

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

		public string Convert(string textToConvert)
		{
			if (string.IsNullOrEmpty(textToConvert) || !Regex.IsMatch(textToConvert, @"^[A-Za-z]:"))
				return textToConvert;

			string drive = textToConvert.Substring(0, 2);
			try
			{
				StringBuilder remoteName = new StringBuilder(512);
				int length = remoteName.Capacity;
				if (WNetGetConnection(drive, remoteName, ref length) != NO_ERROR)
					return textToConvert;
				string rest = textToConvert.Substring(2);
				return remoteName.ToString().TrimEnd('\\') + (rest.StartsWith("\\") || rest.Length == 0 ? rest : "\\" + rest);
			}
			catch (DllNotFoundException)
			{
				return textToConvert;
			}
			catch (EntryPointNotFoundException)
			{
				return textToConvert;
			}
		}
	}
}
