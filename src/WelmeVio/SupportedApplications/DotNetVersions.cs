/*
 * Collects installed .NET Framework version strings from the local registry. Versions from the NDP
 * version keys are gathered first, the v4 Full Version is appended when a Release value exists,
 * and duplicates are removed; SaveVersion formats each entry with an optional service pack suffix.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.SupportedApplications
{
	public static class DotNetVersions
	{
		/// <summary>
		/// Use this method to get a list of .NET framework versions installed on current computer.
		/// </summary>
		/// <returns>List of .NET versions installed.</returns>
		/// <remarks>This method checks registry. It is THE CORRECT way to get the framework version.</remarks>
		public static IEnumerable<string> GetDotNetVersionsInstalled()
		{
			var versions = GetPre45VersionsFromRegistry();
			var versionString = Get45PlusFromRegistry();
			if (!String.IsNullOrWhiteSpace(versionString))
			{
				versions.Add(versionString);
			}
			// A 4.x version can be found by both reads, so duplicates are dropped here.
			return versions.Distinct();
		}

		private static List<string> GetPre45VersionsFromRegistry()
		{
			var versions = new List<string>();
			using (var ndpKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
			{
				foreach (string versionKeyName in ndpKey.GetSubKeyNames())
				{
					// Only subkeys named with a leading "v" are scanned.
					if (versionKeyName.StartsWith("v"))
					{
						RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
						string version = (string)versionKey.GetValue("Version", "");
						// SP goes through ToString, not a cast, so non-string values still yield
						// text.
						string servicePack = versionKey.GetValue("SP", "").ToString();
						SaveVersion(versions, version, servicePack);
						// When the key has no Version, each child key is read instead.
						if (version == "")
						{ //This is a special case for .Net version 4 or 4.5.
							foreach (string subKeyName in versionKey.GetSubKeyNames())
							{
								RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
								version = (string)subKey.GetValue("Version", "");
								if (version != "")
									servicePack = subKey.GetValue("SP", "").ToString();
								SaveVersion(versions, version, servicePack);
							}
						}
					}
				}
			}
			return versions;
		}

		private static string Get45PlusFromRegistry()
		{
			// Uses the 32-bit view; no key or no Release value yields an empty string, which the
			// caller skips.
			using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
			{
				if (key == null)
					return "";
				if (key.GetValue("Release") == null)
					return "";
				return key.GetValue("Version") as string;
			}
		}

		private static void SaveVersion(List<string> versions, string version, string servicePack)
		{
			// Example: "3.5" with SP "1" gives "3.5-SP1"; a blank SP adds nothing.
			string versionString = version + (String.IsNullOrWhiteSpace(servicePack) ? "" : String.Format("-SP{0}", servicePack));
			if (String.IsNullOrWhiteSpace(versionString)) { return; }
			versions.Add(versionString);
		}
	}
}
