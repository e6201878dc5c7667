namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a host name or a dotted IPv4 address.
	/// </summary>
	[Serializable]
	public class HostnameOrIPv4Validator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotHostnameOrIPText;

		static HostnameOrIPv4Validator()
		{
			NotHostnameOrIPText = "{0} must be a computer name or an IP address, such as server1 or an address of four numbers.";
			LocalizedSettings.Load(typeof(HostnameOrIPv4Validator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			// Four all-numeric parts can only be an address, so each must lie within 0 to 255.
			if (Regex.IsMatch(textToValidate, @"^\d+\.\d+\.\d+\.\d+$"))
			{
				bool inRange = true;
				foreach (string part in textToValidate.Split('.'))
				{
					int value;
					if (!int.TryParse(part, out value) || value > 255)
						inRange = false;
				}
				if (inRange)
					return true;
			}
			else if (textToValidate.Length <= 255 && Regex.IsMatch(textToValidate, @"^[A-Za-z0-9]([A-Za-z0-9\-_]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9\-_]{0,61}[A-Za-z0-9])?)*$"))
			{
				return true;
			}
			errorMessages.Add(string.Format(NotHostnameOrIPText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
