using System;
using System.IO;
using MountToolLib.Providers.VHD;
using MountToolLib.Traverser;
using Xunit;
using TPath = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.MountToolLib
{
	public class WinImageBackupTraverserTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-winimage-" + Guid.NewGuid().ToString("N"));

		public WinImageBackupTraverserTests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		/// <summary>
		/// A volume's disk image in a Windows image backup folder is named after the volume's GUID:
		/// the .vhd file where there is one, else the .vhdx; where neither is there the .vhdx name
		/// comes back all the same (opening it fails later).
		/// </summary>
		[Fact]
		public void AVolumeImageIsFoundByItsGuidVhdFirst()
		{
			string volume = Guid.NewGuid().ToString();
			TPath backup = TPath.FromString(root);

			Assert.EndsWith(volume + ".vhdx", WinImageBackupTraverser.LocateVhdOrVhdxFile(backup, volume).LogicalPath);

			File.WriteAllBytes(Path.Combine(root, volume + ".vhdx"), new byte[512]);
			Assert.EndsWith(volume + ".vhdx", WinImageBackupTraverser.LocateVhdOrVhdxFile(backup, volume).LogicalPath);

			File.WriteAllBytes(Path.Combine(root, volume + ".vhd"), new byte[512]);
			Assert.EndsWith(volume + ".vhd", WinImageBackupTraverser.LocateVhdOrVhdxFile(backup, volume).LogicalPath);
		}

		/// <summary>
		/// A path inside a Windows image backup names the location the user chose: the folder
		/// before WindowsImageBackup, whatever its case; a path outside one stays as it is.
		/// </summary>
		[Fact]
		public void ABackupsLocationIsThePathBeforeItsWindowsImageBackupFolder()
		{
			Assert.Equal(@"E:\Backups", VHDBackupHelper.TrimWindowsImageBackupFolderFromPath(@"E:\Backups\WindowsImageBackup\PC1"));
			Assert.Equal(@"E:\", VHDBackupHelper.TrimWindowsImageBackupFolderFromPath(@"E:\windowsimagebackup"));
			Assert.Equal(@"\\nas\share", VHDBackupHelper.TrimWindowsImageBackupFolderFromPath(@"\\nas\share\WindowsImageBackup\PC1\Backup 2020-03-04 090500"));
			Assert.Equal(@"E:\Images", VHDBackupHelper.TrimWindowsImageBackupFolderFromPath(@"E:\Images"));
		}
	}
}
