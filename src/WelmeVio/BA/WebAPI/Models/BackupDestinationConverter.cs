/*
 * Picks which BackupDestination subclass to create while JSON is deserialized, based on the
 * DestinationType string in the incoming object. The base JsonCreationConverter then fills that
 * instance from the same JSON.
 */
using WelmeVio.BA.BackupDestinations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupDestinationConverter : JsonCreationConverter<BackupDestination>
	{
		protected override BackupDestination Create(Type objectType, JObject jObject)
		{
			BackupDestination destination = null;
			// Takes the JSON key from the DestinationType member itself rather than from a string
			// literal.
			var destinationTypeMemberName = ReflectionExtensions.GetMemberName((BackupDestination)null, b => b.DestinationType);
			var destinationTypeStr = jObject.Value<string>(destinationTypeMemberName);
			DestinationType destinationType;

			// Enum.TryParse is case-sensitive here, and a missing value fails the parse. A
			// missing, unknown or differently cased value leaves destination null, and the base
			// ReadJson then throws JsonSerializationException.
			if (System.Enum.TryParse(destinationTypeStr, out destinationType))
			{
				// Enum values that have no case below also fall through with null.
				switch (destinationType)
				{
					case DestinationType.NAS:
						destination = new Destinations.NAS();
						break;
					case DestinationType.LocalDirectory:
						destination = new Destinations.LocalDirectory();
						break;
					case DestinationType.Cloud_AWS:
						destination = new Destinations.AmazonS3Destination();
						break;
					case DestinationType.Cloud_Azure:
						destination = new Destinations.AzureBlobStorageDestination();
						break;
					case DestinationType.Cloud_WebDAV:
						destination = new Destinations.WebDAVDestination();
						break;
				}
			}

			return destination;
		}
	}
}
