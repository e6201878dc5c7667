/*
 * Base model for a backup destination, which is always read through BackupDestinationConverter so
 * that its DestinationType decides the concrete subclass.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	[Newtonsoft.Json.JsonConverter(typeof(BackupDestinationConverter))]
	public class BackupDestination
	{
		public BackupDestination()
		{
			// The runtime class name becomes the default UISelector, so each subclass gets its own
			// value without setting it.
			UISelector = this.GetType().Name;
		}
		public virtual void Obfuscate()
		{
		}

		[JsonConverter(typeof(StringEnumConverter))]
	    public DestinationType DestinationType { get; set; }

		public string ImageUri { get; set; }

		public string UISelector { get; set; }

		public BackupScheme BackupScheme { get; set; }
	}
}
