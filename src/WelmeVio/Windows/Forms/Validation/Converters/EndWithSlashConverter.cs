namespace WelmeVio.Windows.Forms.Validation.Converters
{
	using System;

	/// <summary>
	/// Puts a backslash at the end of a path that has none; empty text stays empty.
	/// </summary>
	[Serializable]
	public class EndWithSlashConverter : IConverter
	{
		public string Convert(string textToConvert)
		{
			if (string.IsNullOrEmpty(textToConvert) || textToConvert.EndsWith("\\") || textToConvert.EndsWith("/"))
				return textToConvert;
			return textToConvert + "\\";
		}
	}
}
