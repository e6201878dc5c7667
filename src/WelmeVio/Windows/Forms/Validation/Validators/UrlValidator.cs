namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is an absolute web address (http, https or ftp).
	/// </summary>
	[Serializable]
	public class UrlValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotUrlText;

		static UrlValidator()
		{
			NotUrlText = "{0} must be a web address, such as https://www.example.com.";
			LocalizedSettings.Load(typeof(UrlValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			Uri uri;
			if (Uri.TryCreate(textToValidate, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp))
				return true;

			errorMessages.Add(string.Format(NotUrlText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
