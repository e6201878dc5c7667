/*
 * Result of posting backup jobs, holding fresh lists copied from the given ids and errors.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupJobPostResultValue
	{
		public BackupJobPostResultValue(IEnumerable<string> backupJobIds, IEnumerable<string> errors = null)
		{
			BackupJobIds = new List<string>(backupJobIds);
			// A null errors argument gives an empty list. A null backupJobIds makes the List
			// constructor throw.
			Errors = new List<string>(errors ?? Enumerable.Empty<string>());
		}

		/// <summary>
		/// An instance property exposes the static "-1" so that it serializes with every result.
		/// </summary>
		public string InvalidBackupJobId => InvalidBackupJobIdValue;
		public static readonly string InvalidBackupJobIdValue = "-1";

		public IList<string> BackupJobIds { get; }
		public IList<string> Errors { get; }
	}
}
