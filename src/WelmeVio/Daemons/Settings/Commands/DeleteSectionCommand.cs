/*
 * Deletes one settings section when a daemon is assigned. The CommandDaemon setter passes the
 * daemon to the base class and then calls DeleteSection on the settings service, so SectionName
 * must be set before the command receives its daemon.
 */
using System;

namespace WelmeVio.Daemons.Settings.Commands
{
	/// <summary>
	/// This command deletes a section through the settings service
	/// </summary>
	[Serializable]
	public class DeleteSectionCommand : SettingsDaemonCommand 
	{
        private string sectionName;
		public virtual string SectionName
		{
            get { return sectionName; }
            set { sectionName = value; }
        }

		#region Constructor

        public DeleteSectionCommand()
        {
        }
        
        #endregion

        #region Public Instance Property: CommandDaemon

        public override CommandDaemon CommandDaemon
		{
            set
            {
                base.CommandDaemon = value;
                // This runs on every assignment of CommandDaemon, so assigning a daemon twice asks
                // the service to delete the same section twice.
                this.SettingsService.DeleteSection(sectionName);
			}
		}

		#endregion

		#region Public Instance Property: IsExecuteNecessary

        public override bool IsExecuteNecessary
		{
            get { return this.SettingsService != null; }
		}
		
		#endregion
		
		#region Protected Instance Method: Execute()

		/// <summary>
		/// Empty, because the deletion already happened in the CommandDaemon setter.
		/// </summary>
		protected override void Execute() 
		{
		}

		#endregion
	}
}
