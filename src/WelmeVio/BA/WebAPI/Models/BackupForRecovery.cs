/*
 * Model for one backup that can be recovered: catalogue id and path, job and label, backup date,
 * last restore date and result, destination details, recovery types, password needs, computer name
 * and engine type.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupForRecovery
	{
		public System.Guid CatalogueUId { get; set; }
		public string CataloguePath { get; set; }
		public string JobName { get; set; }
		public string Label { get; set; }
		public DateTime BackupDate { get; set; }
		/// <summary>
		/// Nullable, so a restore date can be absent even though LastRestoredStatus always has a
		/// value.
		/// </summary>
		public DateTime? LastRestoredDate { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public OperationResultStatus LastRestoredStatus { get; set; }
		public string BackupDestinationDescription { get; set; }
		public string BackupDestinationType { get; set; }
		public string BackupLocation { get; set; }
		public bool IsCloudBackupDestination { get; set; }

		/// <summary>
		/// ItemConverterType applies StringEnumConverter to each element, so the collection
		/// serializes as an array of enum names.
		/// </summary>
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public IEnumerable<RecoveryType> RecoveryTypes { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public PasswordRequiredStep WhenPasswordRequired { get; set; }
		public bool IsNonEmptyPasswordRequired { get; set; }
		public bool IsCatalogueEncrypted { get; set; }
		public string ComputerName { get; set; }
		public string JobId { get; set; }
		public string ExecutionKey { get; set; }
		public string OriginalCataloguePath { get; set; }
		/// <summary>
		/// Unlike the other enums here, this has no converter attribute, so under default settings
		/// it serializes as a number.
		/// </summary>
		public BackupEngineType BackupEngineType { get; set; }
	}
}
