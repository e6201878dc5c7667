/*
 * Activity detail for a recovery run: the current file, item and byte counts processed and in
 * total, error and warning counts, source and target, start and end times, key and backup.
 */
using WelmeVio.BA.BackupDestinations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class RecoverActivityDetails : ActivityDetail
	{
		public string CurrentFile { get; set; }
		public ulong BytesRestoring { get; set; }
		public DateTime StartTime { get; set; }
		/// <summary>
		/// EndTime is nullable while StartTime is not, so only the end time can be absent.
		/// </summary>
		public DateTime? EndTime { get; set; }

		public int ItemsTotal { get; set; }
		public int ItemsProcessed { get; set; }

		public int ErrorsCount { get; set; }
		public int WarningsCount { get; set; }

		public int ItemsRestored { get; set; }
		public ulong BytesRestored { get; set; }
		public ulong BytesTotal { get; set; }

		public string To { get; set; }
		public string From { get; set; }

		public string Key { get; set; }

		public string Backup { get; set; }
    }
}
