/*
 * Describes a folder that SQL backups are written to and, when needed, a network share placed over
 * it. SetupRemoteBackups decides whether a share name is needed, and DestinationCheck in the
 * nested actions then creates the folder and the share. RuntimeDirectory returns the share's UNC
 * path instead of the folder while a share name is set. CleanupDestination removes the share. The
 * share name is not stored as a setting.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Help;
using WelmeVio.DB;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Net;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.SQL
{
	[Serializable]
	[ClassSetting(ClassSectionType.ByObjectState)]
	[SettingContext( "Dynamic text used in the area of the SQL destination, eg descriptions, error messages", "JW_device.jpg" )]
	public class SQLDirectory : FixedDestination
	{
		#region Member Variables
		[LocalizedSetting]
		private static string lsName = "SQL Directory";
		[LocalizedSetting]
		private static string lsDescriptionLong = "Any file path available for SQL use";
		[LocalizedSetting]
		private static string lsDescriptionShort = "SQL Directory";
		[LocalizedSetting]
		private static string lsShareDescription = "Automatic share created by PrineRex for SQL Server backups";

		/// <summary>
		/// Defaults to an "sql" folder under the preferences temp path. It may contain variables,
		/// which DestinationPath resolves.
		/// </summary>
		[Setting]
		private string path = System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, "sql");

		[NonSetting]
		private string shareName = null;
		#endregion

		/// <summary>
		/// Each read translates variables in the stored path and then sanitizes it. The setter
		/// stores the value as given.
		/// </summary>
		public string DestinationPath
		{
			get
			{
				string _path = this.path;
				_path = RequestTranslate(_path);
				_path = PathHandler.SanitizePath(_path);
				return _path;
			}
			set { path = value; }
		}

		/// <summary>
		/// Writes the resolved path back, so later reads start from the translated value, and only
		/// then lets the base class do its own replacement.
		/// </summary>
		public override void DoReplaceVariables()
		{
			this.DestinationPath = this.DestinationPath;
			base.DoReplaceVariables();
		}

		/// <summary>
		/// Uses only the volume root, so destinations on the same volume share one concurrency key.
		/// </summary>
		public override string ConcurrencyPath
		{ get { return WelmeVio.Traverser.Path.FromString(this.DestinationPath).VolumeRoot.LogicalPath; } }

		/// <summary>
		/// With a share name set, returns \\&lt;machine name&gt;\&lt;share name&gt;; otherwise
		/// returns the local destination path.
		/// </summary>
		public string RuntimeDirectory
		{
			get
			{ return !this.IsSharedByPrineRex ? this.DestinationPath : @"\\" + System.Environment.MachineName + @"\" + this.shareName; }
		}

		public bool IsSharedByPrineRex
		{
			get { return this.shareName != null; }
		}


		public SQLDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{ myActions = new SQLDirectoryActions( this ); }

		#region Static Constructor
		static SQLDirectory()
		{
			LocalizedSettings.Load(typeof(SQLDirectory));
		}
		#endregion

		#region ISerializable Implementation
		public SQLDirectory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Rebuilds the actions object bound to this instance after deserialization.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			myActions = new SQLDirectoryActions(this);
		}
		#endregion

		#region Display
		public override string UI_Name
		{ get { return lsName; } }

		public override string UI_DescriptionLong
		{ get { return lsDescriptionLong; } }

		public override string UI_DescriptionShort
		{ get { return lsDescriptionShort; } }

		public override string UI_BackupLocation
		{ get { return this.DestinationPath; } }

		protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
			return new ExpandableSettingControl[] { new WelmeVio.BA.BackupDestinations.Fixed.SQL.Controls.SQLDirectoryOptionsControl(this).ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.sqlDirectory)) };
		}

		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
			return new WelmeVio.BA.BackupDestinations.Fixed.SQL.Controls.SQLDirectoryOptionsControl(this);
		}

		#region Not Used
		public override DestinationType DestinationType
		{
			get { return DestinationType.SQLDirectory; }
		}
		#endregion

		#endregion

		public override BackupSchemes.BackupScheme[] GetBackupSchemes()
		{
			return new BackupSchemes.BackupScheme[] { new BackupSchemes.Fixed.SQL.SQLBasic(this.engineCapabilities), new BackupSchemes.Fixed.SQL.SQLTransactional(this.engineCapabilities) };
		}

		/// <summary>
		/// The test medium keeps 2 backups, and SQLBackupCache hands that count to its day-based
		/// pruning.
		/// </summary>
		public override GenericMedium CreateTestGenericMedium()
		{
			SQLDirectoryLocation medium = new SQLDirectoryLocation();
			medium.SetCache( new SQLBackupCache() );
			medium.Cache.Type = BackupCacheType.KeepNumberOfBackups;							
			medium.Cache.NumberOfBackupsToKeep = 2		;	

			return medium;
		}

		/// <summary>
		/// Destinations already given as UNC paths get no share. Otherwise the name combines the
		/// job key and sequence number: key "abc" with number 4 gives "BA_SQL_abc_4".
		/// </summary>
		public void SetupRemoteBackups(string jobKey, int jobSequenceNumber)
		{
			if (this.DestinationPath.StartsWith(@"\\"))
				return;

			this.shareName = "BA_SQL_" + jobKey + "_" + jobSequenceNumber.ToString();
		}

		public SQLDirectoryActions Actions
		{
			get { return (SQLDirectoryActions)base.myActions; }
		}

		#region Nested Classes
		[Serializable]
		public class SQLDirectoryActions : DestinationActions
		{
			private SQLDirectory dest;

			public SQLDirectoryActions(SQLDirectory dest)
				: base(dest)
			{ this.dest = dest; }

			#region Destination Check

			public override bool SupportsDestinationCheck
			{ get { return true; } }

			/// <summary>
			/// Creates the folder if it is missing, and a failure to create it is reported as
			/// ultra-critical and ends the check. When a share name is set, Cleanup runs before
			/// CreateShare, and a failed share is reported with the failure text appended to the
			/// path.
			/// </summary>
			public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
			{
				DestinationCheckSection _report = new DestinationCheckSection();
				_report.Status = BackupReportStatus.Success;

				if (!System.IO.Directory.Exists(this.dest.DestinationPath))
				{
					try
					{
						System.IO.Directory.CreateDirectory(this.dest.DestinationPath);
					}
					catch (Exception x)
					{
						_report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.SQL_BACKUP_DIRECTORY_DOES_NOT_EXIST, x.Message, this.Category));
						_report.AddUnsuccessful(this.dest.DestinationPath);
						return _report;
					}

					_report.AddSuccessful(this.dest.DestinationPath);
				}

				if (this.dest.shareName != null)
				{
					this.Cleanup();

					string _failureDescription;
					ShareResult _shareResult = NetShare.CreateShare(this.dest.DestinationPath, this.dest.shareName, lsShareDescription, out _failureDescription);
					if (_shareResult != ShareResult.Success)
					{
						_report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.SQL_BACKUP_DIRECTORY_CANNOT_SHARE, this.dest.DestinationPath + " - " + _failureDescription, this.Category));
						return _report;
					}
				}

				_report.AddSuccessful(this.dest.DestinationPath);
				return _report;
			}

			#endregion

			#region Cleanup

			public override bool SupportsCleanup
			{ get { return true; } }

			/// <summary>
			/// Deletes the share only when one was named, and leaves the folder in place.
			/// </summary>
			public override void CleanupDestination()
			{
				if (this.dest.shareName != null)
					NetShare.DeleteShare(this.dest.shareName);
			}
			#endregion

		}
		#endregion
	}

	[Serializable]
	[ClassSetting(ClassSectionType.ByObjectState)]
	public class SQLDirectoryLocation : FixedMediumLocation
	{
		public SQLDirectoryLocation() : base() { }

		#region ISerializable Implementation
		public SQLDirectoryLocation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion

	}
}
