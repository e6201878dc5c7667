using System;
using System.IO;
using System.Runtime.Serialization;

using WelmeVio.Settings;

namespace WelmeVio.Preferences
{
	/// <summary>
	/// The program's basic preferences: where its data, configuration, logs and temporary files
	/// are kept, and the values the whole program shares.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.SingleOnly)]
	public class BasicPreferences : SettingsBase
	{
		[NonSetting]
		static BasicPreferences instance;
		[NonSetting]
		static readonly object instanceLock = new object();

		/// <summary>
		/// When set, the data of this application domain (its settings, logs and temporary files)
		/// is kept in this directory instead of the program's data directory.
		/// </summary>
		[NonSetting]
		public static string DiagnosticsPath;

		protected BasicPreferences()
		{
			LoadSettings();
		}

		public BasicPreferences(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public static BasicPreferences GetInstance()
		{
			lock (instanceLock)
			{
				if (instance == null)
					instance = new BasicPreferences();
				return instance;
			}
		}

		/// <summary>
		/// The language the program shows its texts in; English when empty.
		/// </summary>
		[Setting]
		string languageCode = "en";

		public string LanguageCode
		{
			get { return languageCode; }
			set { languageCode = value; }
		}

		#region Paths
		/// <summary>
		/// The directory the program's files are installed in.
		/// </summary>
		public string InstallationPath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		/// <summary>
		/// The translations: a directory for each language.
		/// </summary>
		public string I18nPath
		{
			get { return Path.Combine(InstallationPath, "i18n"); }
		}

		/// <summary>
		/// The data directory: DiagnosticsPath when set, otherwise the program's folder in the
		/// common application data.
		/// </summary>
		internal static string GetDataPath()
		{
			if (!string.IsNullOrEmpty(DiagnosticsPath))
				return DiagnosticsPath;
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrineRex");
		}

		internal static string GetConfigurationPath()
		{
			return Path.Combine(GetDataPath(), "configuration");
		}

		public string DataPath
		{
			get { return GetDataPath(); }
		}

		public string ConfigurationPath
		{
			get { return GetConfigurationPath(); }
		}
		#endregion
	}
}
