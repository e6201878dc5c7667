namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that there is some text, other than spaces.
	/// </summary>
	[Serializable]
	public class ContainsTextValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NoContentText;

		static ContainsTextValidator()
		{
			NoContentText = "{0} must not be empty.";
			LocalizedSettings.Load(typeof(ContainsTextValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			// This is the one check that fails on empty text; the others leave it to this one.
			if (textToValidate != null && textToValidate.Trim().Length > 0)
				return true;

			errorMessages.Add(string.Format(NoContentText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
