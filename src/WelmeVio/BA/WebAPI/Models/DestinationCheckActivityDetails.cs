/*
 * Activity detail for a destination check, giving the destination type by its enum name.
 */
using WelmeVio.BA.BackupDestinations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class DestinationCheckActivityDetails : ActivityDetail
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public DestinationType DestinationType { get; set; }
	}
}
