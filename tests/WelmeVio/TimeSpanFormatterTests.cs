using System;
using WelmeVio.Text;
using Xunit;

namespace WelmeVio.Tests.Core
{
	public class TimeSpanFormatterTests
	{
		[Fact]
		public void DurationsFoldDaysIntoHoursOrPrefixThemAndShowSecondsOnlyUnderAMinute()
		{
			TimeSpan longRun = new TimeSpan(1, 2, 5, 3);

			Assert.Equal("26:05:03", TimeSpanFormatter.FormatTimeSpan(longRun));
			Assert.Equal("1d 2:05", TimeSpanFormatter.FormatTimeSpanShortWithOptionalDaysOrSeconds(longRun));
			Assert.Equal("0:45", TimeSpanFormatter.FormatTimeSpanShortWithOptionalDaysOrSeconds(new TimeSpan(0, 45, 30)));
			Assert.Equal("59s", TimeSpanFormatter.FormatTimeSpanShortWithOptionalDaysOrSeconds(TimeSpan.FromMilliseconds(59900)));
		}
	}
}
