using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using WelmeVio.BA.Licensing;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Win32;

namespace WelmeVio.PrineRex.Setup
{
	using Software = WelmeVio.Software.Software;

	/// <summary>
	/// Locates the data folder of an older installation so an upgrade can reuse its stored account
	/// details, version and product type.
	/// </summary>
	[Serializable]
	public class V4DataFinder
	{
		private const string BASICPREFS_FILENAME = "WelmeVio.Preferences.BasicPreferences.config";
		private const string PASSWORD_XPATH = "/configuration/WelmeVio.Preferences.BasicPreferences/objects/object[@id='1']/userPassword";
		private const string VERSION_NUMBER_XPATH = "/configuration/WelmeVio.Preferences.BasicPreferences/objects/object[@id='1']/versionNumber";
		private const string PRODUCT_TYPE_XPATH = "/configuration/WelmeVio.Preferences.BasicPreferences/objects/object[@id='1']/productType";
		private string commonApplicationDataPath;

		/// <summary>
		/// The running assembly's major version; data folders at or above this major are never
		/// treated as an older installation.
		/// </summary>
		private int TOO_LATE_VERSION { get { return GetType().Assembly.GetName().Version.Major; } }

		private string ProductFolder
		{
			get
			{
				return Software.Instance.IsMultiSite ? "PrineRex MultiSite Manager" : Software.Instance.BaseProductName;
			}
		}

		/// <summary>
		/// Lists folder names newest first, e.g. with major 12 on a non-Kamino product:
		/// "&lt;product&gt; V12" down to "&lt;product&gt; V4".
		/// </summary>
		private string[] FOLDERS_TO_CHECK
		{
			get
			{
				var folders = new List<string>();

				int startVersion = Software.Instance.IsKamino ? 1 : 4;

				// Starts at the current major, so the current version's own folder is also listed;
				// FindV4Details skips it only when it matches the current data path.
				for (int i = TOO_LATE_VERSION; i >= startVersion; i--)
					folders.Add(string.Format("{0} V{1}", ProductFolder, i.ToString()));

				return folders.ToArray();
			}
		}

		private string USERDOMAIN_XPATH
		{
			get
			{
				// On Kamino the account fields are read from the elements with a trailing "2"
				// instead.
				var path = "/configuration/WelmeVio.Preferences.BasicPreferences/objects/object[@id='1']/userDomain";
					
				if(Software.Instance.IsKamino)
					path += "2";

				return path;
			}
		}
		
		private string USERNAME_XPATH
		{
			get
			{
				var path = "/configuration/WelmeVio.Preferences.BasicPreferences/objects/object[@id='1']/userName";
					
				if(Software.Instance.IsKamino)
					path += "2";
			
				return path;
			}
		}

		public IEnumerable<string> PotentialBAProgramFolders
		{
			get
			{
				var folders = new List<string>();

				string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

				foreach (var folder in FOLDERS_TO_CHECK)
				{
					// On 64-bit Windows the x86 Program Files path is added before the native one
					// for each folder name.
					if (Environment.Is64BitOperatingSystem)
					{
						folders.Add(Path.Combine(programFilesX86, folder));
					}

					folders.Add(Path.Combine(programFilesFolder, folder));
				}

				return folders;
			}
		}
		
		public V4DataFinder(string commonApplicationDataPath)
		{
			this.commonApplicationDataPath = commonApplicationDataPath;
		}

		/// <summary>
		/// Looks for a v4 data directory and returns information on it. Kamino has additional XPaths that are used to find details.
		/// </summary>
		/// <returns></returns>
		public virtual V4Details FindV4Details()
		{
			string basePath = this.commonApplicationDataPath;
			string existingV5Path = BasicPreferences.GetInstance().DataPath;
			string productType = BasicPreferences.GetInstance().ProductType;

			//Start off the search checking the known V4 folders. This will speed up searching when e.g. C:\ProgramData has large
			//volumes of data in it
			foreach (string directory in FOLDERS_TO_CHECK)
			{
				string path = Path.Combine(basePath, directory);

				// Case-insensitive, trailing-backslash-insensitive match so the current
				// installation's own data folder is never picked up.
				if (path.ToLower().TrimEnd('\\') == existingV5Path.ToLower().TrimEnd('\\'))
					continue;

				// The first listed folder that yields details wins, so newer version folders take
				// precedence.
				var v4Details = GetV4Details(path, productType);

				if (v4Details != null)
					return v4Details;
			}

			//Odd case. No folders were found, so lets look in what folders there are. This might take a while.
			var versionSpecificDataPaths = new SortedList<Version, V4Details>();

			// Fallback scan of every subfolder; unreadable folders are skipped rather than
			// aborting the search.
			foreach (string directory in Directory.GetDirectories(basePath))
			{
				string possibleDataDirectory = directory;

				//Do not mistake the own folder where the HawkeyeV5 preferences reside
				if (possibleDataDirectory.ToLower().TrimEnd('\\') == existingV5Path.ToLower().TrimEnd('\\'))
					continue;

				try
				{
					string basicPreferencesFile = Path.Combine(Path.Combine(possibleDataDirectory, "configuration"), BASICPREFS_FILENAME);
					if (!File.Exists(basicPreferencesFile))
						continue;
				}
				catch
				{
					//I have seen case where folders are permission restricted like VaultSizeCache. We don't care about these and are going
					//to skip them
					continue;
				}

				V4Details v4Details;

				if (Software.Instance.IsKamino)
				{
					//We want precedence to be given to the V1 directory, the other are BA Hub work so they can be effectively ignored
					bool isV1 = directory.Contains("PrineRex Next Gen V1");

					//On Kamino we'll... accept non PrineRex configuration files, such as the Data Path detector one. These don't 
					//have product types, but the V1 folder does. Therefore in that scenario we don't filter on product type
					v4Details = GetV4Details(possibleDataDirectory, isV1 ? null : productType);
					// A V1 folder is accepted only if its stored major really is 1; any other
					// folder must not report a major at or above the current one.
					if (v4Details == null || isV1 && v4Details.VersionNumber.Major != 1)
					{
						//The Kamino check should ignore any non V1 data paths. The others should be ignored, except when it is a V1
						//config file, we want to find that.
						continue;
					}
					else if (!isV1 && v4Details.VersionNumber.Major >= TOO_LATE_VERSION)
					{
						continue;
					}
				}
				else //Everything else
				{
					v4Details = GetV4Details(possibleDataDirectory, productType);

					//Only pickup v4 or lower data directories
					if (v4Details == null || v4Details.VersionNumber.Major >= TOO_LATE_VERSION)
						continue;
				}

				try
				{
					// SortedList.Add throws on a duplicate version, so the first folder found for
					// a given version is kept.
					versionSpecificDataPaths.Add(v4Details.VersionNumber, v4Details);
				}
				catch
				{
					//This version path must already exist
				}
			}

			// The last entry is the highest version, so the newest older installation is returned;
			// with no candidates the result is null.
			if (versionSpecificDataPaths.Count > 0)
				return versionSpecificDataPaths.Values[versionSpecificDataPaths.Count - 1];

			return null;
		}

		/// <summary>
		/// Returns null when the preferences file is missing, unreadable, lacks any of the account
		/// or version nodes, or belongs to a different product than expectedProduct.
		/// </summary>
		protected virtual V4Details GetV4Details(string possibleDataDirectory, string expectedProduct = null)
		{
			try
			{
				string configDirectory = Path.Combine(possibleDataDirectory, "configuration");
				string basicPreferencesFile = Path.Combine(configDirectory, BASICPREFS_FILENAME);

				if (!File.Exists(basicPreferencesFile))
					return null;

				XmlDocument doc = new XmlDocument();
				// Clearing the resolver stops the loader from fetching external entities or DTDs
				// referenced by the file.
				doc.XmlResolver = null;
				doc.Load(basicPreferencesFile);

				// A missing node makes SelectSingleNode return null, and the resulting exception
				// is logged and yields null.
				string encryptedDomain = doc.DocumentElement.SelectSingleNode(USERDOMAIN_XPATH).InnerText;
				string encryptedUserName = doc.DocumentElement.SelectSingleNode(USERNAME_XPATH).InnerText;
				string encryptedPassword = doc.DocumentElement.SelectSingleNode(PASSWORD_XPATH).InnerText;

				string v4Version = doc.DocumentElement.SelectSingleNode(VERSION_NUMBER_XPATH).InnerText;

				string actualProductType;

				try
				{
					actualProductType = doc.DocumentElement.SelectSingleNode(PRODUCT_TYPE_XPATH).InnerText;
				}
				catch
				{
					//Default to desktop products
					actualProductType = InstalledProductType.PrineRex.ToString();
				}

				// A null or empty expectedProduct disables the product filter.
				if(!expectedProduct.IsNullOrEmpty() && actualProductType != expectedProduct)
				{
					EventLog.LogDebug("V4DataFinder.GetV4Details", string.Format("Config file '{0}' is not a {1} product, it's a {2} - ignoring", basicPreferencesFile, expectedProduct, actualProductType));

					return null;
				}

				return new V4Details(possibleDataDirectory, encryptedDomain, encryptedUserName, encryptedPassword, v4Version, actualProductType);
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.Critical, "PrineRexV4ToV5Migrator", "E01", string.Format("'{0}' is a PrineRex data directory but is now invalid", possibleDataDirectory), e);

				return null;
			}
		}
	}

	[Serializable]
	public class V4Details
	{
		public readonly string DataDirectory;
		public readonly string EncryptedUserDomain;
		public readonly string EncryptedUserName;
		public readonly string EncryptedPassword;
		public readonly Version VersionNumber;
		public readonly string ProductType;
		
		//This registry is not serializable, and should not be
	    [NonSerialized]
	    protected PrineRexRegistry _registry;

	    /// <summary>
	    /// Registry keys are resolved lazily on first read and cached; a setter value bypasses the
	    /// lookup.
	    /// </summary>
	    public PrineRexRegistry Registry
	    {
	        get { return GetRegistry(); }
            set { _registry = value; }
	    }

		public V4Details(string dataDirectory, string encryptedUserDomain, string encryptedUserName, string encryptedPassword, string versionNumber, string productType)
		{
			this.DataDirectory = dataDirectory;
			this.EncryptedUserDomain = encryptedUserDomain;
			this.EncryptedUserName = encryptedUserName;
			this.EncryptedPassword = encryptedPassword;
			// Stored versions may be partial or carry text suffixes, so they are normalised before
			// parsing.
			this.VersionNumber = GetVersionFromString(versionNumber);
			this.ProductType = productType;
		}

		/// <summary>
		/// .NET version can't parse version numbers lacking all three elements it requires
		/// </summary>
		/// <param name="versionString"></param>
		/// <returns></returns>
		public static Version GetVersionFromString(string versionString)
		{
			if (versionString == null)
				return new Version();

			var versionElements = versionString.Split('.');

			string newVersionString = "";
			int elementCount = 0;

			foreach (string element in versionElements)
			{
				int versionElementInt = 0;
				string versionElementString = element;

				// Drops trailing characters until the rest parses; "12rc" becomes 12.
				while (versionElementString.Length > 0 && !int.TryParse(versionElementString, out versionElementInt))
				{
					//Take off a character and try again until we have nothing left, or a parseable string
					versionElementString = versionElementString.Substring(0, versionElementString.Length - 1);
				}

				if (versionElementString.Length == 0)
					versionElementInt = 0;

				newVersionString += "." + versionElementInt.ToString();
				elementCount++;
			}

			// More than four parts are kept, which makes the Version constructor throw.
			for (; elementCount < 4; elementCount++)
				newVersionString += ".0";

			return new Version(newVersionString.TrimStart('.'));
		}

		/// <summary>
		/// Major versions prior to 8 have the version number in the registry key. Later versions are the same!
		/// </summary>
		/// <param name="baseKey"></param>
		/// <param name="nonVersionSpecificKey"></param>
		/// <param name="versionSpecificKey"></param>
		/// <param name="majorVersion"></param>
		private void GetKeys(string baseKey, out string nonVersionSpecificKey, out string versionSpecificKey, int majorVersion)
		{
			// For example major 7 gives "<base>\v7" for both keys, while major 9 gives "<base>\v9"
			// and the bare base key.
			versionSpecificKey = baseKey + @"\v" + majorVersion.ToString();

			if (majorVersion < 8)
				nonVersionSpecificKey = versionSpecificKey;
			else
				nonVersionSpecificKey = baseKey;
		}

		protected PrineRexRegistry GetRegistry()
		{
			if (this._registry == null)
			{
				string nonVersionSpecificKey;
				string versionSpecificKey;

				GetKeys(BasicPreferences.GetInstance().PrineRexBaseKey, out nonVersionSpecificKey, out versionSpecificKey, this.VersionNumber.Major);

				// The native key is tried first; if it has no install directory value, the
				// Wow6432Node key is tried.
				if (RegistryKeyEx.Exists(PrineRexRegistry.PrineRexRegistryHive, versionSpecificKey, PrineRexRegistry.InstallDirectoryValueName))
				{
					_registry = new PrineRexRegistry(PrineRexRegistry.PrineRexRegistryHive, versionSpecificKey, nonVersionSpecificKey, this.VersionNumber.Major);
				}
				else
				{
					GetKeys(BasicPreferences.PrineRexBaseKeyWow6432Node, out nonVersionSpecificKey, out versionSpecificKey, this.VersionNumber.Major);

					// If neither location has the value, _registry stays null and the lookup is
					// retried on the next read.
					if (RegistryKeyEx.Exists(PrineRexRegistry.PrineRexRegistryHive, versionSpecificKey, PrineRexRegistry.InstallDirectoryValueName))
						_registry = new PrineRexRegistry(PrineRexRegistry.PrineRexRegistryHive, versionSpecificKey, nonVersionSpecificKey, this.VersionNumber.Major);
				}
			}

			return _registry;
		}		
	}
}
