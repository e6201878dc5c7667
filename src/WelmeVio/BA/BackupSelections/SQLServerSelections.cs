/*
 * Holds SQL Server backup selections and adds only a shared, pre-tested Empty instance to the base
 * collection.
 */
using System;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.Diagnostics;
using WelmeVio.BA.IO;
using WelmeVio.Settings;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSelections
{
	[Serializable]
	[ClassSetting(ClassSectionType.Class)]
	public class SQLServerSelections : BackupSelectionsBase
	{
        [NonSetting]
        public static readonly SQLServerSelections Empty;

		public SQLServerSelections() { }
		public SQLServerSelections(SerializationInfo info, StreamingContext context) : base (info, context) {}

		static SQLServerSelections()
		{
			// Empty is built and run through TestRuntimeSelections once, with callerCanBlock false
			// and the conditions discarded.
			Empty = new SQLServerSelections();
            WelmeVio.BA.BackupReporting.BackupCondition[] conditions;
			Empty.TestRuntimeSelections(out conditions, false);
		}
    }
}
