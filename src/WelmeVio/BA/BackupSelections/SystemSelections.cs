using System;
using System.Runtime.Serialization;
using System.Collections;

using WelmeVio.Settings;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupSelections
{
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class SystemSelections : BackupSelectionsBase, INTBackupSelection, IBackupSelection
	{
		#region Data Members
		/// <summary>
		/// Whether we are going to backup the system state
		/// </summary>
		[Setting]
		public bool SystemState = false;
		/// <summary>
		/// Whether we are going to generate floppy disk for restoring the system state.
		/// </summary>
		[Setting]
		public bool ASR = false;
        /// <summary>
        /// Whether we are going to take a Baremetal recovery image in addition to the system state.
        /// </summary>
        [Setting]
        public bool BareMetal = false;

        [Setting]
        private bool valueWasEverSelectedAutomatically = false;

        [Setting]
        private bool backupEntireSystem = false;
		#endregion

		#region Constructor
		public SystemSelections(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public SystemSelections() : base()
		{
		}
		#endregion

		#region Properties
	    public bool BackupEntireSystem
	    {
	        get { return backupEntireSystem; }
	        set { backupEntireSystem = value; }
	    }

        public bool ValueWasEverSelectedAutomatically
        {
            get { return valueWasEverSelectedAutomatically; }
            set { valueWasEverSelectedAutomatically = value; }
        }

        /// <summary>
        /// ASR and BareMetal count as active even when SystemState is off.
        /// </summary>
        public override bool HasActiveSelections
		{
			get { return SystemState || ASR || BareMetal; }
		}
		
		public override ArrayList ValidRuntimeSelections
		{
			get
			{
				// If this selection wasn't selected, we return an empty arraylist.
				if (!HasActiveSelections)
				{
					return new ArrayList();
				}

				// otherwise, we just return ourselves as valid.
				// System state selections
				return new ArrayList(new IBackupSelection[] { this });
			}
		}
		#endregion
		/// <summary>
		/// Only SystemState produces an argument; ASR and BareMetal add nothing to this string.
		/// </summary>
		public string ToNTBackupString()
		{
			if (SystemState)
			{
				return "SystemState";
			}
			return string.Empty;
		}

        bool IBackupSelection.HasActiveSelections()
        {
            return HasActiveSelections;
        }

        /// <summary>
        /// Always reports success with no conditions; there is no runtime check for these
        /// selections.
        /// </summary>
        bool IBackupSelection.TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock)
        {
            conditions = new BackupCondition[0];
            return true;
        }
	}
}
