using WelmeVio.Globalization;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Settings.Samples
{
	public static class SettingsLocalized
	{
		[LocalizedSetting]
		public static string DisplayToUser;

		static SettingsLocalized()
		{
			LocalizedSettings.Load(typeof(SettingsLocalized));
		}
	}

	/// <summary>
	/// This shows Containing only setting. No LoadSettings call is needed.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class SettingsContainedOnly : SettingsBase
	{
		[Setting]
		public string Name;
		[Setting]
		public DateTime Date;

		public SettingsContainedOnly()
		{
		}

		public SettingsContainedOnly(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// This shows Containing only setting.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.SingleOnly)]
	public class SettingsSingle : SettingsBase
	{
		[Setting]
		public string Name;
		[Setting]
		public DateTime Date;

		[NonSetting]
		static SettingsSingle StaticInstance = null;

		private SettingsSingle()
		{
			// Without this load the fields keep their type defaults until something else loads
			// them.
			LoadSettings();		// Don't forget to call LoadSettings at least once to init the object.
		}
		/// <summary>
		/// Lazy and without a lock, so two threads on first use can each build and load an
		/// instance.
		/// </summary>
		public static SettingsSingle GetInstance()
		{
			if (StaticInstance == null)
			{
				StaticInstance = new SettingsSingle();
			}
			return StaticInstance;
		}
		public SettingsSingle(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Set up default settings
		/// </summary>
		public static void ResetDefaults()
		{
			// Building through the private constructor loads stored values first, so any setting
			// not assigned below is saved as a default with its loaded value.
			SettingsSingle defaultSettings = new SettingsSingle();
			defaultSettings.Name = "defaultName";
			defaultSettings.SaveDefaultSettings();
		}
	}

	/// <summary>
	/// This shows how to use StaticSetting.
	/// </summary>
	static class SettingsStatic
	{
		[StaticSetting]
		public static string ServerName;

		/// <summary>
		/// Runs once before first use of the class, so ServerName is already loaded when read.
		/// </summary>
		static SettingsStatic()
		{
			LoadStatics();
		}

		public static void LoadStatics()
		{
			StaticSettings.Load(typeof(SettingsStatic));
		}
		public static void SaveStatics()
		{
			StaticSettings.Save(typeof(SettingsStatic));
		}

		/// <summary>
		/// Set up default settings
		/// </summary>
		public static void ResetDefaults()
		{
			// Changes the live value and persists it at once, unlike SettingsSingle, which saves
			// defaults separately.
			ServerName = "defaultServerName";
			SaveStatics();
		}
	}
}
