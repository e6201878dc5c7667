/*
 * Picks the concrete BackupScheme subclass while JSON is deserialized, by matching the object's
 * UISelector string against known class names.
 */
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.CloudCity;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupSchemeConverter : JsonCreationConverter<BackupScheme>
	{
		protected override BackupScheme Create(Type objectType, JObject jObject)
		{
			BackupScheme scheme = null;

			var propName = ReflectionExtensions.GetMemberName((BackupScheme)null, b => b.UISelector);
			var jToken = jObject.Value<string>(propName);
			// Matching is exact and case-sensitive. A missing or unknown selector takes the
			// default branch, so this method never returns null.
			switch (jToken)
			{
				// The base constructor writes GetType().Name into UISelector, so each label here
				// equals its subclass's own selector; for example CloudBasic writes "CloudBasic".
				case nameof(BackupSchemes.LocalDrivePeriodicFullIncrementalForLazarus):
					scheme = new BackupSchemes.LocalDrivePeriodicFullIncrementalForLazarus();
					break;
				case nameof(BackupSchemes.NASBasicForLazarus):
					scheme = new BackupSchemes.NASBasicForLazarus();
					break;
				case "CloudBasic":
					scheme = new BackupSchemes.CloudBasic();
					break;
				case "CloudGFS":
					scheme = new BackupSchemes.CloudGFS();
					break;
				case "CryptoSafeGuardManualScheme":
					scheme = new BackupSchemes.CryptoSafeGuardManualScheme();
					break;
				default:
					// Populate then fills this plain scheme, including the unmatched UISelector
					// taken from the JSON.
					scheme = new BackupScheme();
					break;
			}

			return scheme;
		}
	}
}
