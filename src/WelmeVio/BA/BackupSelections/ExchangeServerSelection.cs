using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;

namespace WelmeVio.BA.BackupSelections {
	/// <summary>
	/// Servers are equal when the names match case-insensitively and the logon domains match
	/// exactly.
	/// </summary>
	[ClassSetting(ClassSectionType.BackupSetting)]
	[Serializable]
	public class ExchangeServerSelection : SettingsBase, IBackupSelection, INTBackupSelection {

#region Constants and variable declarations

		/// <summary>
		/// Loaded by StaticSettings in the static constructor; the format takes the server name and
		/// then the storage group name, one line each.
		/// </summary>
		[StaticSetting] private static string STR_JET0MicrosoftInformationStore1 = "JET {0}\\Microsoft Information Store\\{1}\\\n";

		/// <summary>Specifies whether the Exchange server has been specified to be backed up.</summary>
		[Setting] public bool IsActive;

		/// <summary>Specifies whether user has selected all the storage groups (will also pickup new ones when added).</summary>
		[Setting] public bool IsAllSelected;

		#region Connection information
		
		/// <summary>
		/// Specifies the LogonUPD necessary to connect to the
		/// Exchange server for fetching information and performing
		/// queries.
		/// </summary>
		[Setting] public LogonUPD Logon = new LogonUPD(true);

		/// <summary>
		/// The Primary Domain Controller of the Exchange domain
		/// (to which the server belongs).
		/// </summary>
		[Setting] public string PDC;

		/// <summary>
		/// The administrative group the Exchange server belongs to.
		/// </summary>
		[Setting] public string AdminGroup;

		/// <summary>
		/// The Organisation of which the Exchange server is a part.
		/// </summary>
		[Setting] public string Organisation;

		[Setting] public ArrayList StorageGroupSelections = new ArrayList();

		[Setting] public ServerInfo ServerInfo = new ServerInfo();

#endregion
		[NonSetting] 
		public static readonly ExchangeServerSelection Empty = new ExchangeServerSelection();

#endregion

#region Construction

		static ExchangeServerSelection() {
			StaticSettings.Load(typeof(ExchangeServerSelection));
		}

		public ExchangeServerSelection() {}

		public ExchangeServerSelection(ServerInfo ServerInfo, LogonUPD logon) {
			this.ServerInfo = ServerInfo;
			Logon = logon;
		}

		public ExchangeServerSelection(ExchangeServer server) {
			ServerInfo = server.ServerInfo;
			Logon = server.Logon;

			// Every storage group found on the server is added, each active by default.
			foreach (ExchangeStorageGroup storageGroup in server.GetStorageGroups() ?? new ExchangeStorageGroup[0]) {
				StorageGroupSelections.Add(new ExchangeStorageSelection(storageGroup.Name, storageGroup.Logon));
			}
		}

		public ExchangeServerSelection(SerializationInfo info, StreamingContext context) : base(info, context) {}

#endregion

#region Properties

		public ExchangeStorageSelection[] StorageGroupsArray {
			get { return (ExchangeStorageSelection[]) StorageGroupSelections.ToArray(typeof (ExchangeStorageSelection)); }
		}

		public string ExchangeVersion { get { return ServerInfo.Version; } }

		public string ServerName { get { return ServerInfo.Name; } }

#endregion

#region Public methods

		public void Add(ExchangeStorageSelection storageSelection) {
			if (storageSelection == null)
				return;

			// For an existing group of the same name only IsActive is copied over; the new
			// object's logon and mailboxes are dropped.
			if (StorageGroupSelections.Contains(storageSelection)) {
				var existingSelection = StorageGroupSelections[StorageGroupSelections.IndexOf(storageSelection)] as ExchangeStorageSelection;
				existingSelection.IsActive = storageSelection.IsActive;
			}
			else {
				StorageGroupSelections.Add(storageSelection);
			}
		}

#region Overrides

		public override string ToString() {
			return "Exchange Server: " + ServerInfo.Name;
		}

#endregion Overrides

#endregion

#region INTBackupSelection implementation

		public string ToNTBackupString() {
			var ret = String.Empty;
			if (IsActive) {
				foreach (ExchangeStorageSelection storageSelection in StorageGroupSelections) {
					// The Recovery Storage Group is skipped, matched by exact case-sensitive name,
					// along with inactive groups.
					if (!storageSelection.IsActive || storageSelection.Name == "Recovery Storage Group")
						// Exchange says we're not allowed back up the "recovery storage group"
						continue;
					ret += String.Format(STR_JET0MicrosoftInformationStore1, ServerName, storageSelection.Name);
				}
			}
			// Inactive servers give an empty string.
			return ret;
		}

		/// <summary>
		/// An inactive server always passes; for an active one, the backup DLL is checked before
		/// the storage groups are refreshed, and the first failure stops the test.
		/// </summary>
		public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock) {
			conditions = new BackupCondition[0];
			if (IsActive) {
				// check if the Exchange backup dll is available
				if (!ExchangeQuery.CheckExchangeBackupDLL()) {
					conditions = new[]{new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.NTBACKUP_EXCHANGE_DLL_NOT_INSTALLED, null, "ExchangeServerSelection.TestRuntimeSelection")};
					return false;
				}
				if (!ExchangeServer.RefreshStorageGroups(this)) {
					conditions = new[]{new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.SELECTED_EXCHANGE_SERVER_DOES_NOT_EXIST, null, "ExchangeServerSelection.TestRuntimeSelection")};
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object obj) {
			if (obj == null || GetType() != obj.GetType()) {
				return false;
			}
			var other = obj as ExchangeServerSelection;
			return (other.ServerName.ToLower() == ServerName.ToLower() && other.Logon.Domain == Logon.Domain);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

#endregion

		public bool HasActiveSelections()
		{
			return IsActive;
		}
	}
}
