/*
 * Reports a restore condition raised when SQL instances the databases came from are absent on this
 * machine. The constructor turns the missing instances into one comma-separated string, the static
 * constructor loads the localized template, and Message inserts that string into the template's
 * single placeholder; severity is fixed at major warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.FileCatalogue;

namespace WelmeVio.Restore.RestoreErrors
{
	[Serializable]
	public class OriginalSQLInstanceNotFoundError : RestoreError
	{
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
		static string lsMessage = "The SQL databases cannot be restored  because SQL instance '{0}' is not found on this machine. SQL databases can only be restored to the original SQL instance. You may however restore the databases to an alternate location and recover them manually using SQL Server Management Console.";
		
		private string missingSQLInstances;

		/// <summary>
		/// Builds entries like "SQLEXPRESS (v13)", joined with commas. An empty sequence gives an
		/// empty name in the message; a null one throws.
		/// </summary>
		public OriginalSQLInstanceNotFoundError(IEnumerable<SQLServerInstance> instances)
		{
            // Select is lazy, but string.Join enumerates it at once, so the instances are read
            // only here and later changes to the sequence do not alter the message.
            this.missingSQLInstances =
                string.Join(
                    ", ",
                    instances.Select(
                        x =>
                        string.Format(
                            "{0} (v{1})",
                            x.InstanceName,
                            x.MajorVersion)));
		}

        /// <summary>
        /// Used by serialization; it only passes through to the base class and sets no field of its
        /// own.
        /// </summary>
        protected OriginalSQLInstanceNotFoundError(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

		static OriginalSQLInstanceNotFoundError()
		{
			LocalizedSettings.Load(typeof(OriginalSQLInstanceNotFoundError));
		}

		public override string Message
		{
			get
			{
                // Joining a one-element array returns that element unchanged, so the list is
                // inserted as built.
                return
                    string.Format(
                        OriginalSQLInstanceNotFoundError.lsMessage,
                        string.Join(
                            ", ",
                            new string[] { this.missingSQLInstances }));
			}
		}

		/// <summary>
		/// Fixed for every instance of this error, however many SQL instances are missing.
		/// </summary>
		public override BackupConditionSeverity Severity
		{
			get
			{
				return BackupConditionSeverity.MajorWarning;
			}
		}
	}
}
