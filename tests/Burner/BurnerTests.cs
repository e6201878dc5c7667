using System.Collections.Generic;
using WelmeVio.Burner;
using Xunit;

namespace WelmeVio.Tests.BurnerTests
{
	public class BurnerTests
	{
		[Fact]
		public void BurningToALetterWithNoRecorderReportsNoDrive()
		{
			var messages = new List<string>();
			var burner = new UDFBurner { DriveLetter = 'Q', BurnFile = "backup.zip" };
			burner.BurnerMessage += messages.Add;

			Assert.Throws<NoDriveException>(() => burner.Burn());
			Assert.Contains("No burner device was found with drive letter Q:", messages);
		}
	}
}
