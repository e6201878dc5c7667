using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WelmeVio.BA.BackupReporting;
using WelmeVio.DB;

namespace WelmeVio.BA.BackupEngines.MSSQL
{
	/// <summary>
	/// Maps what SQL Server answered to a backup or restore to the condition reported: the first
	/// error of a SqlException whose number is known (SQL Server ends a failed BACKUP/RESTORE with
	/// a general "terminating abnormally" error after the one that says why), else the unhandled
	/// SQL condition.
	/// </summary>
	public class MSSQLErrorMapper : IErrorMapper
	{
		private const string category = "MSSQLEngine";

		/// <summary>
		/// SQL Server error numbers and the conditions they are reported as.
		/// </summary>
		private static readonly Dictionary<int, BackupConditionEnum> conditionsByNumber = new Dictionary<int, BackupConditionEnum>
		{
			{ -2, BackupConditionEnum.SQL_SERVER_NOT_AVAILABLE_FOR_BACKUP },     // timeout
			{ 2, BackupConditionEnum.SQL_SERVER_NOT_AVAILABLE_FOR_BACKUP },      // server not found
			{ 53, BackupConditionEnum.SQL_SERVER_NOT_AVAILABLE_FOR_BACKUP },     // network path not found
			{ 18456, BackupConditionEnum.SQL_UNAUTHORISED_USER },                // login failed
			{ 229, BackupConditionEnum.SQL_UNAUTHORISED_USER },                  // permission denied on an object
			{ 262, BackupConditionEnum.SQL_UNAUTHORISED_USER },                  // permission denied in the database
			{ 916, BackupConditionEnum.SQL_UNAUTHORISED_USER },                  // login can't use the database
			{ 911, BackupConditionEnum.SQL_DATABASE_NOT_FOUND },                 // database does not exist
			{ 4060, BackupConditionEnum.SQL_DATABASE_INACCESSIBLE },             // database can't be opened
			{ 926, BackupConditionEnum.SQL_DATABASE_INACCESSIBLE },              // database marked suspect
			{ 942, BackupConditionEnum.SQL_DATABASE_INACCESSIBLE },              // database offline
			{ 3201, BackupConditionEnum.SQL_CANNOT_OPEN_DESTINATION },           // backup device can't be opened
			{ 3202, BackupConditionEnum.SQL_WRITE_FAILED },                      // write on backup device failed
			{ 3101, BackupConditionEnum.SQL_DATABASE_IN_USE },                   // exclusive access not obtained
			{ 3108, BackupConditionEnum.SQL_SERVER_MUST_BE_IN_SINGLE_USER_MODE },// master restore needs single user mode
			{ 3035, BackupConditionEnum.SQL_FULL_BACKUP_REQUIRED },              // differential without a full backup
			{ 4214, BackupConditionEnum.SQL_FULL_BACKUP_REQUIRED },              // log backup without a full backup
			{ 4208, BackupConditionEnum.SQL_CANNOT_BACKUP_LOG },                 // log backup under the simple recovery model
			{ 3154, BackupConditionEnum.SQL_BACKUP_FILE_DOESNT_MATCH_DATABASE }, // backup set of another database
			{ 3159, BackupConditionEnum.SQL_LOG_TAIL_NOT_BACKED_UP },            // tail of the log not backed up
		};

		public BackupCondition GetConditionForError(Exception e)
		{
			if (e is MasterTransactionalBackupsNotSupportedException)
				return new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.SQL_MASTER_TRANSACTIONAL_BACKUP_ATTEMPT, e.Message, category);

			SqlException sqlException = e as SqlException;
			if (sqlException != null)
			{
				foreach (SqlError error in sqlException.Errors)
				{
					BackupConditionEnum condition;
					if (conditionsByNumber.TryGetValue(error.Number, out condition))
						return new BackupCondition(BackupConditionSeverity.Critical, condition, error.Message, category);
				}
			}
			return new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.SQL_UNHANDLED_EXCEPTION, e.Message, category);
		}
	}
}
