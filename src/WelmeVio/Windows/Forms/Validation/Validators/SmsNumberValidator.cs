namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a mobile number: digits with an optional leading plus; spaces and dashes between them are allowed.
	/// </summary>
	[Serializable]
	public class SmsNumberValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotSmsNumberText;

		static SmsNumberValidator()
		{
			NotSmsNumberText = "{0} must be a mobile phone number, in digits, with an optional leading +.";
			LocalizedSettings.Load(typeof(SmsNumberValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			string digits = textToValidate.Replace(" ", string.Empty).Replace("-", string.Empty);
			if (Regex.IsMatch(digits, @"^\+?[0-9]{6,15}$"))
				return true;

			errorMessages.Add(string.Format(NotSmsNumberText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
