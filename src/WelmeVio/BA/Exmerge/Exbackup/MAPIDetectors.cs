using System;
using Microsoft.Win32;

namespace WelmeVio.BA.Exmerge.Exbackup {
	/// <summary>
	/// Finds the installed Outlook from the version that its automation class registers
	/// ("Outlook.Application.16" under Outlook.Application\CurVer).
	/// </summary>
	public static class OutlookDetector {
		private const string curVerKey=@"Outlook.Application\CurVer";
		private const string progIdPrefix="Outlook.Application.";
		private const uint outlook2003MajorVersion=11;

		/// <summary>
		/// The major version of the installed Outlook, or 0 when none is registered.
		/// </summary>
		public static uint GetOutlookMajorVersion() {
			using (RegistryKey key=Registry.ClassesRoot.OpenSubKey(curVerKey)) {
				string progId=(key==null) ? null : key.GetValue(null) as string;
				uint version;
				if (progId==null || !progId.StartsWith(progIdPrefix,StringComparison.OrdinalIgnoreCase)
					|| !uint.TryParse(progId.Substring(progIdPrefix.Length),out version))
					return 0;
				return version;
			}
		}

		public static bool IsAnyOutlookInstalled() {
			return GetOutlookMajorVersion()>0;
		}

		public static bool IsOutlook2003OrEarlier() {
			uint version=GetOutlookMajorVersion();
			return version>0 && version<=outlook2003MajorVersion;
		}
	}

	/// <summary>
	/// Finds the Exchange Server MAPI client (and CDO), which registers itself as the mail client
	/// "ExchangeMAPI".
	/// </summary>
	public static class ExchangeMapiDetector {
		private const string exchangeMapiClientKey=@"SOFTWARE\Clients\Mail\ExchangeMAPI";

		public static bool IsExchangeMapiInstalled() {
			using (RegistryKey key=Registry.LocalMachine.OpenSubKey(exchangeMapiClientKey)) {
				return key!=null;
			}
		}
	}
}
