using System;
using System.IO;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio;
using WelmeVio.Functional;
using WelmeVio.VHDContainer;
using Xunit;

namespace WelmeVio.Tests.VHDContainerTests
{
	public class VHDContainerTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-vhdcontainer-" + Guid.NewGuid().ToString("N"));

		public VHDContainerTests()
		{
			Directory.CreateDirectory(root);
			ExceptionCatchingProgram.DefaultPreInitialize();
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		/// <summary>
		/// A container over a local folder: the container file lies in that folder under its fixed
		/// name, sized as the local folder's registered capability says. Mounting it first needs a
		/// virtual disk API or the RealSCSI driver; with neither here the mount fails with the
		/// RealSCSI-not-installed condition, nothing is made in the folder and the destination has
		/// no path to back up to.
		/// </summary>
		[Fact]
		public void TheContainerLiesInTheWrappedFolderAndWithoutAMountApiTheMountFails()
		{
			LocalDirectoryForDirectory folder = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			folder.DestinationPath = root;
			VHDContainerDestination container = new VHDContainerDestination(folder);

			Assert.Equal(Path.Combine(root, "VHDContainer.vhdx"), container.ContainerFile.Replace('\\', '/'));
			Assert.False(container.UseAllAvailableSpace);

			DestinationCheckSection report = new DestinationCheckSection();
			MountResult result = container.Actions.Mount(new Maybe<BackupReportSection>(report));

			Assert.False(result.Success);
			Assert.True(report.ContainsCondition(BackupConditionEnum.VHDCONTAINER_REALSCSI_NOT_INSTALLED));
			Assert.Equal(string.Empty, container.DestinationPath);
			Assert.False(File.Exists(Path.Combine(root, "VHDContainer.vhdx")));
		}
	}
}
