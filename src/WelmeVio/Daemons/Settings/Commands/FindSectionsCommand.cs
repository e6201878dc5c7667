/*
 * Finds the names of settings sections that match SectionNameFilter. Assigning CommandDaemon
 * stores the daemon through the base class and immediately calls FindSections on the settings
 * service, so the filter has to be set first. Callers then read SectionNames, and no separate
 * execution step is needed.
 */
using System;

namespace WelmeVio.Daemons.Settings.Commands
{
	/// <summary>
	/// This command finds the section names for the given name filter.
	/// </summary>
	[Serializable]
	public class FindSectionsCommand : SettingsDaemonCommand 
	{
        private string sectionNameFilter;
        public virtual string SectionNameFilter
        {
            get { return sectionNameFilter; }
            set { sectionNameFilter = value; }
        }

        /// <summary>
        /// Null until a daemon has been assigned; afterwards it holds whatever array the service
        /// returned.
        /// </summary>
        private string[] sectionNames;
        public virtual string[] SectionNames
        {
            get { return sectionNames; }
        }

        
		#region Constructor

        public FindSectionsCommand()
        {
        }
        
        #endregion
	    
        #region Public Instance Property: CommandDaemon

        public override CommandDaemon CommandDaemon
		{
            set
            {
                // Unlike FindSectionsAndDataCommand, there is no check on the daemon's type here:
                // any value is handed to the base setter before the service is called.
                base.CommandDaemon = value;

                this.sectionNames = this.SettingsService.FindSections(this.sectionNameFilter);
			}
		}

		#endregion

		#region Public Instance Property: IsExecuteNecessary

        public override bool IsExecuteNecessary
		{
			// False, because the lookup has already run in the CommandDaemon setter.
			get { return false; }
		}
		
		#endregion
		
		#region Protected Instance Method: Execute()

		protected override void Execute() 
		{
		}

		#endregion
	}
}
