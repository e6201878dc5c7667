namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that there is some text and that it holds no spaces.
	/// </summary>
	[Serializable]
	public class ContainsNoSpacesValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string SpacesText;

		static ContainsNoSpacesValidator()
		{
			SpacesText = "{0} must not be empty and must not contain spaces.";
			LocalizedSettings.Load(typeof(ContainsNoSpacesValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (!string.IsNullOrEmpty(textToValidate) && textToValidate.IndexOf(' ') < 0)
				return true;

			errorMessages.Add(string.Format(SpacesText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
