namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using WelmeVio.Globalization;

	/// <summary>
	/// Checks that the text is a Windows user name, alone or as DOMAIN\\user or user@domain.
	/// </summary>
	[Serializable]
	public class UsernameValidator : IValidator
	{
		private static readonly char[] InvalidUserChars = new char[] { '"', '/', '\\', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>' };

		/// <summary>
		/// A user name alone (no domain): not blank, none of the invalid characters.
		/// </summary>
		public static readonly Regex ValidUserNameRegEx = new Regex("^(?=.*\\S)[^" + Regex.Escape(new string(InvalidUserChars)).Replace("]", "\\]") + "]+$");

		/// <summary>
		/// Description of the error; {0} is the field description.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotUsernameText;

		static UsernameValidator()
		{
			NotUsernameText = "{0} must be a user name, such as DOMAIN\\user or user@domain.";
			LocalizedSettings.Load(typeof(UsernameValidator));
		}

		#region IValidator implementation
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			if (textToValidate == string.Empty)
				return true;

			string user = textToValidate;
			int slash = user.IndexOf('\\');
			if (slash >= 0)
				user = slash > 0 ? user.Substring(slash + 1) : string.Empty;
			else if (user.IndexOf('@') > 0)
				user = user.Substring(0, user.IndexOf('@'));
			if (user.Length > 0 && user.Trim().Length > 0 && user.IndexOfAny(InvalidUserChars) < 0)
				return true;

			errorMessages.Add(string.Format(NotUsernameText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}
}
