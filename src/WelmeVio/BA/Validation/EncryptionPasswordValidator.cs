using System.Collections.Generic;
using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.BA.Validation
{
	/// <summary>
	/// The check the encryption password fields share: a password must be given and, where it is
	/// asked for twice, both entries must be the same.
	/// </summary>
	public static class EncryptionPasswordValidator
	{
		[LocalizedSetting]
		private static string lsPasswordEmpty = "Please enter a password.";

		static EncryptionPasswordValidator()
		{
			LocalizedSettings.Load(typeof(EncryptionPasswordValidator));
		}

		/// <summary>
		/// Adds a message to errorStringList for each failure; confirm says whether confirmation
		/// must match password.
		/// </summary>
		public static bool ValidateEncryptionPassword(string password, string confirmation, bool confirm, List<string> errorStringList)
		{
			bool valid = true;
			if (string.IsNullOrEmpty(password))
			{
				errorStringList.Add(lsPasswordEmpty);
				valid = false;
			}
			if (confirm && password != confirmation)
			{
				errorStringList.Add(CommonStrings.lsPasswordsDoNotMatch);
				valid = false;
			}
			return valid;
		}
	}
}
