using System;
using Microsoft.Win32;
using WelmeVio.Win32;
using Xunit;

namespace WelmeVio.Tests.Win32Tests
{
	public class RegistryKeyExTests
	{
		[Fact]
		public void ValuesRoundTripAMissingStringIsNullAndAMissingNumberThrows()
		{
			string key = @"Software\WelmeVioTests\" + Guid.NewGuid().ToString("N");
			try
			{
				Assert.False(RegistryKeyEx.DoesKeyExist(RegistryHive.CurrentUser, key));
				RegistryKeyEx.SetStringValue(RegistryHive.CurrentUser, key, "InstallDirectory", @"C:\Program Files\App");
				RegistryKeyEx.SetIntValue(RegistryHive.CurrentUser, key + @"\Sub", "Port", 8092);

				Assert.True(RegistryKeyEx.DoesKeyExist(RegistryHive.CurrentUser, key));
				Assert.True(RegistryKeyEx.Exists(RegistryHive.CurrentUser, key, "InstallDirectory"));
				Assert.Equal(@"C:\Program Files\App", RegistryKeyEx.GetStringValue(RegistryHive.CurrentUser, key, "InstallDirectory"));
				Assert.Equal(8092, RegistryKeyEx.GetIntValue(RegistryHive.CurrentUser, key + @"\Sub", "Port"));
				Assert.Null(RegistryKeyEx.GetStringValue(RegistryHive.CurrentUser, key, "Missing"));
				Assert.Throws<NullReferenceException>(() => RegistryKeyEx.GetIntValue(RegistryHive.CurrentUser, key, "Missing"));

				using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(@"Software\WelmeVioTests", true))
				{
					string name = key.Substring(key.LastIndexOf('\\') + 1);
					RegistryKeyEx.RenameSubKey(parent, name, name + "New");
				}
				Assert.False(RegistryKeyEx.DoesKeyExist(RegistryHive.CurrentUser, key));
				Assert.Equal(8092, RegistryKeyEx.GetIntValue(RegistryHive.CurrentUser, key + @"New\Sub", "Port"));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(key, false);
				Registry.CurrentUser.DeleteSubKeyTree(key + "New", false);
			}
		}
	}
}
