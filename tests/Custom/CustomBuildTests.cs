using Microsoft.Win32;
using WelmeVio.Custom;
using WelmeVio.Preferences;
using WelmeVio.PrineRex.Setup;
using Xunit;

namespace WelmeVio.Tests.CustomTests
{
	/// <summary>
	/// The brand a program shows (CustomBuild.Instance), chosen from the registry as the PrineRex
	/// programs set it up at start (their PreInitialize hands the software info provider over).
	/// </summary>
	[Collection("Settings directory")]
	public class CustomBuildTests
	{
		[Fact]
		public void TheBrandNamedInTheRegistryHoldsOnlyBesideItsCheckValueOrTheDefaultMarker()
		{
			var provider = new PrineRexSoftwareInfoProvider();
			CustomBuild.SoftwareInfoProvider = provider;
			object build = Read("CustomBuild"), buildId = Read("CustomBuildId");
			try
			{
				Write("CustomBuildId", null);
				Write("CustomBuild", "ZEN");
				Assert.Equal("PrineRex", CustomBuild.Instance.Name);

				// The first settings save writes the default marker; a trial switch (the name
				// alone, any case) then holds.
				CustomBuild.InitializeTamperResistance();
				CustomBuild.SwitchBuildDuringTrial("fins");
				Assert.Equal("FINS", CustomBuild.Instance.Name);

				// A check value made for one brand keeps a name edited by hand out, and a later
				// settings upgrade doesn't overwrite it.
				Write("CustomBuildId", provider.GetTamperResistantValue("FINS"));
				Write("CustomBuild", "ZEN");
				CustomBuild.InitializeTamperResistance();
				Assert.Equal("PrineRex", CustomBuild.Instance.Name);
				Write("CustomBuild", "FINS");
				Assert.Equal("FINS", CustomBuild.Instance.Name);
			}
			finally
			{
				Write("CustomBuild", build);
				Write("CustomBuildId", buildId);
			}
		}

		private static object Read(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BasicPreferences.GetInstance().PrineRexRegistryKey))
				return key.GetValue(name);
		}

		private static void Write(string name, object value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BasicPreferences.GetInstance().PrineRexRegistryKey))
			{
				if (value == null)
					key.DeleteValue(name, false);
				else
					key.SetValue(name, value);
			}
		}
	}
}
