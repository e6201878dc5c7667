/*
 * Reads and writes install-related string values under the LocalMachine registry key given by
 * Software.Software.Instance.BaseKey. The getters turn read exceptions into an empty string, and
 * the initializer writes the first-install GUID only when none is stored yet.
 */
using WelmeVio.Logging;
using Microsoft.Win32;
using System;

namespace WelmeVio.SupportedApplications
{
	public class InstallInfo
	{
		const string FIRST_INSTALL_SEQUENCE_GUID_KEY = "FirstInstallSequenceGuid";

		public static string GetFirstInstallationGuid()
		{
			try
			{
				return GetFromRegistry(FIRST_INSTALL_SEQUENCE_GUID_KEY) ?? String.Empty;
			}
			catch
			{
				return String.Empty;
			}
		}

		public static void InitializeFirstInstallationGuid(string value)
		{
			try
			{
				var storedGuid = GetFromRegistry(FIRST_INSTALL_SEQUENCE_GUID_KEY) ?? String.Empty;
				if (storedGuid == String.Empty)
				{
					// Throwing routes an empty or unreadable stored value into the same catch that
					// writes the new value, so a stored non-empty GUID is never overwritten.
					throw new Exception();
				}
			}
			catch
			{
				try
				{
					PutToRegistry(FIRST_INSTALL_SEQUENCE_GUID_KEY, value);
				}
				catch (Exception ex)
				{
					// Write failures are logged and swallowed, so callers get no signal.
					EventLog.LogError(ErrorLevel.Error, "Web Logging", "InstallInfo", String.Format("{0} while saving {1}", ex.GetType().FullName, FIRST_INSTALL_SEQUENCE_GUID_KEY), ex);
					return;
				}
			}
		}

		public static string GetInstallDateTime()
		{
			try
			{
				return GetFromRegistry("InstallDateTime");
			}
			catch
			{
				return String.Empty;
			}
		}

		private static string GetFromRegistry(string keyName)
		{
			var subKey = Software.Software.Instance.BaseKey;
			return Win32.RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, subKey, keyName);
		}

		private static void PutToRegistry(string keyName, string value)
		{
			var subKey = Software.Software.Instance.BaseKey;
			Win32.RegistryKeyEx.SetStringValue(RegistryHive.LocalMachine, subKey, keyName, value);
		}

		
	}
}
