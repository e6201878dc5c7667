/*
 * Report for a restore run: job name and execution key, start and end times and duration, sizes,
 * version, backup date, destination type, selections, report link, status and result.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class RestoreReport
	{
		public string JobName { get; set; }
		public String ExecutionKey { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public string Key { get; set; }
		public string Version { get; set; }
		public ulong TotalRestoreSize { get; set; }
		public int TotalSize { get; set; }
		public DateTime BackupDate { get; set; }
		/// <summary>
		/// Despite its name, this holds only the destination type enum, written by name, and not a
		/// BackupDestination object.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public DestinationType BackupDestination { get; set; }
		public BackupSelections BackupSelections { get; set; }
		public string ReportUri { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public OperationStatus Status { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public OperationResultStatus ResultStatus { get; set; }
		public string Duration { get; set; }
	}
}
