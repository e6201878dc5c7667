namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text holds one or more e-mail addresses, separated by semicolons or commas.
	/// </summary>
	[Serializable]
	public class EmailAddressValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotEmailAddressText;

		private readonly bool allowEmpty;

		static EmailAddressValidator()
		{
			NotEmailAddressText = "{0} must hold e-mail addresses, such as name@example.com, separated by semicolons.";
			LocalizedSettings.Load(typeof(EmailAddressValidator));
		}

		/// <summary>
		/// Empty text passes; requiring an address is left to a content check.
		/// </summary>
		public EmailAddressValidator()
			: this(true)
		{
		}

		/// <summary>
		/// With allowEmpty false, empty text fails like a malformed address.
		/// </summary>
		public EmailAddressValidator(bool allowEmpty)
		{
			this.allowEmpty = allowEmpty;
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (string.IsNullOrEmpty(textToValidate))
			{
				if (allowEmpty)
					return true;
				errorMessages.Add(string.Format(NotEmailAddressText, fieldDescription));
				return false;
			}

			bool allValid = true;
			foreach (string address in textToValidate.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!Regex.IsMatch(address.Trim(), @"^[^@\s<>()\[\],;:""]+@[A-Za-z0-9]([A-Za-z0-9\-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9\-]*[A-Za-z0-9])?)+$"))
					allValid = false;
			}
			if (allValid && textToValidate.Trim(' ', ';', ',').Length > 0)
				return true;

			errorMessages.Add(string.Format(NotEmailAddressText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
