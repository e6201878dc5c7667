// This file was generated via the tool 'Proxy Generator'.
// DO NOT EDIT MANUALLY. You will lose the changes made to this file when you regenerate it!

using System;
using System.Web.Hosting;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using WelmeVio.Activities;

using WelmeVio.BA.Activities;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

namespace WelmeVio.BA.Daemons.Core
{
	//GENERATION: CLASS_BEGIN
	//GENERATION: SERVICELOCATOR_BEGIN (GetService)
	[System.Serializable]
	public class BADaemonProxy_ActivityServiceSubscriptionProxy : BADaemonProxy_Base
	{
		public
		BADaemonProxy_ActivityServiceSubscriptionProxy(BADaemonProxy_Base source) : base(source) {}

		#region Service Locator
		public override object GetService(IDaemonCommand daemonCommand)
		{
			if (redirected)
				return WelmeVio.BA.Activities.ActivityServiceSubscriptionProxy.Instance;

			return ((BACommandDaemon) daemonCommand.CommandDaemon).ActivityService;
		}
		#endregion
	//GENERATION: SERVICELOCATOR_END


		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool SubscribeToActivity(Guid activityGuid, string key, Guid clientId, ActivityChangedEventHandler statusChangedEventHandler,
			ActivityChangedEventHandler progressChangedEventHandler, ActivityChangedEventHandler detailChangedEventHandler, ActivityTreeChangedEventHandler treeChangedEventHandler) {
			LeaseManager.Instance.Register(statusChangedEventHandler);
			LeaseManager.Instance.Register(progressChangedEventHandler);
			LeaseManager.Instance.Register(detailChangedEventHandler);
			LeaseManager.Instance.Register(treeChangedEventHandler);

			return (bool) Invoke(
				"SubscribeToActivity",
				new CommandParameter("activityGuid", activityGuid),
				new CommandParameter("key", key),
				new CommandParameter("clientId", clientId),
				new CommandParameter("statusChangedEventHandler", statusChangedEventHandler, CommandParameterOptions.InputOutput),
				new CommandParameter("progressChangedEventHandler", progressChangedEventHandler, CommandParameterOptions.InputOutput),
				new CommandParameter("detailChangedEventHandler", detailChangedEventHandler, CommandParameterOptions.InputOutput),
				new CommandParameter("treeChangedEventHandler", treeChangedEventHandler, CommandParameterOptions.InputOutput)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool SubscribeToActivitylist(Guid clientId, ActivitiesChangedEventHandler activitiesChangedEventHandler) {
			LeaseManager.Instance.Register(activitiesChangedEventHandler);

			return (bool) Invoke(
				"SubscribeToList",
				new CommandParameter("clientId", clientId),
				new CommandParameter("activitiesChangedEventHandler", activitiesChangedEventHandler, CommandParameterOptions.InputOutput)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool UnsubscribeFromActivity(Guid activityGuid, string key, Guid clientId, ActivityChangedEventHandler statusChangedEventHandler,
			ActivityChangedEventHandler progressChangedEventHandler, ActivityChangedEventHandler detailChangedEventHandler, ActivityTreeChangedEventHandler treeChangedEventHandler) {
			LeaseManager.Instance.Unregister(statusChangedEventHandler);
			LeaseManager.Instance.Unregister(progressChangedEventHandler);
			LeaseManager.Instance.Unregister(detailChangedEventHandler);
			LeaseManager.Instance.Unregister(treeChangedEventHandler);

			return (bool) Invoke(
				"UnsubscribeFromActivity",
				new CommandParameter("activityGuid", activityGuid),
				new CommandParameter("key", key),
				new CommandParameter("clientId", clientId),
				new CommandParameter("statusChangedEventHandler", statusChangedEventHandler, CommandParameterOptions.OutputOnly),
				new CommandParameter("progressChangedEventHandler", progressChangedEventHandler, CommandParameterOptions.OutputOnly),
				new CommandParameter("detailChangedEventHandler", detailChangedEventHandler, CommandParameterOptions.OutputOnly),
				new CommandParameter("treeChangedEventHandler", treeChangedEventHandler, CommandParameterOptions.OutputOnly)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool UnsubscribeFromActivityList(Guid clientId, ActivitiesChangedEventHandler activitiesChangedEventHandler) {
			LeaseManager.Instance.Unregister(activitiesChangedEventHandler);

			return (bool) Invoke(
				"UnsubscribeFromList",
				new CommandParameter("clientId", clientId),
				new CommandParameter("activitiesChangedEventHandler", activitiesChangedEventHandler, CommandParameterOptions.OutputOnly)
			);
		}

	//GENERATION: CLASS_END
	}
}
