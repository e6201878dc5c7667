using System;
using System.Diagnostics;
using System.IO;
using WelmeVio.Config;
using Xunit;

namespace WelmeVio.Tests.CloudTestProgram
{
	/// <summary>
	/// CloudTest run as a user runs it, against its "local" provider: a folder standing in for the
	/// cloud, named in the CloudTest.xml of its working folder.
	/// </summary>
	[Collection("Settings directory")]
	public class CloudTestProgramTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-cloudtest-" + Guid.NewGuid().ToString("N"));

		public CloudTestProgramTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "store"));
			Directory.CreateDirectory(Path.Combine(m_root, "source"));
			File.WriteAllText(Path.Combine(m_root, "CloudTest.xml"),
				"<CloudTest><MachineName>pc1</MachineName><Account name=\"loc\" provider=\"local\"><Path>" + Path.Combine(m_root, "store") + "</Path></Account></CloudTest>");
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		private string Run(string arguments)
		{
			string program = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(CloudTestProgramTests).Assembly.Location), "..", "..", "..", "..", "src", "CloudTest", "bin", "Debug", "net48", "CloudTest.exe"));
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = m_root,
			};
			using (Process cloudTest = Process.Start(start))
			{
				string output = cloudTest.StandardOutput.ReadToEnd();
				Assert.True(cloudTest.WaitForExit(120000));
				return output;
			}
		}

		/// <summary>
		/// A backup given a plain name is kept under that name, and listbackups shows it so.
		/// </summary>
		[Fact]
		public void ABackupWithAPlainName_IsKeptUnderItsName()
		{
			string source = Path.Combine(m_root, "source");
			File.WriteAllText(Path.Combine(source, "a.txt"), "first");
			Run("init loc box -p:secret");
			Run("backup loc box monday \"" + source + "\" -p:secret");

			string list = Run("listbackups loc box -p:secret");

			Assert.Contains("pc1/monday/0", list);
		}
	}
}
