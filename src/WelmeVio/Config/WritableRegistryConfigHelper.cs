/*
 * Writes and deletes string values under a section's registry key. Both methods ask the base
 * helper for the section key with the writable flag set. When that call gives null, they do
 * nothing. Delete failures are traced and not rethrown.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace WelmeVio.Config
{
	internal class WritableRegistryConfigHelper : ConfigHelper, IWritableRegistryConfigHelper
	{
		public WritableRegistryConfigHelper()
			: base(true, false)
		{
			// ncrunch: no coverage
		}

		public void SetProperty(string section, string property, string value)
		{
			var sectionProperty = GetSectionRegistryKey(section, true);
			if (sectionProperty != null)
				sectionProperty.SetValue(property, value, RegistryValueKind.String);
		}

		public void SetProperty<T>(string section, string property, T value)
		{
			// The value is stored as its ToString text; a null reference-type value throws here.
			SetProperty(section, property, value.ToString());
		}


		public void DeleteProperty(string section, string property)
		{
			try
			{
				var sectionKey = GetSectionRegistryKey(section, true);
				if (sectionKey != null)
					sectionKey.DeleteValue(property, false);
			}
			catch (Exception exception)
			{
				Trace.WriteLine($"Failed deleting value '{section}\\{property}' from the registry key. Error : {exception.GetType().Name} - {exception.Message}");
			}
		}
	}
}
