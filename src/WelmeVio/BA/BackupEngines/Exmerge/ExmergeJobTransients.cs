/*
 * Stores per-job Exmerge state keyed by JobKey: the last manual and automatic export dates,
 * per-server automatic export dates and the mailbox recovery action. The per-server dates live in
 * a Hashtable that is not persisted. SaveSettings copies that table into two parallel lists that
 * are persisted, and Init rebuilds the table from those lists after loading or deserialization.
 * Values changed through the setters are only written when Save is called.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using Environment = System.Environment;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupEngines.Exmerge
{

	[Serializable]
	[ClassSetting(ClassSectionType.AdminLocal)]
	public class ExmergeJobTransients : SettingsBase
	{
		[KeySetting] public string JobKey;
		[Setting]    public System.DateTime LastManualExportDate = DateTime.MinValue;
		[Setting]	 public System.DateTime LastAutomaticExportDate = DateTime.MinValue;

		[NonSetting]
		private Hashtable lastAutomaticExportDates;
		[Setting]
		private ArrayList lastAutomaticExportDatesKeys;
		[Setting]
		private ArrayList lastAutomaticExportDatesValues;

		[Setting]
		private MailboxRecoveryAction sep09RecoveryAction;

		[Setting]
		public bool ResetForceAllTimeFoldersBackup;

		public ExmergeJobTransients(string jobKey)
		{
			this.JobKey = jobKey;

			// LoadSettings must run before Init, because Init builds the per-server table from the
			// loaded key and value lists.
			base.LoadSettings();
			Init();
		}

		public ExmergeJobTransients(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public void Save()
		{
			this.SaveSettings();
		}

		public bool HasManualExport
		{
			// Unset dates stay DateTime.MinValue, whose year is 1, so a date in or before 1980
			// counts as no export.
			get { return LastManualExportDate.Year > 1980; }
		}

		public bool HasAutomaticExport
		{
			get { return LastAutomaticExportDate.Year > 1980; }
		}


		public MailboxRecoveryAction Sep09RecoveryAction 
		{ 
			get { return sep09RecoveryAction; } 
			set { sep09RecoveryAction = value; }
		}

		#region Settings Upgrade

		public override int CurrentSettingsVersion
		{
			get
			{
				return 1;
			}
		}

		protected override bool HandleSettingsUpgrade()
		{
			base.HandleSettingsUpgrade ();

			// State stored before version 1 gets CustomerConfirmationRequired as its recovery
			// action.
			if (this.settingsVersion < 1)
			{
				this.sep09RecoveryAction = MailboxRecoveryAction.CustomerConfirmationRequired;
			}
			
			return true;
		}
		#endregion

		protected override bool SaveOnSettingsUpgrade
		{
			get
			{
				return true; 
			}
		}

		public override void SaveSettings ()
		{
			// The lists are rebuilt from scratch on each save. Keys and values are added in the
			// same loop, so index i in both lists belongs to one server.
			this.lastAutomaticExportDatesKeys = new ArrayList ();
			this.lastAutomaticExportDatesValues = new ArrayList ();

			foreach (string key in this.lastAutomaticExportDates.Keys)
			{
				this.lastAutomaticExportDatesKeys.Add (key);
				this.lastAutomaticExportDatesValues.Add (this.lastAutomaticExportDates[key]);
			}

			base.SaveSettings ();
		}

		public override void OnDeserialization(object sender)
		{
			this.Init ();
		}

		private void Init ()
		{
			if (this.lastAutomaticExportDatesKeys == null)
			{
				this.lastAutomaticExportDatesKeys = new ArrayList ();
				this.lastAutomaticExportDatesValues = new ArrayList ();
			}

			// The table is rebuilt when it is missing or when its count differs from the stored
			// key list, pairing keys[i] with values[i]; an intact table is kept as it is, and the
			// upgrade check runs only on a rebuild.
			if (this.lastAutomaticExportDates == null || this.lastAutomaticExportDates.Count != this.lastAutomaticExportDatesKeys.Count)
			{
				this.lastAutomaticExportDates = new Hashtable ();
				for (int i = 0; i < this.lastAutomaticExportDatesKeys.Count; i++)
				{
					this.lastAutomaticExportDates[this.lastAutomaticExportDatesKeys[i]] = this.lastAutomaticExportDatesValues[i];
				}

				this.CheckSettingsUpgrade ();
			}
		}
		
		public void SetLastAutomaticExportDate (string serverName, DateTime date)
		{
			// Server names are lowercased on both set and get, so EXCH1 and exch1 share one entry.
			serverName = serverName.ToLower ();
			lastAutomaticExportDates[serverName] = date;
		}

		public DateTime GetLastAutomaticExportDate (string serverName)
		{
			serverName = serverName.ToLower ();
			if (lastAutomaticExportDates.ContainsKey (serverName))
			{
				return (DateTime) lastAutomaticExportDates[serverName];
			}
			else
			{
				// An unknown server reports DateTime.MinValue, the same value the manual and
				// automatic date fields hold when unset.
				return DateTime.MinValue;
			}
		}

		public DateTime? GetRecoveryDate()
		{
			// Returns a fixed date only when the action is PerformRecovery; every other action
			// returns null.
			if (Sep09RecoveryAction == MailboxRecoveryAction.PerformRecovery)
			{
				return new DateTime(2009, 9, 1);
			}
			return null;
		}
	}
}
