using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.MSSQL
{
	/// <summary>
	/// Selections of the SQL engine: one set of SQL Server selections (servers and their
	/// databases), nothing else.
	/// </summary>
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class MSSQLEngineSelectionsCollection : SelectionsCollection, ISQLSelectionsCollection
	{
		public MSSQLEngineSelectionsCollection() : base()
		{
			this.mySelections.Add(new SQLServerSelections());
		}

		public MSSQLEngineSelectionsCollection(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		#region ISQLSelectionsCollection Members

		public SQLServerSelections SQLSelections
		{
			get 
			{
				foreach (SettingsBase s in this.mySelections)
				{
					if (s is SQLServerSelections)
					{
						return s as SQLServerSelections;
					}
				}
				return null;
			}
		}

		#endregion
	}
}
