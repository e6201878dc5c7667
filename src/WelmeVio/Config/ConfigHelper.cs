using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using Microsoft.Win32;

using WelmeVio.Preferences;

namespace WelmeVio.Config
{
	/// <summary>
	/// Reads the program's configuration values: from the program's registry key (a section is a
	/// subkey of it, the default section "" the key itself) and, where the helper is made so, from
	/// the application configuration file's appSettings, as "section.property" or, in the default
	/// section, "property". The registry value wins over the file's.
	/// </summary>
	public class ConfigHelper : IConfigHelper
	{
		public const string DefaultConfigGroup = "";
		public const string InternalToolsConfigGroup = "InternalTools";

		/// <summary>
		/// Reads the registry and the configuration file.
		/// </summary>
		public static readonly IConfigHelper Default = new ConfigHelper(true, true);

		/// <summary>
		/// Reads and writes the registry only.
		/// </summary>
		public static readonly IWritableRegistryConfigHelper RegistryOnly = new WritableRegistryConfigHelper();

		readonly bool useRegistry;
		readonly bool useAppConfig;

		protected ConfigHelper(bool useRegistry, bool useAppConfig)
		{
			this.useRegistry = useRegistry;
			this.useAppConfig = useAppConfig;
		}

		/// <summary>
		/// The registry key of a section under the program's key; null when it does not exist and
		/// writable is not set, or cannot be opened.
		/// </summary>
		protected RegistryKey GetSectionRegistryKey(string section, bool writable)
		{
			string name = BasicPreferences.BaseKey;
			if (!string.IsNullOrEmpty(section))
				name += "\\" + section;
			try
			{
				return writable ? Registry.LocalMachine.CreateSubKey(name) : Registry.LocalMachine.OpenSubKey(name, false);
			}
			catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException)
			{
				return null;
			}
		}

		/// <summary>
		/// The value of the property as text, or null when it is not set.
		/// </summary>
		protected string Read(string section, string property)
		{
			if (useRegistry)
			{
				using (RegistryKey key = GetSectionRegistryKey(section, false))
				{
					object value = key == null ? null : key.GetValue(property);
					if (value != null)
						return Convert.ToString(value, CultureInfo.InvariantCulture);
				}
			}
			if (useAppConfig)
			{
				string value = ConfigurationManager.AppSettings[string.IsNullOrEmpty(section) ? property : section + "." + property];
				if (value != null)
					return value;
			}
			return null;
		}

		#region IConfigHelper
		string IConfigHelper.GetProperty(string section, string property)
		{
			string value = Read(section, property);
			if (value == null)
				throw new ConfigurationErrorsException(string.Format("Configuration value '{0}' of section '{1}' is not set", property, section));
			return value;
		}

		string IConfigHelper.GetProperty(string section, string property, string defaultValue)
		{
			return Read(section, property) ?? defaultValue;
		}

		bool IConfigHelper.GetPropertyAsBool(string section, string property)
		{
			return ParseBool(((IConfigHelper)this).GetProperty(section, property));
		}

		bool IConfigHelper.GetPropertyAsBool(string section, string property, bool defaultValue)
		{
			string value = Read(section, property);
			return value == null ? defaultValue : ParseBool(value);
		}

		int IConfigHelper.GetPropertyAsInt(string section, string property)
		{
			return int.Parse(((IConfigHelper)this).GetProperty(section, property), CultureInfo.InvariantCulture);
		}

		int IConfigHelper.GetPropertyAsInt(string section, string property, int defaultValue)
		{
			int result;
			string value = Read(section, property);
			return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		ulong IConfigHelper.GetPropertyAsULong(string section, string property, ulong defaultValue)
		{
			ulong result;
			string value = Read(section, property);
			return value != null && ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		T IConfigHelper.GetPropertyAsEnum<T>(string section, string property)
		{
			return (T)Enum.Parse(typeof(T), ((IConfigHelper)this).GetProperty(section, property), true);
		}

		T? IConfigHelper.GetPropertyAsEnumOrNull<T>(string section, string property)
		{
			T result;
			string value = Read(section, property);
			if (value != null && Enum.TryParse(value, true, out result))
				return result;
			return null;
		}

		T IConfigHelper.GetPropertyAsEnum<T>(string section, string property, T defaultValue)
		{
			T result;
			string value = Read(section, property);
			return value != null && Enum.TryParse(value, true, out result) ? result : defaultValue;
		}

		/// <summary>
		/// The values of the section: its registry values, under the file's values of it.
		/// </summary>
		IDictionary IConfigHelper.GetSection(string section)
		{
			Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);
			if (useAppConfig)
			{
				string prefix = string.IsNullOrEmpty(section) ? string.Empty : section + ".";
				foreach (string name in ConfigurationManager.AppSettings.AllKeys)
				{
					if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (prefix.Length > 0 || name.IndexOf('.') < 0))
						values[name.Substring(prefix.Length)] = ConfigurationManager.AppSettings[name];
				}
			}
			if (useRegistry)
			{
				using (RegistryKey key = GetSectionRegistryKey(section, false))
				{
					if (key != null)
					{
						foreach (string name in key.GetValueNames())
							values[name] = Convert.ToString(key.GetValue(name), CultureInfo.InvariantCulture);
					}
				}
			}
			return values;
		}

		bool IConfigHelper.HasProperty(string section, string property)
		{
			return Read(section, property) != null;
		}

		/// <summary>
		/// Whether the "Debug" value of the default section is set.
		/// </summary>
		bool IConfigHelper.IsDebug
		{
			get { return ((IConfigHelper)this).GetPropertyAsBool(DefaultConfigGroup, "Debug", false); }
		}
		#endregion

		/// <summary>
		/// "true"/"false" in any case, or a number, non-zero being true.
		/// </summary>
		static bool ParseBool(string value)
		{
			bool result;
			if (bool.TryParse(value.Trim(), out result))
				return result;
			return long.Parse(value.Trim(), CultureInfo.InvariantCulture) != 0;
		}

		#region Default config
		public static string GetProperty(string section, string property)
		{
			return Default.GetProperty(section, property);
		}

		public static string GetProperty(string section, string property, string defaultValue)
		{
			return Default.GetProperty(section, property, defaultValue);
		}

		public static bool GetPropertyAsBool(string section, string property)
		{
			return Default.GetPropertyAsBool(section, property);
		}

		public static bool GetPropertyAsBool(string section, string property, bool defaultValue)
		{
			return Default.GetPropertyAsBool(section, property, defaultValue);
		}

		public static int GetPropertyAsInt(string section, string property)
		{
			return Default.GetPropertyAsInt(section, property);
		}

		public static int GetPropertyAsInt(string section, string property, int defaultValue)
		{
			return Default.GetPropertyAsInt(section, property, defaultValue);
		}

		public static ulong GetPropertyAsULong(string section, string property, ulong defaultValue)
		{
			return Default.GetPropertyAsULong(section, property, defaultValue);
		}

		public static T GetPropertyAsEnum<T>(string section, string property) where T : struct
		{
			return Default.GetPropertyAsEnum<T>(section, property);
		}

		public static T? GetPropertyAsEnumOrNull<T>(string section, string property) where T : struct
		{
			return Default.GetPropertyAsEnumOrNull<T>(section, property);
		}

		public static T GetPropertyAsEnum<T>(string section, string property, T defaultValue) where T : struct
		{
			return Default.GetPropertyAsEnum(section, property, defaultValue);
		}

		public static bool HasProperty(string section, string property)
		{
			return Default.HasProperty(section, property);
		}
		#endregion
	}
}
