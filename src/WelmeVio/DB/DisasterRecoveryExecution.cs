/*
 * Runs a SQL Server disaster recovery from one backup file as a two-phase workflow.
 * CreateActivityTree saves the root activity collection and asks the server to fill it for the
 * Prepare phase. ExecuteWorkflow then passes that same root to the server for the Execute phase.
 * Both calls use the same backup filename and three timeouts, whose defaults are set once per type
 * by the static constructor.
 */
using System;
using WelmeVio.Activities;
using WelmeVio.Config;
using WelmeVio.Settings;

namespace WelmeVio.DB
{
	[Serializable]
	public class DisasterRecoveryExecution : IWorkflow
	{
		[StaticSetting]
		static int ServiceStopAndStartTimeout;	// seconds
		[StaticSetting]
		static int SingleUserModeSqlTimeout;	// seconds
		[StaticSetting]
		static int RestoreTimeout;				// seconds

        public static int SQLDisasterRecoveryTimeoutInSeconds
        {
            // A registry value overrides the setting. RestoreTimeout is used only when no such
            // value exists.
            get { return ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "SQLDisasterRecoveryTimeoutInSeconds", RestoreTimeout); }
        }

		static DisasterRecoveryExecution()
		{
			ServiceStopAndStartTimeout	= 30;
			SingleUserModeSqlTimeout	= 30;
			// 12 hours, in seconds.
			RestoreTimeout				= 12 * 60 * 60;

			// Runs after the defaults are assigned, so any loaded values take precedence over
			// them.
			StaticSettings.Load(typeof(DisasterRecoveryExecution));
		}

		private ISqlServer	server;
		private BackupFileSpecification backup;
		private ActivityCollection root;

		public ISqlServer Server { get { return server; } }
		public BackupFileSpecification BackupSpec { get { return backup; } }
		public ActivityCollection RootActivity { get { return root; } }

		
		public DisasterRecoveryExecution(ISqlServer server, BackupFileSpecification backup)
		{
			this.server = server;
			this.backup = backup;
		}

		/// <summary>
		/// The tree must be created before ExecuteWorkflow, which works on the saved root.
		/// </summary>
		public void CreateActivityTree(ActivityCollection root, string key, string description)
		{
			this.root = root;
			// The timeout property is read on each call, so a registry change between the two
			// phases affects Execute.
			server.DisasterRecover(root, ActivityPhase.Prepare, backup.BackupFilename, ServiceStopAndStartTimeout, SingleUserModeSqlTimeout, SQLDisasterRecoveryTimeoutInSeconds);
		}

		public void ExecuteWorkflow()
		{
			// Reuses the root saved by CreateActivityTree; without that call, root is still null
			// here.
			server.DisasterRecover(root, ActivityPhase.Execute, backup.BackupFilename, ServiceStopAndStartTimeout, SingleUserModeSqlTimeout, SQLDisasterRecoveryTimeoutInSeconds);
		}
	}
}
