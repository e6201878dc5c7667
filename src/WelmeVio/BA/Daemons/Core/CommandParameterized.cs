using System;
using WelmeVio.Activities;
using WelmeVio.Daemons;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.Daemons.Core
{
    /// <summary>
    /// A parameterized command that is executed against the activity service.
    /// </summary>
    [Serializable]
    public class Parameterized_ActivityServiceCommand : ParameterizedBADaemonCommand
    {
        /// <summary>
        /// Not serialized, so it is null after deserialization and before CommandDaemon is set;
        /// service then returns null. The setter casts to BACommandDaemon and throws
        /// InvalidCastException for any other daemon type.
        /// </summary>
        [NonSerialized()]protected ActivityService activityService;

        /// <summary>
        /// Reads a static flag, so every activity-service command reports the same mock state at
        /// once.
        /// </summary>
        public override bool IsMock{get{return Base_ActivityServiceCommand.ActivityServiceIsMock;}}
        
        /// <summary>
        /// This is used internally by the system. It assignes to the activityService property instead of instead of an
        /// internal property of the command daemon.
        /// </summary>
        public override CommandDaemon CommandDaemon{set{this.activityService=((BACommandDaemon)value).ActivityService;}}

        /// <summary>
        /// init
        /// </summary>
        public Parameterized_ActivityServiceCommand(string serviceCommandName, params DaemonCommandParameter[] parameters) : base(serviceCommandName, parameters){}
        
        /// <summary>
        /// init
        /// </summary>
        public Parameterized_ActivityServiceCommand(string serviceCommandName) : base(serviceCommandName){}

        /// <summary>
        /// Gets the activity service the command is executed against.
        /// </summary>
        protected override object service{get{return this.activityService;}}
    }
    
    /// <summary>
    /// A parameterized command that is executed against the backup history.
    /// </summary>
    [Serializable]
    public class Parameterized_BackupHistoryCommand : ParameterizedBADaemonCommand
    {
        /// <summary>
        /// Not serialized, so it is null until CommandDaemon is set with a BACommandDaemon; a
        /// daemon of another type fails the cast.
        /// </summary>
        [NonSerialized()]protected BackupHistory backupHistory;

        /// <summary>
        /// Always false: backup history commands never report mock, whatever the activity service
        /// flag says.
        /// </summary>
        public override bool IsMock{get{return false;}}
        
        /// <summary>
        /// This is used internally by the system. It assignes to the backupHistory property instead of instead of an
        /// internal property of the command daemon.
        /// </summary>
        public override CommandDaemon CommandDaemon{set{this.backupHistory=((BACommandDaemon)value).BackupHistory;}}

        /// <summary>
        /// init
        /// </summary>
        public Parameterized_BackupHistoryCommand(string serviceCommandName, params DaemonCommandParameter[] parameters) : base(serviceCommandName, parameters){}
        
        /// <summary>
        /// init
        /// </summary>
        public Parameterized_BackupHistoryCommand(string serviceCommandName) : base(serviceCommandName){}

        /// <summary>
        /// Gets the backup history the command is executed against.
        /// </summary>
		protected override object service{get{return this.backupHistory;}}
	}		
}
