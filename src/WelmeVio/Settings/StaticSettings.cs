using System;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Loads and saves the fields a class marks with StaticSettingAttribute, kept in the class's
	/// static section.
	/// </summary>
	public static class StaticSettings
	{
		/// <summary>
		/// Loads the static settings of type; false when none are saved or they cannot be read,
		/// and the fields keep their values.
		/// </summary>
		public static bool Load(Type type)
		{
			return SettingsBase.LoadSettings(type, FieldSetType.Static, null, true, null);
		}

		public static void Save(Type type)
		{
			SettingsBase.SaveSections(type, FieldSetType.Static, false);
		}
	}
}
