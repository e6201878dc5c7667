/*
 * Activity detail for cloud backups: total and transferred file counts and sizes as unsigned
 * 64-bit values, and the file paths currently being handled.
 */
using WelmeVio.BA.BackupDestinations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
	public class CloudBackupActivityDetails: ActivityDetail
	{
		public ulong TotalFiles { get; set; }
		public ulong TransferredFiles { get; set; }
		public ulong TotalSize { get; set; }
		public ulong TransferredSize { get; set; }

		public IEnumerable<String> CurrentFilePaths { get; set; }
	}
}
