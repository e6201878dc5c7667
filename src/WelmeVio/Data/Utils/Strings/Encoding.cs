namespace WelmeVio.Data.Utils.Strings
{
	/// <summary>
	/// The text encodings of the archive formats.
	/// </summary>
	internal static class Encoding
	{
		/// <summary>
		/// The OEM code page (437) in which zip and tar store their names.
		/// </summary>
		public static readonly System.Text.Encoding OEMEncoding = GetOemEncoding();

		private static System.Text.Encoding GetOemEncoding()
		{
			try
			{
				return System.Text.Encoding.GetEncoding(437);
			}
			catch (System.Exception)
			{
				return System.Text.Encoding.GetEncoding(28591);
			}
		}
	}
}
