/*
 * Describes a cloud backup destination by its credentials, authentication scheme and default
 * request-rate limiter settings. The credentials are either an ID and API key or a connection
 * string, chosen by the authentication scheme. The settings upgrade, Initialize and the
 * constructor each give the scheme and limiter settings a value when they are missing.
 * DestinationEquals builds on the base comparison and then compares only the credentials that the
 * active scheme uses. AssignDestination carries the limiter settings over when the source is also
 * a cloud destination.
 */
using System;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Cloud;
using WelmeVio.Config;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.BA.CloudCity.Destinations
{
    /// <summary>
    /// Base for all cloud-based destinations
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Main)]
    public abstract class CloudDestination : CloudDestinationBase, ICloudDestination
    {
        [Settings.Setting]private CloudAuthenticationScheme _authenticationScheme;
        [EncryptedSetting]private string _id = "";
        [EncryptedHiddenSetting]private string _apiKey = "";
        [EncryptedHiddenSetting]private string _connectionString = "";
        [Setting]private CloudLimiterSettings defaultLimiterSettings;

        /// <summary>
        /// New destinations start with ID-and-key authentication and a fresh limiter settings
        /// object; the serialization constructor sets neither and relies on the stored settings,
        /// HandleSettingsUpgrade and Initialize instead.
        /// </summary>
        public CloudDestination(EngineCapabilities capabilities)
            : base(capabilities)
        {
            AuthenticationScheme = CloudAuthenticationScheme.IdAndKey;
            InitOrUpdateDefaultLimiterSettings();
        }

        public CloudDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public CloudDestination(CloudDestination other)
            : base(other)
        {
        }

        public CloudLimiterSettings DefaultLimiterSettings
        {
            get { return defaultLimiterSettings; }
        }

        public bool IsDefaultLimiterConfigSupported
        {
            get
            {
                // Default request-rate limits belong to the Wasabi, Backblaze B2, Google Cloud
                // Storage and BackupXChange destinations, which this version's DestinationType
                // does not have; every destination here keeps an empty CloudLimiterSettings.
                return false;
            }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        public virtual string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public CloudAuthenticationScheme AuthenticationScheme
        {
            get { return _authenticationScheme; }
            set { _authenticationScheme = value; }
        }

        public override string UI_Detail
        {
            get
            {
                // Region lookup example: if Region matches a GetRegions entry, the text is
                // "<region name> : <container>". An empty region or a code that matches no entry
                // gives just the container name.
                string regionCode = ThisCloudDestinationBase.Region;
                if (!StringHelper.IsNullOrEmpty(regionCode))
                {
                    var regionData = GetRegions().FirstOrDefault(r => r.Code == regionCode);
                    if (regionData != null)
                    {
                        return string.Format("{0} : {1}", regionData.Name, ContainerName);
                    }
                }

                return string.Format("{0}", ContainerName);

            }
        }

        /// <summary>
        /// The base class accepts every value; subclasses override these checks with their own
        /// rules.
        /// </summary>
        public virtual bool ValidateConnectionString(string connectionString)
        {
            return true;
        }

        public virtual bool ValidateAccountNameChars(string accountName)
        {
            return true;
        }

        public virtual bool ValidateAccountNameLength(string accountName)
        {
            return true;
        }

        /// <summary>
        /// The settings version for CloudDestination.
        /// </summary>
        public override int CurrentSettingsVersion
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Handles upgrading the settings for the cloud destination.
        /// </summary>
        /// <returns></returns>
        protected override bool HandleSettingsUpgrade()
        {
            // Each block below runs for every older version, so settings stored at version 1 go
            // through all three steps. Stored version 3 only gets new empty limiter settings, and
            // version 4 returns whatever the base upgrade reported.
            bool result = base.HandleSettingsUpgrade();

            if (settingsVersion < 2)
            {
                _authenticationScheme = CloudAuthenticationScheme.IdAndKey;
                result = true;
            }

            if (settingsVersion < 3)
            {
                // Runs after the version-2 default, so an override always sees a scheme already
                // set for version-1 settings.
                UpgradeAuthenticationScheme();
                result = true;
            }

            if (settingsVersion < 4)
            {
                defaultLimiterSettings = new CloudLimiterSettings();
                result = true;
            }

            return result;
        }

        protected virtual void UpgradeAuthenticationScheme()
        {
        }

        public virtual string DestinationName
        {
            get
            {
                return DestinationType.ToString();
            }
        }

        public virtual string ImmutabilityHelpLinkArticleName
        {
            get
            {
                return "immutability_learn_more";
            }
        }

        

        /// <summary>
        /// Initializes the default limiter settings, falling back to the configured default
        /// max requests per second for supported destinations.
        /// </summary>
        private void InitOrUpdateDefaultLimiterSettings()
        {
            defaultLimiterSettings = new CloudLimiterSettings();

            // Because IsDefaultLimiterConfigSupported returns false, the limiter settings stay the
            // empty object created above. When it is true, the registry fallback runs only if
            // UpdateDefaultLimiterSettings finds no matching configuration entry.
            if (IsDefaultLimiterConfigSupported && !UpdateDefaultLimiterSettings())
            {
                // 300 is passed as the fallback value for both GET and PUT request limits.
                int defaultRps = ConfigHelper.RegistryOnly.GetPropertyAsInt(CloudConfiguration.Config_URI_CloudLimiterConfig, "CCLimiterConfigDefaultMaxRps", 300);
                defaultLimiterSettings.MaxGetRequestsPerSecond = defaultRps;
                defaultLimiterSettings.MaxPutRequestsPerSecond = defaultRps;
            }
        }


        public bool UpdateDefaultLimiterSettings(bool allEntries = true)
        {
            if (IsDefaultLimiterConfigSupported)
            {

                var cf = CloudConfiguration.GetInstance();
                // The null-conditional chain turns a missing LimiterConfig or Entries into null,
                // and null > 0 is false, so nothing is updated and false is returned.
                if (cf.LimiterConfig?.Entries?.Length > 0)
                {
                    return cf.LimiterConfig.UpdateLimiterSettings(GetURL(), defaultLimiterSettings, allEntries);
                }
            }

            return false;
        }

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);

            // A scheme field that was never assigned holds the enum's zero value, so this gives
            // such destinations ID-and-key authentication after base initialization.
            if (_authenticationScheme == 0)
                _authenticationScheme = CloudAuthenticationScheme.IdAndKey;
        }

        public override void AssignDestination(BackupDestination anotherDestination)
        {
            base.AssignDestination(anotherDestination);

            CloudDestination anotherCloudDestination = anotherDestination as CloudDestination;
            if (anotherCloudDestination != null)
            {
                // A source that is not a CloudDestination leaves this destination's limiter
                // settings unchanged.
                this.defaultLimiterSettings = anotherCloudDestination.DefaultLimiterSettings;
            }
        }

        /// <summary>
        /// Destinations are equal only if their credentials are the same.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool DestinationEquals(object obj)
        {
            if (!base.DestinationEquals(obj))
            {
                return false;
            }

            var compareTo = obj as CloudDestination;
            if (compareTo == null)
            {
                return false;
            }

            // Different schemes are never equal, even when the stored credential fields happen to
            // match.
            if (this.AuthenticationScheme != compareTo.AuthenticationScheme)
            {
                return false;
            }

            // Only the credentials of the active scheme are compared. For example, two
            // connection-string destinations with the same connection string but different IDs are
            // equal.
            if (this.AuthenticationScheme == CloudAuthenticationScheme.ConnectionString)
            {
                if (this.ConnectionString != compareTo.ConnectionString)
                {
                    return false;
                }
            }
            else if (this.AuthenticationScheme == CloudAuthenticationScheme.IdAndKey)
            {
                if (this.Id != compareTo.Id)
                {
                    return false;
                }

                if (this.ApiKey != compareTo.ApiKey)
                {
                    return false;
                }
            }

            // Schemes other than connection string and ID-and-key compare no credentials here, so
            // only the base comparison decides.
            return true;
        }
    }
}
