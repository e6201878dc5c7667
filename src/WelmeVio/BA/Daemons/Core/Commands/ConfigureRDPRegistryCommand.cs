/*
 * Turns remote application access through Remote Desktop on or off in the registry. Enabling
 * creates the allow-list entry with its name and executable path and sets the keep-alive values
 * under the Terminal Services policy key. Disabling deletes only the allow-list entry and leaves
 * the keep-alive values in place. Any exception is logged and appended to ErrorMessage, so callers
 * check that string instead of catching.
 */
using System;
using System.Web;

using WelmeVio.Commands.Remoting;
using WelmeVio.BA.Daemons.Core;

using WelmeVio.Globalization;
using WelmeVio.Win32;
using WelmeVio.Preferences;
using WelmeVio.Logging;

using Microsoft.Win32;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class ConfigureRDPRegistryCommand : RemotableCommand
	{
		[LocalizedSetting]
		private static string lsConfigureError = "Failed to configure RDP settings: {0}";

		public string ErrorMessage
		{
			get;
			set;
		}

		public bool EnableRDP
		{
			get;
			set;
		}

		public ConfigureRDPRegistryCommand()
		{
			this.ErrorMessage = String.Empty;
		}

		protected override void Execute()
		{
			try
			{
				if (EnableRDP)
				{
					RegistryKey rdpAppAllowListKey = RegistryKeyEx.CreateKey(RegistryHive.LocalMachine,
						@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Terminal Server\TSAppAllowList\Applications\PrineRex");

					rdpAppAllowListKey.SetValue("Name", "PrineRex");

					string iPath = BasicPreferences.GetInstance().InstallationPath;
					// Plain concatenation, so InstallationPath must already end with a directory
					// separator.
					rdpAppAllowListKey.SetValue("Path", iPath + "PrineRex.exe");

					RegistryKey remoteConnectionKey = RegistryKeyEx.CreateKey(RegistryHive.LocalMachine,
							@"SOFTWARE\Policies\Microsoft\Windows NT\Terminal Services");

					remoteConnectionKey.SetValue("KeepAliveEnable", 1, RegistryValueKind.DWord);
					remoteConnectionKey.SetValue("KeepAliveInterval", 2, RegistryValueKind.DWord);
				}
				else
				{
					RegistryKey rdpAppAllowListKey = RegistryKeyEx.CreateKey(RegistryHive.LocalMachine,
							@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Terminal Server\TSAppAllowList\Applications");

					// Passing false means a missing subkey is not an error.
					rdpAppAllowListKey.DeleteSubKey("PrineRex", false);
				}
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, "WebServiceController", "", "Failed to configure RDP registry settings", ex.Message);

				LogConfigureError(ex);
			}
		}

		private void LogConfigureError(Exception ex)
		{
			// Uses += so messages accumulate. ErrorMessage starts empty and stays empty on
			// success.
			this.ErrorMessage += string.Format(lsConfigureError, ex.Message);
		}
	}
}
