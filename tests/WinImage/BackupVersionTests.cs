using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.BA.WinImage;
using Xunit;

namespace WelmeVio.Tests.WinImage
{
	public class BackupVersionTests
	{
		[Fact]
		public void AVersionIsKnownByItsIdAndLabelOnly()
		{
			var listed = new BackupVersion("Wed 17/11/2010 12:15 PM", "X:", null, "11/17/2010-02:15");
			var again = new BackupVersion("17/11/2010 12:15", @"\\?\Volume{1}", "", "11/17/2010-02:15");
			var labelled = new BackupVersion("Wed 17/11/2010 12:15 PM", "X:", "weekly", "11/17/2010-02:15");

			Assert.True(listed == again);
			Assert.Equal(listed.GetHashCode(), again.GetHashCode());
			Assert.True(listed != labelled);
			Assert.False(listed == null);
			Assert.False(listed.Equals("11/17/2010-02:15"));
		}
	}

	public class BareMetalRequiredVolumesInfoTests
	{
		[Fact]
		public void TheRequiredVolumesFoundCanBeResetAndFoundAgain()
		{
			var info = new BareMetalRequiredVolumesInfo();
			info.Value = new BareMetalRequiredVolumes(null, new[] { "System Reserved" });

			info.Reset();
			Assert.Equal(BareMetalVolumesInfoObjectState.None, info.State);
			Assert.True(info.Value.IsEmpty);

			info.Value = new BareMetalRequiredVolumes(null, new[] { "System Reserved" });
			Assert.True(info.WaitForValueFiveMins());
		}
	}
}
