/*
 * Loads the data of the section named by SectionName into a Hashtable. The load happens inside the
 * CommandDaemon setter, so SectionName must be set before the daemon is assigned. The result is
 * then read from SectionData, and no execution step follows.
 */
using System;
using System.Collections;

namespace WelmeVio.Daemons.Settings.Commands
{
	/// <summary>
	/// This command loads the section data for the given section name
	/// </summary>
	[Serializable]
	public class LoadSectionsCommand : SettingsDaemonCommand 
	{
        private string sectionName;
        public virtual string SectionName
        {
            get { return sectionName; }
            set { sectionName = value; }
        }

        /// <summary>
        /// Read-only from outside and null until a daemon has been assigned; it holds the table
        /// exactly as the service returned it.
        /// </summary>
        private Hashtable sectionData;
        public virtual Hashtable SectionData
        {
            get { return sectionData; }
        }


		#region Constructor

        public LoadSectionsCommand()
        {
        }
        
        #endregion
        
        #region Public Instance Property: CommandDaemon

        public override CommandDaemon CommandDaemon
		{
            set
            {
                base.CommandDaemon = value;
                
                // Runs on every assignment, so assigning a new daemon reloads the section and
                // replaces the earlier table.
                this.sectionData = this.SettingsService.LoadSections(this.sectionName);
			}
		}

		#endregion

		#region Public Instance Property: IsExecuteNecessary

        public override bool IsExecuteNecessary
		{
			// False, because the load has already run in the setter.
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
