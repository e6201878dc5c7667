using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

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
	}
}
