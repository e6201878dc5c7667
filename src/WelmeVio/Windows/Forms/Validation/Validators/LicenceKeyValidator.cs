namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using WelmeVio.Globalization;
	using WelmeVio.Licensing;

	/// <summary>
	/// Checks the form of a key typed in: a product key is a number, as the product keys are;
	/// an MSP key is a subscription ID, as the licensing code tells them apart. It grants
	/// nothing: activation still decides whether a key is good.
	/// </summary>
	[Serializable]
	public class LicenceKeyValidator : IValidator
	{
		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotLicenceKeyText;

		private readonly bool allowMSPKey;
		private readonly bool allowLicenceKey;

		static LicenceKeyValidator()
		{
			NotLicenceKeyText = "{0} is not a valid key.";
			LocalizedSettings.Load(typeof(LicenceKeyValidator));
		}

		public LicenceKeyValidator(bool allowMSPKey, bool allowLicenceKey)
		{
			this.allowMSPKey = allowMSPKey;
			this.allowLicenceKey = allowLicenceKey;
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			string key = textToValidate.Trim();
			if (allowMSPKey && ActivationProcessBase.IsSubscriptionID(key))
				return true;

			long number;
			if (allowLicenceKey && long.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out number))
				return true;

			errorMessages.Add(string.Format(NotLicenceKeyText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
