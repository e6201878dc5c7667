using System;
using System.IO;
using System.Runtime.Serialization;

using WelmeVio.Config;
using WelmeVio.Settings;

namespace WelmeVio.Preferences
{
	/// <summary>
	/// The paths every part of the program works in.
	/// </summary>
	public interface IPathPreferences
	{
		string InstallationPath { get; }
		string DataPath { get; }
		string ConfigurationPath { get; }
		string LogsPath { get; }
		string TempPath { get; }
	}

	/// <summary>
	/// The preferences the web interface edits.
	/// </summary>
	public interface IBasicPreferences : IPathPreferences
	{
		bool EnableCryptoSafeGuard { get; set; }
		bool EnableCryptoSafeGuardShield { get; set; }
		string SmsNumber { get; set; }
		string SmsOptionalText { get; set; }
		void SaveSettings();
	}

	/// <summary>
	/// The program's basic preferences: the version and installation it is, the account it runs
	/// jobs as, its language and options, and where its data, configuration, logs, reports,
	/// catalogues and temporary files are kept (all below the data directory).
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.SingleOnly)]
	public class BasicPreferences : SettingsBase, IBasicPreferences
	{
		/// <summary>
		/// The program's key under HKEY_LOCAL_MACHINE, which holds its configuration values.
		/// </summary>
		internal const string BaseKey = @"SOFTWARE\PrineRex";
		public const string PrineRexBaseKeyWow6432Node = @"SOFTWARE\Wow6432Node\PrineRex";
		public const string PrineRexBaseUrl = "https://www.prinerex.com";
		public const string SupportEmail = "support@prinerex.com";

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

		/// <summary>
		/// Set in the configuration ("SupportMode") on the machines of the support staff, where
		/// the program must not look for devices, send mail or change the machine.
		/// </summary>
		public static bool SupportMode
		{
			get { return ConfigHelper.GetPropertyAsBool(ConfigHelper.DefaultConfigGroup, "SupportMode", false); }
		}

		[Setting] string versionNumber = string.Empty;
		[Setting] string internalVersion = string.Empty;
		[Setting] string productType = string.Empty;
		[Setting] string installationGuid = string.Empty;
		[Setting] string languageCode = "en";
		[Setting] string userName = string.Empty;
		[Setting] string userDomain = string.Empty;
		[EncryptedSetting] string userPassword = string.Empty;
		[Setting] bool isNoBUISpecified;
		[Setting] bool useWindowsTempDirectory;
		[Setting] string trueCryptInstallPath = string.Empty;
		[Setting] string smsNumber = string.Empty;
		[Setting] string smsOptionalText = string.Empty;
		[Setting] bool showWebDAVDestination;
		[Setting] bool showRsyncDestination;
		[Setting] bool mailboxDeprecationDoNotShowAgain;
		[Setting] bool isCryptoSafeGuardScannerEnabled = true;
		[Setting] bool isCryptoSafeGuardShieldEnabled;
		[Setting] bool enableCryptoSafeGuardGuestScan;
		[Setting] DateTime? cryptoSafeGuardIncrementalScanEpoch;
		[Setting] string cryptoSafeGuardExcludedGuests = string.Empty;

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

		#region Version and installation
		public string VersionNumber
		{
			get { return versionNumber; }
			set { versionNumber = value; }
		}

		/// <summary>
		/// The first part of VersionNumber; 0 while no version is set.
		/// </summary>
		public int MajorVersionNumber
		{
			get
			{
				int major;
				string first = (versionNumber ?? string.Empty).Split('.')[0];
				return int.TryParse(first, out major) ? major : 0;
			}
		}

		public string InternalVersion
		{
			get { return internalVersion; }
			set { internalVersion = value; }
		}

		public string ProductType
		{
			get { return productType; }
			set { productType = value; }
		}

		public string InstallationGuid
		{
			get { return installationGuid; }
			set { installationGuid = value; }
		}

		/// <summary>
		/// The program's key under HKEY_LOCAL_MACHINE, which holds its configuration values.
		/// </summary>
		public string PrineRexBaseKey
		{
			get { return BaseKey; }
		}

		/// <summary>
		/// The key of this major version under the program's key.
		/// </summary>
		public string PrineRexRegistryKey
		{
			get { return BaseKey + "\\v" + MajorVersionNumber; }
		}

		public string LanguageCode
		{
			get { return languageCode; }
			set { languageCode = value; }
		}
		#endregion

		#region Account and options
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public string UserDomain
		{
			get { return userDomain; }
			set { userDomain = value; }
		}

		public string UserPassword
		{
			get { return userPassword; }
			set { userPassword = value; }
		}

		/// <summary>
		/// No backup user account is given: jobs run as the account of the service.
		/// </summary>
		public bool IsNoBUISpecified
		{
			get { return isNoBUISpecified; }
			set { isNoBUISpecified = value; }
		}

		public string TrueCryptInstallPath
		{
			get { return trueCryptInstallPath; }
			set { trueCryptInstallPath = value; }
		}

		public string SmsNumber
		{
			get { return smsNumber; }
			set { smsNumber = value; }
		}

		public string SmsOptionalText
		{
			get { return smsOptionalText; }
			set { smsOptionalText = value; }
		}

		public bool ShowWebDAVDestination
		{
			get { return showWebDAVDestination; }
			set { showWebDAVDestination = value; }
		}

		public bool ShowRsyncDestination
		{
			get { return showRsyncDestination; }
			set { showRsyncDestination = value; }
		}

		public bool MailboxDeprecationDoNotShowAgain
		{
			get { return mailboxDeprecationDoNotShowAgain; }
			set { mailboxDeprecationDoNotShowAgain = value; }
		}

		public bool IsCryptoSafeGuardScannerEnabled
		{
			get { return isCryptoSafeGuardScannerEnabled; }
			set { isCryptoSafeGuardScannerEnabled = value; }
		}

		public bool IsCryptoSafeGuardShieldEnabled
		{
			get { return isCryptoSafeGuardShieldEnabled; }
			set { isCryptoSafeGuardShieldEnabled = value; }
		}

		public bool EnableCryptoSafeGuard
		{
			get { return isCryptoSafeGuardScannerEnabled; }
			set { isCryptoSafeGuardScannerEnabled = value; }
		}

		public bool EnableCryptoSafeGuardShield
		{
			get { return isCryptoSafeGuardShieldEnabled; }
			set { isCryptoSafeGuardShieldEnabled = value; }
		}

		public bool EnableCryptoSafeGuardGuestScan
		{
			get { return enableCryptoSafeGuardGuestScan; }
			set { enableCryptoSafeGuardGuestScan = value; }
		}

		/// <summary>
		/// When the incremental scans started; null until the first full scan sets it.
		/// </summary>
		public DateTime? CryptoSafeGuardIncrementalScanEpoch
		{
			get { return cryptoSafeGuardIncrementalScanEpoch; }
			set { cryptoSafeGuardIncrementalScanEpoch = value; }
		}

		public string CryptoSafeGuardExcludedGuests
		{
			get { return cryptoSafeGuardExcludedGuests; }
			set { cryptoSafeGuardExcludedGuests = value; }
		}
		#endregion

		#region Paths
		/// <summary>
		/// The data directory: DiagnosticsPath when set, else the configuration's "DataPath",
		/// else the program's folder in the common application data.
		/// </summary>
		internal static string GetDataPath()
		{
			if (!string.IsNullOrEmpty(DiagnosticsPath))
				return DiagnosticsPath;
			return ConfigHelper.GetProperty(ConfigHelper.DefaultConfigGroup, "DataPath",
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrineRex"));
		}

		internal static string GetConfigurationPath()
		{
			return Path.Combine(GetDataPath(), "configuration");
		}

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

		public string DataPath { get { return GetDataPath(); } }
		public string ConfigurationPath { get { return GetConfigurationPath(); } }
		public string LogsPath { get { return Path.Combine(DataPath, "logs"); } }
		public string ReportsPath { get { return Path.Combine(DataPath, "reports"); } }
		public string RestoreReportsPath { get { return Path.Combine(DataPath, "restoreReports"); } }
		public string RestoreReportPath { get { return RestoreReportsPath; } }
		public string HistoryPath { get { return Path.Combine(DataPath, "history"); } }
		public string JobsPath { get { return Path.Combine(DataPath, "jobs"); } }
		public string SummariesPath { get { return Path.Combine(DataPath, "summaries"); } }
		public string CataloguesPath { get { return Path.Combine(DataPath, "catalogues"); } }
		public string DiscoveredCataloguesPath { get { return Path.Combine(CataloguesPath, "discovered"); } }
		public string AddedCataloguesPath { get { return Path.Combine(CataloguesPath, "added"); } }
		public string VMRRPath { get { return Path.Combine(DataPath, "VMRR"); } }
		public string WebServicesPath { get { return Path.Combine(DataPath, "webservices"); } }
		public string ForensicsPath { get { return Path.Combine(DataPath, "forensics"); } }
		public string CryptoSafeGuardResultsPath { get { return Path.Combine(DataPath, "CryptoSafeGuardResults"); } }
		public string BacaViewsPath { get { return Path.Combine(DataPath, "bacaviews"); } }
		public string RsyncFsCachePath { get { return Path.Combine(DataPath, "fscache"); } }
		public string RsyncCryptoKeysPath { get { return Path.Combine(DataPath, "keys"); } }
		public string RsyncObfuscationPath { get { return Path.Combine(DataPath, "obf"); } }

		/// <summary>
		/// Take temporary files in the Windows temporary directory instead of the program's.
		/// </summary>
		public bool UseWindowsTempDirectory
		{
			get { return useWindowsTempDirectory; }
			set { useWindowsTempDirectory = value; }
		}

		public string TempPath
		{
			get { return useWindowsTempDirectory ? Path.GetTempPath() : Path.Combine(DataPath, "temp"); }
		}

		/// <summary>
		/// Where jobs keep their working files; the configuration's "TemporaryWorkDirectory" when
		/// set, else TempPath.
		/// </summary>
		public string TemporaryWorkDirectory
		{
			get { return ConfigHelper.GetProperty(ConfigHelper.DefaultConfigGroup, "TemporaryWorkDirectory", TempPath); }
		}

		/// <summary>
		/// A new, unused path in the temporary directory whose name starts with prefix; nothing is
		/// created there.
		/// </summary>
		public string GetTempFileName(string prefix)
		{
			Directory.CreateDirectory(TempPath);
			string path;
			do
			{
				path = Path.Combine(TempPath, prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp");
			}
			while (File.Exists(path) || Directory.Exists(path));
			return path;
		}
		#endregion
	}
}
