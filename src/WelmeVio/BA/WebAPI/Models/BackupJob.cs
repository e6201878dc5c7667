/*
 * Web API model of a backup job: identity, parent and dependent job ids, suspension and licence
 * flags, engine type, selections, destination, last run result and timing, and the next scheduled
 * backup time.
 */
using WelmeVio.BA.Core;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupJob
	{
		public String Id { get; set; }
		public String Name { get; set; }
		public String Description { get; set; }
		public Boolean Suspended { get; set; }
		public Boolean Licensed { get; set; }
		public String ParentId { get; set; }
		public IEnumerable<string> DependentIds { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public BackupEngineType BackupEngineType { get; set; }
		public BackupSelections BackupSelections { get; set; }
		public BackupDestination BackupDestination { get; set; }
		/// <summary>
		/// Read-only from outside; only SetNextBackupTime, within this assembly, assigns it.
		/// Newtonsoft skips private setters by default, so incoming JSON leaves it null.
		/// </summary>
		public DateTime? NextBackupTime {
			get;
			private set;
		}

		internal void SetNextBackupTime(DateTime? nextBackupTime)
		{
			NextBackupTime = nextBackupTime;
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public OperationResultStatus ResultStatus { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public OperationStatus Status { get; set; }

		public DateTime? LastRunStartDateTime { get; set; }
		public string LastRunDuration { get; set; }
	}
}
