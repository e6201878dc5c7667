/*
 * Looks up settings sections whose names match SectionNameFilter, together with their raw data.
 * The lookup runs inside the CommandDaemon setter, so the filter must be set before a daemon is
 * assigned. The result is then read from SectionNamesAndData. Execute and IsExecuteNecessary leave
 * nothing for a later execution step.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.Settings.Commands
{
	[Serializable]
	public class FindSectionsAndDataCommand : SettingsDaemonCommand 
	{
        private string sectionNameFilter;
        public virtual string SectionNameFilter
        {
            get { return sectionNameFilter; }
            set { sectionNameFilter = value; }
        }

        /// <summary>
        /// Stays null until a SettingsCommandDaemon has been assigned, and it has no setter.
        /// </summary>
        private KeysAndRawSectionData sectionNamesAndData;
        public virtual KeysAndRawSectionData SectionNamesAndData
        {
            get { return sectionNamesAndData; }
        }

        
		#region Constructor

        public FindSectionsAndDataCommand()
        {
        }
        
        #endregion
	    
        #region Public Instance Property: CommandDaemon

        public override CommandDaemon CommandDaemon
		{
            set
            {
                // Any other daemon type, and null as well, is ignored without an error: the base
                // setter is not called and SectionNamesAndData stays null.
                if (!(value is SettingsCommandDaemon))
                    return;

                base.CommandDaemon = value;

                this.sectionNamesAndData = this.SettingsService.FindSectionsAndData(this.sectionNameFilter);
			}
		}

		#endregion

		#region Public Instance Property: IsExecuteNecessary

        public override bool IsExecuteNecessary
		{
			// False, since the result is already filled in by the setter and Execute does nothing.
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
