using System;
using System.Collections.Generic;
using Microsoft.Win32;
using WelmeVio.BA.WinImage;
using Xunit;

namespace WelmeVio.Tests.WinImage
{
	public class ApplicationSupportRegistryTests : IDisposable
	{
		const string AppSupportKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\WindowsServerBackup\Application Support";
		readonly Guid writer = Guid.NewGuid();
		readonly Guid otherWriter = Guid.NewGuid();

		public void Dispose()
		{
			ApplicationSupportRegistry.DeregisterApplication(writer);
			ApplicationSupportRegistry.DeregisterApplication(otherWriter);
		}

		RegistryKey WriterKey(Guid guid)
		{
			return Registry.LocalMachine.OpenSubKey(AppSupportKey + @"\{" + guid + "}", true);
		}

		[Fact]
		public void AWriterRegisteredForTheImageBackupIsKeptAndCanBePutBack()
		{
			ApplicationSupportRegistry.RegisterApplication(writer, "SQL Server", true);
			// a second registration leaves the first one's name alone
			ApplicationSupportRegistry.RegisterApplication(writer, "Something else", false);
			Assert.True(ApplicationSupportRegistry.IsRegistered(writer));
			Assert.Equal("SQL Server", ApplicationSupportRegistry.GetApplicationID(writer));
			using (RegistryKey key = WriterKey(writer)) key.SetValue("Flags", 7, RegistryValueKind.DWord);

			// taken out for a backup: the key is gone, what it held comes back
			ApplicationSupportRegistry.AppInfo saved = ApplicationSupportRegistry.DeleteRegisteredApplicationIfCanRestore(writer);
			Assert.False(ApplicationSupportRegistry.IsRegistered(writer));
			Assert.Equal(3, saved.values.Count);

			ApplicationSupportRegistry.RestoreRegisteredApplications(new[] { saved });
			Assert.Equal("SQL Server", ApplicationSupportRegistry.GetApplicationID(writer));
			using (RegistryKey key = WriterKey(writer))
			{
				Assert.Equal(7, key.GetValue("Flags"));
				Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Flags"));
			}
		}

		[Fact]
		public void AWriterThatCouldNotBeRebuiltStaysRegistered()
		{
			ApplicationSupportRegistry.RegisterApplication(writer, "Exchange", false);
			using (RegistryKey key = WriterKey(writer)) key.SetValue("Blob", new byte[] { 1, 2 }, RegistryValueKind.Binary);
			ApplicationSupportRegistry.RegisterApplication(otherWriter, "Hyper-V", false);

			List<ApplicationSupportRegistry.AppInfo> saved = ApplicationSupportRegistry.DeleteAllRegisteredApplicationsIfCanRestore(new List<Guid> { otherWriter });

			Assert.DoesNotContain(saved, app => app.writerGuid == writer || app.writerGuid == otherWriter);
			Assert.True(ApplicationSupportRegistry.IsRegistered(writer));
			Assert.True(ApplicationSupportRegistry.IsRegistered(otherWriter));
		}
	}
}
