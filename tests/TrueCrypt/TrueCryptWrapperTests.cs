using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.TrueCrypt;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.TrueCrypt
{
	public class TrueCryptWrapperTests : IDisposable
	{
		readonly string installDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tc-" + Guid.NewGuid().ToString("N"));

		public TrueCryptWrapperTests()
		{
			Directory.CreateDirectory(installDir);
		}

		public void Dispose()
		{
			Directory.Delete(installDir, true);
		}

		/// <summary>
		/// Puts a TrueCrypt.exe in the install folder that logs its arguments and exits with the
		/// given code.
		/// </summary>
		string FakeTrueCrypt(int exitCode)
		{
			string exe = System.IO.Path.Combine(installDir, "TrueCrypt.exe");
			File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$*\" >> \"" + exe + ".log\"\necho mounting\nexit " + exitCode + "\n");
			System.Diagnostics.Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
			return exe + ".log";
		}

		TrueCryptWrapper Wrapper(List<string> output)
		{
			var options = new Options { GetPathsFromRegistry = false, TrueCryptInstallPath = Path.FromString(installDir), Quit = true, Silent = true, ReadOnly = true };
			var wrapper = new TrueCryptWrapper(options);
			wrapper.OutputEvent += line => { lock (output) output.Add(line); };
			return wrapper;
		}

		[Fact]
		public void MountRunsTrueCryptWithTheVolumeAndHidesThePassword()
		{
			string log = FakeTrueCrypt(0);
			var output = new List<string>();

			ErrorCode result = Wrapper(output).Mount(Path.FromString(@"C:\vaults\my vault.tc"), "se\"cret", 'T');

			Assert.Equal(ErrorCode.SUCCESS, result);
			Assert.Equal(new[] { "/quit /silent /mountoption readonly /volume C:\\vaults\\my vault.tc /password se\"cret /letter T" }, File.ReadAllLines(log));
			string echoed = output[0];
			Assert.Contains("/volume \"C:\\vaults\\my vault.tc\"", echoed);
			Assert.Contains("/password \"***\"", echoed);
			Assert.DoesNotContain("cret", echoed);
		}

		[Fact]
		public void AFailedMountIsTriedOnceMoreAndItsCodeComesBack()
		{
			string log = FakeTrueCrypt((int)ErrorCode.PASSWORD_WRONG);

			ErrorCode result = Wrapper(new List<string>()).Mount(Path.FromString(@"C:\vaults\v.tc"), "wrong", 'T');

			Assert.Equal(ErrorCode.PASSWORD_WRONG, result);
			Assert.Equal(2, File.ReadAllLines(log).Length);
		}

		[Fact]
		public void WithoutTrueCryptInstalledNothingRuns()
		{
			Assert.Equal(ErrorCode.NOT_INSTALLED, Wrapper(new List<string>()).Mount(Path.FromString(@"C:\vaults\v.tc"), "pw", 'T'));
		}
	}
}
