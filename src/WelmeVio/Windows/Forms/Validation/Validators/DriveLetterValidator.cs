namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text names a drive: a letter, with or without a colon and backslash after it.
	/// </summary>
	[Serializable]
	public class DriveLetterValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotDriveLetterText;

		static DriveLetterValidator()
		{
			NotDriveLetterText = "{0} must be a drive letter, such as E:.";
			LocalizedSettings.Load(typeof(DriveLetterValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			if (Regex.IsMatch(textToValidate, @"^[A-Za-z](:\\?)?$"))
				return true;

			errorMessages.Add(string.Format(NotDriveLetterText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
