namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a drive-rooted path, not a network one.
	/// </summary>
	[Serializable]
	public class LocalPathValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotLocalPathText;

		static LocalPathValidator()
		{
			NotLocalPathText = "{0} must be a path on a drive of this computer, such as C:\\Backups.";
			LocalizedSettings.Load(typeof(LocalPathValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			if (Regex.IsMatch(textToValidate, @"^[A-Za-z]:\\"))
				return true;

			errorMessages.Add(string.Format(NotLocalPathText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
