using System;
using WelmeVio.Tests.BA.Jobs;
using Xunit;

namespace WelmeVio.Tests.PrineRex
{
	[Collection("Settings directory")]
	public class ScheduledJobTests
	{
		[Fact]
		public void TheServiceStartsAJobWhenItsScheduledTimeComes()
		{
			using (BAServiceWithClient service = new BAServiceWithClient())
			{
				DateTime now = DateTime.Now;
				DateTime at = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddSeconds(10);
				string name = "Scheduled " + Guid.NewGuid().ToString("N");
				string key = service.Client.AddDailyJob(name, at.TimeOfDay, false);
				string firstExecution = key + ".1";
				Func<string, bool> starting = title => title == string.Format("Starting job '{0}' for schedule time '{1:MM/dd/yyyy HH:mm}'", name, at);

				Assert.Null(service.WaitForLogTitle(starting, 1));

				// The BA daemon checks the jobs every 5 seconds; the executor it launches is not
				// here, but the execution is started and kept in the history.
				Assert.NotNull(service.WaitForLogTitle(starting, (int)(at - DateTime.Now).TotalSeconds + 20));
				object[] execution = service.Client.Execution(firstExecution);
				Assert.Equal(name, execution[0]);
				Assert.Equal(at, execution[1]);
				Assert.True((DateTime)execution[2] >= at);
			}
		}
	}
}
