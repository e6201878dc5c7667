namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text can receive a net send message: a computer or user name of at most 15 characters, without spaces or the characters Windows forbids in names.
	/// </summary>
	[Serializable]
	public class NetsendAddressValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotNetsendAddressText;

		static NetsendAddressValidator()
		{
			NotNetsendAddressText = "{0} must be a computer or user name of up to 15 characters, without spaces.";
			LocalizedSettings.Load(typeof(NetsendAddressValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			if (textToValidate.Length <= 15 && Regex.IsMatch(textToValidate, @"^[^\s\\/:*?""<>|.,;=+\[\]]+$"))
				return true;

			errorMessages.Add(string.Format(NotNetsendAddressText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
