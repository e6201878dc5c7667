namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a UNC path: two backslashes, a server and a share.
	/// </summary>
	[Serializable]
	public class NetworkPathValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotNetworkPathText;

		static NetworkPathValidator()
		{
			NotNetworkPathText = "{0} must be a network path, such as \\\\server\\share.";
			LocalizedSettings.Load(typeof(NetworkPathValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			if (Regex.IsMatch(textToValidate, @"^\\\\[^\\/:*?""<>|]+\\[^\\/:*?""<>|]+"))
				return true;

			errorMessages.Add(string.Format(NotNetworkPathText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
