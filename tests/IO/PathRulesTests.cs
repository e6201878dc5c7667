using System;
using WelmeVio.IO;
using Xunit;

namespace WelmeVio.Tests.IOTests
{
	public class PathRulesTests
	{
		[Fact]
		public void UncAndVolumeGuidPathsAreToldApartFromDevicePaths()
		{
			Assert.True(PathHandler.IsUNCPath(@"\\srv\share\dir"));
			Assert.True(PathHandler.IsUNCPath(@"\\?\UNC\srv\share"));
			Assert.False(PathHandler.IsUNCPath(@"\\?\C:\dir"));
			Assert.False(PathHandler.IsUNCPath(@"\\.\PhysicalDrive0"));
			Assert.False(PathHandler.IsUNCPath(@"C:\dir"));
			Assert.True(PathHandler.IsVolumeGuidPath(@"\\?\volume{2c6e3f4a-0000-0000-0000-100000000000}\"));
			Assert.False(PathHandler.IsVolumeGuidPath(@"\\?\C:\"));
			Assert.True(PathHandler.IsNetworkPath(@"\\srv\share"));
		}

		[Fact]
		public void RootsOfDriveAndUncPaths()
		{
			Assert.Equal(@"C:\", PathHandler.GetRootPath(@"C:\Windows\System32"));
			Assert.Equal(@"\\SERVER", PathHandler.GetRootPath(@"\\SERVER\HP LaserJet"));
			Assert.Equal(@"\\srv\share", PathHandler.GetRootUNCShare(@"\\srv\share\dir\file.txt"));
			Assert.True(PathHandler.isRoot("C:"));
			Assert.True(PathHandler.isRoot(@"c:\"));
			Assert.False(PathHandler.isRoot(@"C:\dir"));
			Assert.False(PathHandler.isRoot(@"dir\file"));
		}

		[Fact]
		public void RootedMeansADriveWithItsSeparatorOrALeadingSeparator()
		{
			Assert.True(PathHandler.IsPathRooted(@"C:\target"));
			Assert.True(PathHandler.IsPathRooted("D:"));
			Assert.True(PathHandler.IsPathRooted(@"\\srv\share"));
			Assert.False(PathHandler.IsPathRooted("C:target"));
			Assert.False(PathHandler.IsPathRooted(@"backups\target"));
		}

		[Fact]
		public void SanitizingFoldsSeparatorsButKeepsTheUncStart()
		{
			Assert.Equal(@"\\srv\share\dir\file", PathHandler.SanitizePath(@" \\srv\\share//dir\\\file "));
			Assert.Equal(@"C:\Backups\", PathHandler.SanitizePath(@"C:\\Backups\\"));
			Assert.Equal("share", PathHandler.GetFileNameFromFullPath(@"\\server\share\"));
		}

		[Fact]
		public void InvalidNameCharactersAreReplacedAndSeparatorsOnlyWhenAsked()
		{
			Assert.Equal("Job- a-b-", PathHandler.RemoveInvalidChars("Job: a/b?", PathHandler.VolumeSeparatorCharHandling.RemoveAll, PathHandler.DirectorySeparatorCharHandling.RemoveAll, "-"));
			Assert.Equal("Job: a/b-", PathHandler.RemoveInvalidChars("Job: a/b?", PathHandler.VolumeSeparatorCharHandling.Keep, PathHandler.DirectorySeparatorCharHandling.Keep, "-"));
			Assert.True(PathHandler.IsValidPath(@"C:\dir\file.txt"));
			Assert.False(PathHandler.IsValidPath(@"C:\dir\fi:le"));
			Assert.False(PathHandler.IsValidPath(@"C:\dir\*.txt"));
		}

		[Fact]
		public void OnlyWholeAddressesCountAsIPAddresses()
		{
			Assert.True(PathHandler.IsIPAddress("192.168.1.20"));
			Assert.True(PathHandler.IsIPAddress("::1"));
			Assert.False(PathHandler.IsIPAddress("20"));
			Assert.False(PathHandler.IsIPAddress("backupserver"));
		}

		[Fact]
		public void VolumeGuidPathsParseInEveryFormAndBadTextGivesEmpty()
		{
			var guid = new Guid("2c6e3f4a-1b2c-4d5e-8f90-a1b2c3d4e5f6");
			Assert.Equal(guid, new VolumeGuid(@"\\?\Volume{2c6e3f4a-1b2c-4d5e-8f90-a1b2c3d4e5f6}\").Guid);
			Assert.Equal(guid, new VolumeGuid("{2C6E3F4A-1B2C-4D5E-8F90-A1B2C3D4E5F6}").Guid);
			Assert.Equal(new VolumeGuid(guid), new VolumeGuid("2c6e3f4a-1b2c-4d5e-8f90-a1b2c3d4e5f6"));
			Assert.Equal(@"\\?\Volume{2c6e3f4a-1b2c-4d5e-8f90-a1b2c3d4e5f6}\", new VolumeGuid(guid).ToString());
			Assert.True(new VolumeGuid(@"\\?\Volume{not-a-guid}\").IsEmpty);
		}

		[Fact]
		public void DriveLettersAndDiskNumbers()
		{
			Assert.Equal(new DriveLetter('e'), new DriveLetter('E'));
			Assert.NotEqual(DriveLetter.None, new DriveLetter('C'));
			Assert.Equal(@"C:\", new DriveLetter('c').Path);
			Assert.True(new DriveLetter('b').IsAorB);
			Assert.Equal(2u, Volume.GetDriveNum(@"\\?\PhysicalDrive2"));
			Assert.Throws<ArgumentException>(() => Volume.GetDriveNum(@"\\?\PhysicalDrive"));
			Assert.Throws<ArgumentException>(() => new DriveLetter('1'));
		}
	}
}
