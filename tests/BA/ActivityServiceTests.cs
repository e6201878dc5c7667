using System;
using System.Collections.Generic;
using WelmeVio.Activities;
using Xunit;

namespace WelmeVio.Tests.BA
{
	public class ActivityServiceTests
	{
		[Fact]
		public void AJobRunsInTheListAndMovesToTheEndedOnesWhenItEnds()
		{
			ActivityService service = ActivityService.GetInstance();
			Guid client = Guid.NewGuid();
			List<string> heard = new List<string>();
			Assert.True(service.SubscribeToList(client, (sender, args) => heard.Add((args.ActivityAdded ? "added " : "removed ") + args.ChangedActivity.Key)));
			Assert.False(service.SubscribeToList(client, (sender, args) => { }));

			SponsorableActivityCollection job = service.CreateServerSideActivity("job-" + client, "Backup job");
			ActivityAtomic copy = job.AddActivityAtomic("copy", "Copying");
			copy.Start();
			copy.End(ActivityStatus.Success);
			Assert.Same(job, service.FetchActivityByKey(job.Key));

			job.End(ActivityStatus.Warning);
			service.UnsubscribeFromList(client, null);
			Assert.Null(service.FetchActivityByKey(job.Key));
			Assert.Same(job, service.FetchActivityByKeyIncludeEnded(job.Key));
			Assert.Same(job, service.ListEndedActivities(1)[0]);
			Assert.DoesNotContain(job, service.ListActiveActivities());
			Assert.Equal(new[] { "added " + job.Key, "removed " + job.Key }, heard);
		}

		[Fact]
		public void AClientTakesOffItsActivityHandlersByItsIdAlone()
		{
			ActivityService service = ActivityService.GetInstance();
			ActivityAtomic activity = new ActivityAtomic("restore-" + Guid.NewGuid(), "Restoring");
			service.AddActivity(activity);
			Guid client = Guid.NewGuid();
			int heard = 0;
			Assert.True(service.SubscribeToActivity(activity.Guid, null, client, (s, a) => heard++, null, null, null));
			activity.Start();
			Assert.True(service.UnsubscribeFromActivity(Guid.Empty, activity.Key, client, (s, a) => { }, null, null, null));
			activity.End(ActivityStatus.Success);

			Assert.Equal(1, heard);
			Assert.False(service.SubscribeToActivity(Guid.Empty, "no such activity", client, null, null, null, null));
		}
	}
}
