using System;
using WelmeVio.BA.CryptoSafeGuard;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	/// <summary>
	/// What a job's scans leave for the next one (the result header's previous safe scans): each
	/// safe scan counts one more in a row, an unsafe one starts the count again.
	/// </summary>
	[Collection("Settings directory")]
	public class ScanCountsTests
	{
		[Fact]
		public void SafeScansOfAJobAreCountedUntilAnUnsafeOne()
		{
			CryptoSafeGuardSettings settings = CryptoSafeGuardSettings.GetInstance();
			string job = new Random().Next(1000, 100000).ToString();

			settings.SafeScanComplete(job);
			settings.SafeScanComplete(job);
			Assert.Equal(2, settings.GetNumberOfConsecutiveSafeScans(job));

			settings.UnsafeScanComplete(job);
			Assert.Equal(0, settings.GetNumberOfConsecutiveSafeScans(job));
		}
	}
}
