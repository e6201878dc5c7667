using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.BackupEngines.MSSQL
{
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class MSSQLEngineCapabilities : EngineCapabilities
	{
		public MSSQLEngineCapabilities() : base()
		{
			this.SetupSelections(new SelectionTypeEnum[] { SelectionTypeEnum.SQL_Database });
		}
				
		public MSSQLEngineCapabilities(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// The serialization constructor does not set the selection types, so they are set here
		/// again, as in the default constructor.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);

			this.SetupSelections(new SelectionTypeEnum[] { SelectionTypeEnum.SQL_Database });
		}

		/// <summary>
		/// Full database backups, and transaction log backups between them (the SQL schemes).
		/// </summary>
		public override BackupMethod[] BackupMethods
		{
			get { return new BackupMethod[] { BackupMethod.Full, BackupMethod.TLog }; }
		}

		public override BackupMode[] BackupModes
		{
			get { return new BackupMode[] { BackupMode.Automatic, BackupMode.Overwrite }; }
		}

		/// <summary>
		/// The server writes each database backup to a .bak file.
		/// </summary>
		public override string BackupFileExtension
		{
			get { return ".bak"; }
		}
	}
}
