using Microsoft.Win32;

namespace WelmeVio.BA.Utils
{
	/// <summary>
	/// Reads the time Windows gives VSS to create a shadow copy: the CreateTimeout value
	/// (milliseconds) of the VSS service's settings; without it Windows uses its default.
	/// </summary>
	public static class VssTimeoutUtils
	{
		private const string VssSettingsKey = @"SYSTEM\CurrentControlSet\Services\VSS\Settings";
		private const string CreateTimeoutValue = "CreateTimeout";

		public static bool IsVssTimeoutValueExistInRegistry()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VssSettingsKey))
			{
				return key != null && key.GetValue(CreateTimeoutValue) != null;
			}
		}

		/// <summary>The CreateTimeout value in milliseconds; reading a missing value throws.</summary>
		public static int GetVssTimeoutValueFromRegistry()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VssSettingsKey))
			{
				return System.Convert.ToInt32(key.GetValue(CreateTimeoutValue));
			}
		}
	}
}
