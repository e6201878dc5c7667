namespace WelmeVio.Windows.Forms.Validation.Converters
{
	using System;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Turns "e", "e:" or "e:\" into "E:"; any other text is left as it is for the check to
	/// refuse.
	/// </summary>
	[Serializable]
	public class DriveLetterConverter : IConverter
	{
		public string Convert(string textToConvert)
		{
			if (textToConvert == null)
				return null;
			string trimmed = textToConvert.Trim();
			if (Regex.IsMatch(trimmed, @"^[A-Za-z](:\\?)?$"))
				return char.ToUpperInvariant(trimmed[0]) + ":";
			return textToConvert;
		}
	}
}
