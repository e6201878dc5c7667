namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text does not name a network location: no UNC path and no mapped network drive.
	/// </summary>
	[Serializable]
	public class LocalValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotLocalText;

		static LocalValidator()
		{
			NotLocalText = "{0} must not be on the network.";
			LocalizedSettings.Load(typeof(LocalValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			bool local = !textToValidate.StartsWith(@"\\");
			if (local && Regex.IsMatch(textToValidate, @"^[A-Za-z]:"))
			{
				try
				{
					local = new DriveInfo(textToValidate.Substring(0, 2)).DriveType != DriveType.Network;
				}
				catch (ArgumentException)
				{
					// Not a drive this system knows, so not a mapped network one either.
				}
			}
			if (local)
				return true;

			errorMessages.Add(string.Format(NotLocalText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
