using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WelmeVio.Tests.ManualLauncher
{
	public class ManualLauncherTests
	{
		private static string LauncherPath()
		{
			return Path.Combine(Path.GetDirectoryName(typeof(ManualLauncherTests).Assembly.Location), "..", "..", "..", "..", "043_PrineRexManualLauncher", "bin", "Debug", "net48", "PrineRexManualLauncher.exe");
		}

		/// <summary>
		/// The launcher needs the job to run: started with nothing, as from a shortcut with no job,
		/// it stops at once with its argument error, before any service connection or message box.
		/// </summary>
		[Fact]
		public void WithoutAJobTheLauncherStopsBeforeReachingTheService()
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + LauncherPath() + "\"")
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
			};
			using (Process launcher = Process.Start(start))
			{
				string output = launcher.StandardOutput.ReadToEnd() + launcher.StandardError.ReadToEnd();
				Assert.True(launcher.WaitForExit(60000));

				Assert.NotEqual(0, launcher.ExitCode);
				Assert.Contains("System.ArgumentException", output);
				Assert.DoesNotContain("PostInitialize", output);
			}
		}
	}
}
