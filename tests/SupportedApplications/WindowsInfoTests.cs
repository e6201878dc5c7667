using WelmeVio.SupportedApplications;
using Xunit;

namespace WelmeVio.Tests.SupportedApplicationsTests
{
	public class WindowsInfoTests
	{
		[Fact]
		public void PretendValuesOverrideTheMachineAndServerFollowsThePretendVersion()
		{
			var info = new MockWindowsInfo();
			Assert.Equal(WindowsInfo.Instance.WindowsVersion, info.WindowsVersion);
			Assert.Equal(WindowsInfo.Instance.ComputerName, info.ComputerName);

			info.PretendVersion = WindowsVersion.Windows2016;
			info.PretendComputerName = "BACKUPSRV";
			Assert.True(info.IsServer);
			Assert.Equal("BACKUPSRV", info.ComputerName);

			info.PretendVersion = WindowsVersion.WindowsTen;
			Assert.False(info.IsServer);
		}
	}
}
