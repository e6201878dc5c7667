/*
 * Describes one destination type offered for a job: the enum value written as its name, a display
 * name, a destination instance and the backup schemes it supports.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Core;
using WelmeVio.BA.Licensing;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupDestinationDescriptor
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public DestinationType DestinationType { get; set; }
		public string BackupDestinationTypeName { get; set; }
		public BackupDestination BackupDestination { get; set; }
		public IEnumerable<BackupSchemeDescriptor> SupportedBackupSchemes { get; set; }
	}
}
