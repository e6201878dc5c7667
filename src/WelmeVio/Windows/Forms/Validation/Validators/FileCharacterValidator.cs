namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text can be a Windows file name: none of the characters Windows forbids in one.
	/// </summary>
	[Serializable]
	public class FileCharacterValidator : IValidator
	{
		private static readonly char[] InvalidChars = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '\0', '\t', '\r', '\n' };

		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string InvalidFileCharsText;

		static FileCharacterValidator()
		{
			InvalidFileCharsText = "{0} must not contain any of these characters: \\ / : * ? \" < > |";
			LocalizedSettings.Load(typeof(FileCharacterValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate.IndexOfAny(InvalidChars) < 0)
				return true;

			errorMessages.Add(string.Format(InvalidFileCharsText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
