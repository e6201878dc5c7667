/*
 * Wraps daemon operations as typed methods: each method builds a daemon command, runs it through
 * the base DaemonProxy and casts what comes back. Most commands carry an operation name and named
 * parameters, and the result is read from the returned command's ReturnValue or other fields. A
 * shared instance must be set with SetInstance before GetInstance can return it. The four execute
 * and end paths catch RemotingServerException, raise a static connection-error event, pause one
 * second and rethrow. Mail, net-send and print run asynchronously with a callback that ends the
 * command, and IsServerAvailable polls CheckIsAlive for up to ten attempts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using WelmeVio.Daemons;
using WelmeVio.BA.Daemons.Core.Commands;
using WelmeVio.Logging;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Activities;
using WelmeVio.Commands;
using WelmeVio.Runtime.Remoting;
using WelmeVio.BA.Notifications;
using WelmeVio.VBUtils;
using WelmeVio.Web.Mail;
using WelmeVio.Activities.RemoteWrappers;

namespace WelmeVio.BA.Daemons.Core
{
	
	public class BADaemonProxy : DaemonProxy
	{
		/// <summary>
		/// Static, so handlers registered once hear connection failures from every BADaemonProxy,
		/// including unshared ones made by GetInstance(invoker). It is raised just before the
		/// RemotingServerException is rethrown to the caller.
		/// </summary>
		public static event BADaemonConnectionErrorEventHandler BADaemonConnectionError = null;

		#region StaticInstance handling
		/// <summary>
		/// Shared proxy returned by GetInstance; it stays null until SetInstance runs, so startup
		/// code must call SetInstance first.
		/// </summary>
		static private BADaemonProxy StaticInstance = null;

		/// <summary>
		/// Delegates with dontCauseException false, so this overload throws
		/// InvalidOperationException when no instance has been set.
		/// </summary>
		public static BADaemonProxy GetInstance()
		{
			return GetInstance(false); 
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so this and SetInstance cannot
		/// interleave and a reader never sees a half-finished assignment.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static BADaemonProxy GetInstance(bool dontCauseException)
		{
			if (StaticInstance == null)
			{
				// Lets callers that can cope with no daemon probe for the instance and get null
				// instead of an exception.
				if (dontCauseException)
				{ 
					return null;
				}
				throw new InvalidOperationException("Please call SetInstance before calling GetInstance");
			}
			return StaticInstance;
		}

		/// <summary>
		/// Builds a new proxy around the given invoker without touching StaticInstance; the result
		/// is not shared and callers keep their own reference.
		/// </summary>
		public static BADaemonProxy GetInstance(IDaemonProxyInvoker daemonProxyInvoker)
		{
			return new BADaemonProxy(daemonProxyInvoker);
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void SetInstance(IDaemonProxyInvoker daemonProxyInvoker)
		{
			// Replaces any earlier instance; code that already holds the old proxy keeps using it
			// and its invoker.
			StaticInstance = new BADaemonProxy(daemonProxyInvoker);
		}
		#endregion

		/// <summary>
		/// Private, so the only ways to get a proxy are SetInstance and GetInstance(invoker).
		/// </summary>
		private BADaemonProxy(IDaemonProxyInvoker daemonProxyInvoker) : base(daemonProxyInvoker)
		{}

		#region Daemon Exception handling
		/// <summary>
		/// Begin executing a command on the existing daemon and wait for a command async result.
		/// </summary>
		public override ICommandAsyncResult ExecuteCommandAsync(DaemonCommand command, WelmeVio.Commands.CommandAsyncCallback commandAsyncCallback, object asyncState)
		{
			try
			{
				return base.ExecuteCommandAsync(command, commandAsyncCallback, asyncState);
			}
			catch (RemotingServerException e)
			{
				// Only RemotingServerException takes this path; other exceptions pass straight
				// through with no event and no pause. Subscribers run first, then the caller's
				// thread is held for one second before the exception propagates.
				OnBADaemonConnectionError();
				Thread.Sleep(1000); 
				throw e; 
			}
		}

		/// <summary>
		/// This is run synchonously. The command returned has a bool field called ReturnValue containing the return value.
		/// If the OutChannel or Outbound Queue Parameters were specified then those can be read also - 
		/// permission to access the relevant memory or queue will be granted just prior to execution.
		/// </summary>
		public override DaemonCommand ExecuteCommandSync(DaemonCommand command)
		{
			try
			{
				return base.ExecuteCommandSync(command);
			}
			catch (RemotingServerException e)
			{
				// Same handling as the async path: notify, wait one second, rethrow, so each
				// remoting failure costs the caller at least a second.
				OnBADaemonConnectionError();
				Thread.Sleep(1000); 
				throw e; 
			}
		}

		/// <summary>
		/// This is run synchonously. The command returned has a bool field called ReturnValue containing the return value.
		/// If the OutChannel or Outbound Queue Parameters were specified then those can be read also - 
		/// permission to access the relevant memory or queue will be granted just prior to execution.
		/// </summary>
		public override DaemonCommand ExecuteCommandSync(DaemonCommand command, TimeSpan timeout)
		{
			try
			{
				return base.ExecuteCommandSync(command, timeout);
			}
			catch(RemotingServerException e)
			{
				// Same handling for the timed overload; the timeout is passed unchanged to the
				// base call.
				OnBADaemonConnectionError();
				Thread.Sleep(1000); 
				throw e; 
			}
		}

		/// <summary>
		/// This is run asynchonously. The command returned has a bool field called ReturnValue containing the return value.
		/// </summary>
		public override DaemonCommand EndInvoke(ICommandAsyncResult asyncResult)
		{
			try
			{
				return base.EndInvoke(asyncResult);
			}
			catch (RemotingServerException e)
			{
				// Ending an async command can also surface the remoting failure, so it gets the
				// same notify, pause and rethrow.
				OnBADaemonConnectionError();
				Thread.Sleep(1000); 
				throw e; 
			}
		}

		private void OnBADaemonConnectionError()
		{
			// Sends this proxy as sender with fresh, empty event args on each failure.
			IDesign.Helpers.EventsHelper.UnsafeFire( BADaemonConnectionError, this, new BADaemonConnectionErrorEventArgs() );
		}
		#endregion		

		public virtual bool CheckIsAlive()
		{
			// Success is read from the returned command's CommandSuccessful flag, not from
			// ReturnValue.
			CheckIsAliveCommand command = new CheckIsAliveCommand();
			command = (CheckIsAliveCommand)ExecuteCommandSync( command );
			return command.CommandSuccessful;
		}

		public virtual void RefreshStaticSettings()
		{
			RefreshStaticSettingsCommand command = new RefreshStaticSettingsCommand();
			// Started with no callback and no state, so the method returns at once and nothing
			// here waits for or ends the command.
			ExecuteCommandAsync( command, null, null);
		}

		public virtual void GrantLogonAsBatchToBAUI()
		{
			GrantLogonAsBatchToBAUICommand command = new GrantLogonAsBatchToBAUICommand();
			ExecuteCommandAsync(command, null, null);
		}

		 
		#region Job
		public virtual string AddJob(BackupJob job)
		{
            string method = "AddJob";
            // The string names the operation the job service runs, and each parameter is keyed by
            // name, so both must match what the daemon side expects. The returned command replaces
            // the local one, and the 'as' cast gives null instead of throwing if ReturnValue is
            // missing or of another type.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("job", job));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync( command );
			return command.ReturnValue as string;
		}

		public virtual string AddJobFromTemplate(string jobXml, string jobName)
		{
			string method = "AddJobFromTemplate";
			// Sends the job as XML text plus a name, unlike AddJob, which sends a BackupJob
			// object.
			Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("jobXml", jobXml), new DaemonCommandParameter("jobName", jobName));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
			return command.ReturnValue as string;
		}

		public virtual string CloneJob(string keyToClone, string newName, string newDescription)
		{
            string method = "CloneJob";
            // Three named parameters; the key selects the job to copy and the two strings set the
            // copy's name and description.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("keyToClone", keyToClone), new DaemonCommandParameter("newName", newName), new DaemonCommandParameter("newDescription",newDescription));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync( command );
			return command.ReturnValue as string;
		}

		public virtual string CloneJobFromClient(BackupJob job, String newName)
		{
            string method = "CloneJobFromClient";
            // Sends the whole BackupJob from the client, not a key, together with the new name.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("job", job), new DaemonCommandParameter("newName", newName));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync( command );
			return command.ReturnValue as string;
		}

        public virtual bool CancelJobExecution(string executionKey)
        {
            string method = "CancelJobExecution";
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("executionKey", executionKey));
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
            // Unboxing with (bool) throws NullReferenceException if ReturnValue is null, so a
            // missing result becomes an exception here.
            return (bool)command.ReturnValue;
        }

		public virtual bool ContainsJob(string name, string notThisKey)
		{
            string method = "ContainsJob";
            // The name is checked together with notThisKey; both go as named parameters and the
            // boolean answer is unboxed as above.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("name", name), new DaemonCommandParameter("notThisKey" , notThisKey));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync( command );
			return (bool)command.ReturnValue;
		}

		public virtual BackupJob FetchJob(string key)
		{
            string method = "FetchJob";
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("key", key));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync( command );
			// A missing or mistyped result comes back as null through the 'as' cast, so callers
			// must handle null.
			return command.ReturnValue as BackupJob;
		}

        public virtual bool NTBackupJobsExist()
        {
            // Operations with no arguments use the constructor that takes only the operation name.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand("NTBackupJobsExist");
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
            return (bool)command.ReturnValue;
        }

		public virtual BackupJobCurrentExecutionStatus FetchCurrentJobStatus(string key)
		{
            string method = "FetchCurrentJobStatus";
            // The proxy parameter is key, but the daemon parameter is named jobKey.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("jobKey", key));
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
			return command.ReturnValue as BackupJobCurrentExecutionStatus;
		}

		public virtual BackupJobCurrentExecutionStatus[] FetchCurrentJobStatuses()
		{
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand("FetchCurrentJobStatuses");
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
			return command.ReturnValue as BackupJobCurrentExecutionStatus[];
		}

		public virtual BackupJob[] ListJobs()
		{
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand("ListJobs");
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
			return command.ReturnValue as BackupJob[];
		}

		public virtual bool RemoveJob(BackupJob job)
		{
            string method = "RemoveJob";
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("job", job));
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
            return (bool)command.ReturnValue;
		}

		public virtual bool UpdateJob(BackupJob job)
		{
            string method = "UpdateJob";
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("job", job));
			command = (Parameterized_JobServiceCommand)ExecuteCommandSync( command );
			return (bool)command.ReturnValue;
		}

        public virtual bool UpdateJobForRunNow(BackupJob job, DateTime scheduleTime, out string expectedExecutionKey)
        {
            string method = "UpdateJobForRunNow";
            // The expectedExecutionKey parameter is sent with no value; the daemon fills it in,
            // and the value is read back by name from the returned command.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("job", job), new DaemonCommandParameter("scheduleTime", scheduleTime), new DaemonCommandParameter("expectedExecutionKey"));
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
            // Read before ReturnValue; a (string) cast of a non-string value throws
            // InvalidCastException, and null passes through as null.
            expectedExecutionKey = (string)command["expectedExecutionKey"].Value;
            return (bool)command.ReturnValue;
        }

		public virtual void CleanupJobRuntimeStates()
		{
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand("CleanupJobRuntimeStates");
			// The returned command is discarded, but the call still blocks, so remoting errors
			// reach the caller.
			ExecuteCommandSync(command);
		}

		public virtual DateTime GetJobsLastUpdatedTime()
		{
            // The operation name GetLastUpdatedTime differs from this method's name; unboxing to
            // DateTime throws if ReturnValue is null.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand("GetLastUpdatedTime");
			command = (Parameterized_JobServiceCommand) ExecuteCommandSync(command);
			return (DateTime) command.ReturnValue;
		}

        public virtual DateTime GetJobsRuntimeStatusLastUpdatedTime()
        {
            // The operation is named GetRuntimeStatusUpdatedTime on the daemon side.
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand("GetRuntimeStatusUpdatedTime");
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
            return (DateTime)command.ReturnValue;
        }

        public virtual bool IsExecutionQueued(string executionKey)
        {
            string method = "IsExecutionQueued";
            Parameterized_JobServiceCommand command = new Parameterized_JobServiceCommand(method, new DaemonCommandParameter("executionKey", false, executionKey));
            command = (Parameterized_JobServiceCommand)ExecuteCommandSync(command);
            bool result = false;
            // Unlike the other boolean queries, a null command or null ReturnValue yields false
            // here instead of throwing.
            if (null != command && null != command.ReturnValue)
            {
                result = (bool)command.ReturnValue;
            }
            return result;
        }
		#endregion
		#region Activity		
		public virtual bool AddActivity(Activity activity)
		{
			// Remote wrappers are not serialisable across service domains - only the wrapped activity is, so switch it around here (and only here)
			if (activity is IRemoteActivityWrapper) 
			{ 
				activity = ((IRemoteActivityWrapper)activity).WrappedActivity; 
			}

            string method = "AddActivity";
            // The parameter carries the unwrapped activity after the swap above, so the wrapper
            // object itself is never sent.
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("activity", true, activity));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (bool)command.ReturnValue;
		}

		public virtual bool RemoveActivity(Activity activity)
		{
            string method = "RemoveActivity";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("activity", activity));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (bool)command.ReturnValue;
		}

		public virtual Activity[] ListEndedActivities(int numberToRetrieve)
		{
            string method = "ListEndedActivities";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("numberToRetrieve", numberToRetrieve));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			// A direct array cast: null passes through, and a value of another type throws
			// InvalidCastException.
			return (Activity[])command.ReturnValue;
		}
		
		public virtual Activity[] ListEndedActivities()
		{
			// Delegates with numberToRetrieve set to 0; the daemon decides what that count means.
			return ListEndedActivities(0);
		}

		public virtual Activity[] ListActiveActivities()
		{
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand("ListActiveActivities");
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
            return (Activity[])command.ReturnValue;
		}

		public virtual Activity FetchActivityByGuid(Guid activityGuid)
		{
			string method = "FetchActivityByGuid";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("activityGuid", activityGuid));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (Activity)command.ReturnValue;
		}

        public virtual Activity FetchActivityByKey(string key)
		{
            string method = "FetchActivityByKey";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("key", key));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
            return (Activity)command.ReturnValue;
		}

        public virtual Activity FetchActivityByDescription(string description)
		{
            string method = "FetchActivityByDescription";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("description", description));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
            return (Activity)command.ReturnValue;
		}

        public virtual bool SubscribeToActivity(Guid activityGuid, string key, ActivityChangedEventHandler activityStatusChangedEventHandler, ActivityChangedEventHandler activityProgressChangedEventHandler, ActivityChangedEventHandler activityDetailChangedEventHandler, ActivityTreeChangedEventHandler activityTreeChangedEventHandler)
		{
            string method = "SubscribeToActivity";
            // Each handler goes as its own named parameter along with the process-wide
            // Command.StaticClientID. UnsubscribeFromActivity sends the same names and values, so
            // the two calls mirror each other.
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, 
				new DaemonCommandParameter("activityGuid", activityGuid), 
				new DaemonCommandParameter("key", key), 
                new DaemonCommandParameter("clientId", Command.StaticClientID), 
                new DaemonCommandParameter("statusChangedEventHandler", true, activityStatusChangedEventHandler),
                new DaemonCommandParameter("progressChangedEventHandler", true, activityProgressChangedEventHandler),
                new DaemonCommandParameter("detailChangedEventHandler", true, activityDetailChangedEventHandler),
				new DaemonCommandParameter("treeChangedEventHandler" , true, activityTreeChangedEventHandler));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (bool)command.ReturnValue;
		}

		public virtual bool SubscribeToActivitylist(ActivitiesChangedEventHandler activitiesChangedEventHandler)
		{
            // The daemon operation is named SubscribeToList; it sends the client id and one
            // handler.
            string method = "SubscribeToList";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method,
                new DaemonCommandParameter("clientId", Command.StaticClientID),
                new DaemonCommandParameter("activitiesChangedEventHandler", true, activitiesChangedEventHandler));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
            return (bool)command.ReturnValue;
		}

        public virtual bool UnsubscribeFromActivity(Guid activityGuid, string key, ActivityChangedEventHandler activityStatusChangedEventHandler, ActivityChangedEventHandler activityProgressChangedEventHandler, ActivityChangedEventHandler activityDetailChangedEventHandler, ActivityTreeChangedEventHandler activityTreeChangedEventHandler)
		{
            string method = "UnsubscribeFromActivity";
            // Sends the same parameter set as SubscribeToActivity; callers should pass the same
            // guid, key and handlers they subscribed with.
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, 
				new DaemonCommandParameter("activityGuid", activityGuid), 
				new DaemonCommandParameter("key", key), 
                new DaemonCommandParameter("clientId", Command.StaticClientID), 
                new DaemonCommandParameter("statusChangedEventHandler", true, activityStatusChangedEventHandler),
                new DaemonCommandParameter("progressChangedEventHandler", true, activityProgressChangedEventHandler),
                new DaemonCommandParameter("detailChangedEventHandler", true, activityDetailChangedEventHandler),
				new DaemonCommandParameter("treeChangedEventHandler" , true, activityTreeChangedEventHandler));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
            return (bool)command.ReturnValue;
		}

		public virtual bool UnsubscribeFromActivityList(ActivitiesChangedEventHandler activitiesChangedEventHandler)
		{
            // Mirrors SubscribeToActivitylist, using the operation name UnsubscribeFromList.
            string method = "UnsubscribeFromList";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method,
                new DaemonCommandParameter("clientId", Command.StaticClientID),
                new DaemonCommandParameter("activitiesChangedEventHandler", true, activitiesChangedEventHandler));
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
            return (bool)command.ReturnValue;
		}

        public virtual SponsorableActivityCollection CreateServerSideActivity(string key, string description)
		{
            string method = "CreateServerSideActivity";
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand(method, new DaemonCommandParameter("key", key), new DaemonCommandParameter("description", description));
			// Must be set before execution; it marks the command's ReturnValue as remote before
			// the command is sent.
			command.IsRemoteReturnValue = true;
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			// The collection that comes back is wrapped with RemoteActivityWrapper; AddActivity
			// strips such wrappers before sending, so the two stay consistent.
			return RemoteActivityWrapper.Wrap((SponsorableActivityCollection)command.ReturnValue);
        }

		public virtual DateTime GetActivityListLastUpdatedTime()
		{
            // Operation GetListLastUpdatedTime; a null result makes the DateTime unbox throw.
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand("GetListLastUpdatedTime");
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (DateTime) command.ReturnValue;
		}

		public virtual DateTime GetRootActivitiesLastCompletedTime()
		{
            // Operation GetLastCompletedTime, read back as a DateTime.
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand("GetLastCompletedTime");
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (DateTime) command.ReturnValue;
		}

		public virtual DateTime GetRootActivitiesLastStatusChangedTime()
		{
            // Operation GetLastStatusChangedTime, read back the same way.
            Parameterized_ActivityServiceCommand command = new Parameterized_ActivityServiceCommand("GetLastStatusChangedTime");
            command = (Parameterized_ActivityServiceCommand)ExecuteCommandSync(command);
			return (DateTime) command.ReturnValue;
		}
		#endregion
		#region Mail		
        public void SendEmail(MailRecipients mailRecipients, string subject, string plainTextBody, string htmlBody, string[] attachments)
        {
            // A typed command with properties instead of named parameters; all fields are set
            // before the command is started.
            SendEmailCommand command = new SendEmailCommand();
            command.MailRecipients = mailRecipients;
            command.Subject = subject;
            command.PlainTextBody = plainTextBody;
            command.HtmlBody = htmlBody;
            command.Attachments = attachments;
			// EnsureCommandEnded is the callback, so the async handle gets ended once the daemon
			// finishes, even though this method returns at once.
			ExecuteCommandAsync(command, EnsureCommandEnded, null); 
		}

		/// <summary>
		/// This may look odd but it is for testing purposes - the system.test code calls this before calling done
		/// if it has been customized - normally this code is just to
		/// call the asyncResult.AsyncCommand.EndInvoke(asyncResult) method so the asyncHandle is closed.
		/// </summary>
		/// <param name="result"></param>
		public void EnsureCommandEnded(ICommandAsyncResult result)
		{
			// Ends through the command held by the result, not through this proxy's EndInvoke
			// override, so the connection-error handling above does not wrap this call.
			result.AsyncCommand.EndInvoke(result);
		}

        public void NetSend(NetSendAddressKeysList netSendAddressKeysList, string subject, string body)
        {
            // Same fire-and-forget pattern as SendEmail, ended by EnsureCommandEnded.
            NetSendCommand command = new NetSendCommand();
            command.NetSendAddressKeysList = netSendAddressKeysList;
            command.Subject = subject;
            command.Body = body;
			ExecuteCommandAsync(command, EnsureCommandEnded, null);
        }

        public void PerformPrint(PrinterAddressKeysList printerAddressKeysList, string htmlContent)
        {
            // Sends HTML content to the listed printer keys asynchronously, ended by
            // EnsureCommandEnded.
            PerformPrintCommand command = new PerformPrintCommand();
            command.PrinterAddressKeysList = printerAddressKeysList;
            command.HtmlContent = htmlContent;
			ExecuteCommandAsync(command, EnsureCommandEnded, null);
        }
        #endregion
		#region Reporting		
		public virtual BackupReport FetchReport(string executionKey)
		{
            string method = "FetchReport";
            // The direct (BackupReport) cast passes null through and throws on a value of another
            // type.
            Parameterized_BackupHistoryCommand command = new Parameterized_BackupHistoryCommand(method, new DaemonCommandParameter("executionKey", executionKey));
            command = (Parameterized_BackupHistoryCommand)ExecuteCommandSync(command);
			return (BackupReport)command.ReturnValue;
		}

		public virtual BackupJobExecutionSummary[] FetchLatestSummaries(int max)
		{
			// Passes a null key together with the caller's limit.
			return FetchLatestSummaries(null, max);
		}
		
		public virtual BackupJobExecutionSummary[] FetchLatestSummaries()
		{
			// Uses int.MaxValue as max, so no limit is set on this side.
			return FetchLatestSummaries(null, int.MaxValue);
		}

		public virtual BackupJobExecutionSummary[] FetchLatestSummaries(string key, int max)
		{
            string method = "FetchLatestSummaries";
            // Both key and max always travel as named parameters, even when key is null.
            Parameterized_BackupHistoryCommand command = new Parameterized_BackupHistoryCommand(method, new DaemonCommandParameter("key", key), new DaemonCommandParameter("max", max));
            command = (Parameterized_BackupHistoryCommand)ExecuteCommandSync(command);
			return (BackupJobExecutionSummary[])command.ReturnValue;
		}

		public virtual BackupJobExecutionSummary FetchExecutionSummary(string key)
		{
            string method = "FetchExecutionSummary";
            // addToCacheIfNotFound is always sent as true; the key goes under the name
            // executionKey.
            Parameterized_BackupHistoryCommand command = new Parameterized_BackupHistoryCommand(method, new DaemonCommandParameter("executionKey", key), new DaemonCommandParameter("addToCacheIfNotFound", true));
            command = (Parameterized_BackupHistoryCommand)ExecuteCommandSync(command);
			return (BackupJobExecutionSummary)command.ReturnValue;
		}

		public virtual DateTime GetHistoryUpdatedTime()
		{
            Parameterized_BackupHistoryCommand command = new Parameterized_BackupHistoryCommand("GetUpdatedTime");
			command = (Parameterized_BackupHistoryCommand) ExecuteCommandSync(command);
			// Operation GetUpdatedTime, unboxed to DateTime.
			return (DateTime) command.ReturnValue;
		}

        public virtual ICommandAsyncResult FetchLatestReportsAsync(WelmeVio.Commands.CommandAsyncCallback callback)
        {
            // Like the other short overloads, it fills in null for key and int.MaxValue for max.
            return FetchLatestReportsAsync(null, int.MaxValue, callback);
        }

        public virtual ICommandAsyncResult FetchLatestReportsAsync(string key, WelmeVio.Commands.CommandAsyncCallback callback)
        {
            return FetchLatestReportsAsync(key, int.MaxValue, callback);
        }

        public virtual ICommandAsyncResult FetchLatestReportsAsync(int max, WelmeVio.Commands.CommandAsyncCallback callback)
        {
            return FetchLatestReportsAsync(null, max, callback);
        }

        public virtual ICommandAsyncResult FetchLatestReportsAsync(string key, int max, WelmeVio.Commands.CommandAsyncCallback callback)
        {
            string method = "FetchLatestReports";
            Parameterized_BackupHistoryCommand command = new Parameterized_BackupHistoryCommand(method, new DaemonCommandParameter("key", key), new DaemonCommandParameter("max", max));
            // This proxy is passed as the async state, and the returned handle is given to the
            // caller, who must end the command to get the reports.
            return ExecuteCommandAsync(command, callback, this);
        }
		#endregion

        #region MISC
        public bool Ping(int sequence, DateTime submitDate, out DateTime processDate, out long serviceMemoryUsage)
        {
            PingCommand pingCommand = new PingCommand();
            // The out values come from the returned PingCommand's ProcessDate and
            // TotalMemoryUsage; success is its CommandSuccessful flag.
            pingCommand = (PingCommand)this.ExecuteCommandSync(pingCommand);
            processDate = pingCommand.ProcessDate;
            serviceMemoryUsage = pingCommand.TotalMemoryUsage;
            return pingCommand.CommandSuccessful;
        }

        /// <summary>
        /// This command is designed to only wait for the BA service for up to about ten attempts
        /// it will not wait past that.
        /// Note that is has not been tested for UI client connection and has only been tested locally
        /// More testing is necc if this is to be used for anything else
        /// the return value is a bool that indicates whether the BAS was found to be alive
        /// </summary>
        public bool IsServerAvailable()
        {
            // MinValue makes the first elapsed-time check far above 1000 ms, so the first pass
            // pings at once.
            DateTime lastPingTime = System.DateTime.MinValue;

            int retryCount = 0;
            bool success = false;
            // Allows at most ten attempts, retryCount 0 through 9. Only passes that actually ping
            // increase the count, and each pass sleeps 100 ms, so attempts land roughly 1.1 s
            // apart, for example at 0, about 1100 and about 2200 ms. The whole wait runs to about
            // eleven seconds plus the time each CheckIsAlive takes.
            while (retryCount <= 9)
            {
                if ((DateTimeEx.UtcNow - lastPingTime).TotalMilliseconds > 1000) // If less than a second has passed since the last ping do not try to ping again
                {

                    try
                    {
                        // The time is taken before the call, so a slow CheckIsAlive counts toward
                        // the one-second gap.
                        lastPingTime = DateTimeEx.UtcNow;
                        // A false result and an exception both count as a failed attempt, and a
                        // remoting failure inside adds its own one-second pause.
                        if (CheckIsAlive())
                        {
                            success = true;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and swallowed, so the loop goes on to the next
                        // attempt.
                        EventLog.DWL(e.ToString());
                    }
                    finally
                    {
                        // Runs on break too, so the count is bumped even on success, which does
                        // not matter because the loop ends.
                        retryCount++;
                    }
                }

                // On a thread that runs a Windows Forms message loop, pending messages are pumped
                // so the UI keeps working while this waits.
                if (System.Windows.Forms.Application.MessageLoop)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                Thread.Sleep(100);
            }
            // Same as returning success: true only if a CheckIsAlive call returned true within the
            // ten attempts.
            if (!success)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
