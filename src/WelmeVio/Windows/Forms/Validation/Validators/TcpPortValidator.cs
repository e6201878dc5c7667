namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a TCP port number, from 1 to 65535.
	/// </summary>
	[Serializable]
	public class TcpPortValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotTcpPortText;

		static TcpPortValidator()
		{
			NotTcpPortText = "{0} must be a port number from 1 to 65535.";
			LocalizedSettings.Load(typeof(TcpPortValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			int port;
			if (int.TryParse(textToValidate.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out port) && port >= 1 && port <= 65535)
				return true;

			errorMessages.Add(string.Format(NotTcpPortText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
