// This file was generated via the tool 'Proxy Generator'.
// DO NOT EDIT MANUALLY. You will lose the changes made to this file when you regenerate it!

using System;
using System.Web.Hosting;
using System.Runtime.Remoting;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;

using WelmeVio.BA.Daemons.Core.Commands;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;

namespace WelmeVio.BA.Daemons.Core
{
	//GENERATION: CLASS_BEGIN
	//GENERATION: SERVICELOCATOR_BEGIN (GetService)
	[System.Serializable]
	public class BADaemonProxy_BackupHistory : BADaemonProxy_Base
	{
		public
		BADaemonProxy_BackupHistory(BADaemonProxy_Base source) : base(source) {}

		#region Service Locator
		public override object GetService(IDaemonCommand daemonCommand)
		{
			if (redirected)
			{
                return FlexibleBADaemonProxy.Instance.History.WithNoSponsorship;
            }

			return ((BACommandDaemon) daemonCommand.CommandDaemon).BackupHistory;
		}
		#endregion
	//GENERATION: SERVICELOCATOR_END


		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual WelmeVio.BA.BackupReporting.BackupReport FetchReport(string executionKey) {
			return(WelmeVio.BA.BackupReporting.BackupReport) Invoke(
					"FetchReport",
					new CommandParameter("executionKey", executionKey)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		protected virtual WelmeVio.BA.BackupJobs.BackupJobExecution FetchExecution_Proxy(string executionKey) {
			return(WelmeVio.BA.BackupJobs.BackupJobExecution) Invoke(
					"FetchExecution_Proxy",
					new CommandParameter("executionKey", executionKey)
			);
		}
#region BADaemonProxy_BackupHistory-hacked method calls
public WelmeVio.BA.BackupJobs.BackupJobExecution FetchExecution(string executionKey) {
	return FetchExecution_Proxy(executionKey);
} // End of BADaemonProxy_BackupHistory-hacked method calls
#endregion


		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual WelmeVio.BA.BackupJobs.BackupJobExecutionSummary[] FetchLatestSummaries(int max) {
			return FetchLatestSummaries((string) null, (int) max);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual WelmeVio.BA.BackupJobs.BackupJobExecutionSummary[] FetchLatestSummaries() {
			return FetchLatestSummaries((string) null, (int) Int32.MaxValue);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual WelmeVio.BA.BackupJobs.BackupJobExecutionSummary[] FetchLatestSummaries(string key, int max) {
			return(WelmeVio.BA.BackupJobs.BackupJobExecutionSummary[]) Invoke(
					"FetchLatestSummaries",
					new CommandParameter("key", key), new CommandParameter("max", max)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool AnySummariesExist() {
			return(bool) Invoke(
					"AnySummariesExist"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual WelmeVio.BA.BackupJobs.BackupJobExecutionSummary FetchExecutionSummary(string executionKey, bool addToCacheIfNotFound) {
			return(WelmeVio.BA.BackupJobs.BackupJobExecutionSummary) Invoke(
					"FetchExecutionSummary",
					new CommandParameter("executionKey", executionKey), new CommandParameter("addToCacheIfNotFound", addToCacheIfNotFound)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual DateTime GetUpdatedTime() {
			return(DateTime) Invoke(
					"GetUpdatedTime"
			);
		}

		//GENERATION: REMOTE_ACCESSOR_BEGIN_METHOD
		public virtual ICommandAsyncResult FetchLatestReports(AsyncCallback callback) {
			return FetchLatestReports((string) null, (int) int.MaxValue, callback);
		}
		//GENERATION: REMOTE_ACCESSOR_BEGIN_METHOD
		public virtual ICommandAsyncResult FetchLatestReports(string key, AsyncCallback callback) {
			return FetchLatestReports((string) key, (int) int.MaxValue, callback);
		}
		//GENERATION: REMOTE_ACCESSOR_BEGIN_METHOD
		public virtual ICommandAsyncResult FetchLatestReports(int max, AsyncCallback callback) {
			return FetchLatestReports((string) null, (int) max, callback);
		}
		//GENERATION: REMOTE_ACCESSOR_BEGIN_METHOD
		public virtual ICommandAsyncResult FetchLatestReports(string key, int max, AsyncCallback callback) {
			return BeginInvoke(
					callback,
					this,
					"FetchLatestReports",
					new CommandParameter("key", key), new CommandParameter("max", max)
			);
		}

	//GENERATION: CLASS_END
	}
}
