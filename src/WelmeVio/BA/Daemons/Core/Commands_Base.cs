/*
 * Three abstract command bases each expose one service (activity, job or backup history), fetched
 * lazily from the command daemon that owns the command. The service fields are NonSerialized, so
 * after a command is serialized they are null again and the getter fetches the service anew from
 * whatever daemon the command then belongs to. Each static constructor loads the static settings
 * for its own type.
 */
using System;

using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Commands;
using WelmeVio.Settings;

namespace WelmeVio.BA.Daemons.Core
{
	[Serializable]
	public abstract class Base_ActivityServiceCommand : BADaemonCommand
	{
		[NonSerialized]
		protected ActivityService activityService;


        static Base_ActivityServiceCommand()
		{
            StaticSettings.Load(typeof(Base_ActivityServiceCommand));
		}

		public ActivityService ActivityService
		{
			get
			{
				// The cast requires the owning daemon to be a BACommandDaemon, or an
				// InvalidCastException is thrown; once a non-null service is cached it is returned
				// without asking the daemon again.
				if ( activityService == null ) activityService = ((BACommandDaemon)this.CommandDaemon).ActivityService;
				return activityService;
			}
		}
	}

    [Serializable]
    public abstract class Base_JobServiceCommand : BADaemonCommand
	{
        [NonSerialized]
        protected IJobService jobService;


        static Base_JobServiceCommand()
		{
            StaticSettings.Load(typeof(Base_JobServiceCommand));
		}

        public IJobService JobService
		{
			get
			{
                // Same lazy fetch as ActivityService: a null result is not kept, so the next
                // access asks the daemon again.
                if (jobService == null) jobService = ((BACommandDaemon)this.CommandDaemon).JobService;
                return jobService;
			}
		}
	}

    [Serializable]
    public abstract class Base_BackupHistoryCommand : BADaemonCommand
    {
        [NonSerialized]
        protected BackupHistory backupHistory;


        static Base_BackupHistoryCommand()
        {
            StaticSettings.Load(typeof(Base_BackupHistoryCommand));
        }

        public BackupHistory BackupHistory
        {
            get
            {
                if (backupHistory == null) backupHistory = ((BACommandDaemon)this.CommandDaemon).BackupHistory;
                return backupHistory;
            }
        }
    }

}
