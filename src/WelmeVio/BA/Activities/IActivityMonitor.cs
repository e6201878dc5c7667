/*
 * Contract for a view that binds to a local or remote activity, groups sub-activities, and resets.
 */
using System;

namespace WelmeVio.BA.Activities
{
	public interface IActivityMonitor
	{
		void BindToActivity(WelmeVio.Activities.Activity activity);

		void BindToActivity(Guid remoteActivityGuid, string remoteServer, int tcpPort);

		bool GroupSubActivities
		{
			get;
			set;
		}

		void Reset();
	}
}
