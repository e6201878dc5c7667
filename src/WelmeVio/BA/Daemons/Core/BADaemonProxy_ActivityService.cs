/*
 * Client proxy for the daemon's activity service. Each method sends a command with a matching name
 * through the shared invoke path of BADaemonProxy_Base and casts the reply, so it gets the same
 * connection-error handling. When the proxy is redirected, GetService returns the Activities proxy
 * of FlexibleBADaemonProxy.Instance with no sponsorship, instead of the daemon's own
 * ActivityService.
 */
using System;
using WelmeVio.Activities;
using WelmeVio.Activities.RemoteWrappers;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

namespace WelmeVio.BA.Daemons.Core
{
	[Serializable]
	public class BADaemonProxy_ActivityService : BADaemonProxy_Base
	{
		public BADaemonProxy_ActivityService(BADaemonProxy_Base source)
			: base(source)
		{
		}

		/// <summary>
		/// Unless the proxy is redirected, the command's daemon must be a BACommandDaemon, because
		/// it is cast to reach ActivityService.
		/// </summary>
		public override object GetService(IDaemonCommand daemonCommand)
		{
			if (redirected)
				return FlexibleBADaemonProxy.Instance.Activities.WithNoSponsorship;
			else
				return ((BACommandDaemon)daemonCommand.CommandDaemon).ActivityService;
		}

		public virtual void AddActivity(Activity activity)
		{
			Invoke("AddActivity", new CommandParameter("activity", activity));
		}

		public virtual bool RemoveActivity(Activity activity)
		{
			return (bool)Invoke("RemoveActivity", new CommandParameter("activity", activity));
		}

		/// <summary>
		/// numberToRetrieve is sent unchanged, and the daemon decides how many ended activities
		/// come back.
		/// </summary>
		public virtual Activity[] ListEndedActivities(int numberToRetrieve)
		{
			return (Activity[])Invoke("ListEndedActivities", new CommandParameter("numberToRetrieve", numberToRetrieve));
		}

		public virtual Activity[] ListActiveActivities()
		{
			return (Activity[])Invoke("ListActiveActivities");
		}

		public virtual Activity FetchActivityByGuid(Guid activityGuid)
		{
			return (Activity)this.Invoke("FetchActivityByGuid", new CommandParameter("activityGuid", activityGuid));
		}

		public virtual Activity FetchActivityByKey(string key)
		{
			return (Activity)this.Invoke("FetchActivityByKey", new CommandParameter("key", key));
		}

		public virtual Activity FetchActivityByKeyIncludeEnded(string key)
		{
			return (Activity)this.Invoke("FetchActivityByKeyIncludeEnded", new CommandParameter("key", key));
		}

		public virtual Activity FetchActivityByDescription(string description)
		{
			return (Activity)Invoke("FetchActivityByDescription", new CommandParameter("description", description));
		}

		public virtual SponsorableActivityCollection CreateServerSideActivity(
			string key,
			string description)
		{
			// This command keeps its result as a reference to the server-side collection
			// (IsRemoteReturnValue), unlike the other calls in this class.
			SponsorableActivityCollection activities =
				 (SponsorableActivityCollection)Invoke(
				 ParameterizedDaemonCommandOptions.IsRemoteReturnValue,
				 "CreateServerSideActivity",
				 new CommandParameter("key", key),
				 new CommandParameter("description", description));

			// A null result skips sponsorship registration but is still passed to
			// RemoteActivityWrapper.Wrap.
			if (activities != null)
			{
				SponsorshipManager.RegisterIfClientCares(activities);
			}

			return RemoteActivityWrapper.Wrap(activities);
		}

		public virtual DateTime GetListLastUpdatedTime()
		{
			return (DateTime)Invoke("GetListLastUpdatedTime");
		}

		public virtual DateTime GetLastCompletedTime()
		{
			return (DateTime)Invoke("GetLastCompletedTime");
		}

		public virtual DateTime GetLastStatusChangedTime()
		{
			return (DateTime)Invoke("GetLastStatusChangedTime");
		}

		/// <summary>
		/// The daemon's lease information comes back as one string, not as structured data.
		/// </summary>
		public virtual string GetLeaseInfoForActivities()
		{
			return (string)Invoke("GetLeaseInfoForActivities");
		}
	}
}
