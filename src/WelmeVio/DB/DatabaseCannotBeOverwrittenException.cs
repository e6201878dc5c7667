using System;
using WelmeVio.Globalization;

namespace WelmeVio.DB
{
	/// <summary>
	/// Thrown to signal that an attempt to overwrite a database with a different database, probably through a restore,
	/// could not be completed.  The most likely cause is an existing database with an identical name in the destination
	/// of a restore.
	/// </summary>
	[Serializable]
	public class DatabaseCannotBeOverwrittenException : ApplicationException
	{
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsBackupDifferentFromExistingDatabase = "The backup set holds a backup of a database other than the existing '{0}' database. Please do a system recovery before running this point-in-time restore.";

		public DatabaseCannotBeOverwrittenException(string databaseName, Exception innerException)
			: base(String.Format(lsBackupDifferentFromExistingDatabase, databaseName), innerException)
		{}
	}
}
