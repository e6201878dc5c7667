/*
 * Describes one selectable backup selection type, with a URI for its items and a UI selector built
 * from the type.
 */
using WelmeVio.BA.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupSelectionTypeDescriptor
	{
		public BackupSelectionTypeDescriptor(BackupSelectionType backupSelectionType)
		{
			BackupSelectionType = backupSelectionType;
			// The selector is "BackupSelections_" followed by the enum member's name. It is
			// computed once, so a later change to BackupSelectionType does not update it.
			UISelector = string.Format("{0}_{1}", typeof(BackupSelections).Name, BackupSelectionType);
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public BackupSelectionType BackupSelectionType { get; set; }
		public string BackupSelectionItemsUri { get; set; }
		public string UISelector { get; set; }
	}
}
