/*
 * Saves the Hashtable in SectionData under the name in SectionName. The save happens inside the
 * CommandDaemon setter, so both properties must be filled before a daemon is assigned.
 * IsExecuteNecessary reports true only while a settings service is available, and Execute does
 * nothing.
 */
using System;
using System.Collections;

namespace WelmeVio.Daemons.Settings.Commands
{
	/// <summary>
	/// This command saves the section data for the given section name
	/// </summary>
	[Serializable]
	public class SaveSectionsCommand : SettingsDaemonCommand 
	{
        private string sectionName;
		public virtual string SectionName
		{
            get { return sectionName; }
            set { sectionName = value; }
        }

        /// <summary>
        /// Passed to the service as it stands when the daemon is assigned; any later change to it
        /// is not saved.
        /// </summary>
        private Hashtable sectionData;
		public virtual Hashtable SectionData
		{
            get { return sectionData; }
            set { sectionData = value; }
        }
	
        #region Constructor

        public SaveSectionsCommand()
        {
        }
        
        #endregion

        #region Public Instance Property: CommandDaemon

        public override CommandDaemon CommandDaemon
		{
            set
            {
                base.CommandDaemon = value;
                // Runs on every assignment, so assigning a daemon twice saves the same data twice.
                SettingsService.SaveSections(sectionName, sectionData);
			}
		}

		#endregion

		#region Public Instance Property: IsExecuteNecessary

        public override bool IsExecuteNecessary
		{
            // True only when a settings service is present.
            get { return this.SettingsService != null; }
		}
		
		#endregion
		
		#region Protected Instance Method: Execute()

		protected override void Execute() 
		{
		}

		#endregion
	}
}
