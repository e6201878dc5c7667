namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a whole number.
	/// </summary>
	[Serializable]
	public class IntegerValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotIntegerText;

		static IntegerValidator()
		{
			NotIntegerText = "{0} must be a whole number.";
			LocalizedSettings.Load(typeof(IntegerValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			long value;
			if (long.TryParse(textToValidate.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
				return true;

			errorMessages.Add(string.Format(NotIntegerText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
