/*
 * Describes an Azure blob storage backup destination. It keeps a connection string, or an account
 * Id and ApiKey pair for older settings, and passes them to the provider factory in
 * GetCloudProvider. Setting the connection string also sets Id from the account name, and Id then
 * feeds ConcurrencyPath, ConcurrencyIdentifier and ToString. UpgradeAuthenticationScheme turns an
 * Id and key pair into a connection string. ExtractCloudError unwinds provider exceptions to a
 * FormatException or WebException and maps them to backup conditions.
 */
namespace WelmeVio.BA.CloudCity.Destinations {
  using System;
  using System.Runtime.Serialization;
  using WelmeVio.BA.BackupDestinations;
  using WelmeVio.BA.BackupEngines;
  using WelmeVio.BA.BackupReporting;
  using WelmeVio.BA.CloudCity.Destinations.Controls;
  using WelmeVio.BA.Help.Keys;
  using WelmeVio.Cloud;
  using WelmeVio.Help;
  using WelmeVio.Settings;
  using WelmeVio.Windows.Forms.Components;
  using System.Text.RegularExpressions;

  /// <summary>
    /// Class containing settings for Windows Azure storage
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Enhanced | ClassSectionType.SmartStorage)]
    public sealed class AzureBlobStorageDestination : CloudDestination
    {
        #region Instance data
        /// <summary>
        /// <see cref="BackupDestination.Seeding"/>
        /// this is obsolete but we should keep it copied to any new instance that will appear so the source manager can read it
        /// </summary>
        [ObsoleteSetting]
        SeedingProgress _seeding;
        #endregion Instance data
        #region Constructors

        #region ctor
        /// <summary>
        /// ctor for serialization support
        /// </summary>
        public AzureBlobStorageDestination(EngineCapabilities capabilities)
            : base(capabilities)
        {
            // New instances start on connection-string authentication. The deserialization
            // constructor does not set a scheme, so it keeps the stored one, and
            // UpgradeAuthenticationScheme converts that one if needed.
            AuthenticationScheme = CloudAuthenticationScheme.ConnectionString;
        }
        #endregion ctor

        #region ctor
        /// <summary>
        /// ctor for deserialization support
        /// </summary>
        /// <param name="info">The serialization info</param>
        /// <param name="context">The serialization context</param>
        public AzureBlobStorageDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion ctor

        #endregion Constructors
        #region BackupDestination Members
        public sealed override DestinationType DestinationType
        {
            get { return DestinationType.Cloud_Azure; }
        }
        /// <summary>
        /// <see cref="BackupDestinations.ConcurrencyPath"/>
        /// </summary>
        public override string ConcurrencyPath
        {
            // Account name, the blob host suffix, a slash, then the container. With Id "acct" and
            // container "backups" this is the account host followed by "/backups".
            get { return Id + ".blob.core.windows.net" + "/" + ContainerName; }
        }
        /// <summary>
        /// <see cref="BackupDestinations.ConcurrencyIdentifier"/>
        /// </summary>
        public override string ConcurrencyIdentifier
        {
            get
            {
                // The enum formats as its name, so Id "acct" and container "backups" give
                // "Cloud_Azure | backups | acct".
                return string.Format(
                  "{0} | {1} | {2}",
                  DestinationType,
                  ContainerName,
                  Id);
            }
        }
        /// <summary>
        /// <see cref="BackupDestinations.SetupHelpLink"/>
        /// </summary>
        public string SetupHelpLink
        {
            get { return HelpFactory.GetHelpDictionary().Get( References.Main.setUpCloudDestination ); }
        }
        /// <summary>
        /// <see cref="BackupDestinations.UI_DescriptionLong"/>
        /// </summary>
        public override string UI_DescriptionLong
        {
            get
            {
                return CloudDestinationStrings.lsAzureBlobStorage_UI_DescriptionLong;
            }
        }
        /// <summary>
        /// <see cref="BackupDestinations.UI_DescriptionShort"/>
        /// </summary>
        public override string UI_DescriptionShort
        {
            get
            {
                return CloudDestinationStrings.lsAzureBlobStorage_UI_DescriptionShort;
            }
        }
        /// <summary>
        /// <see cref="BackupDestinations.UI_Name"/>
        /// </summary>
        public override string UI_Name
        {
            get
            {
                return CloudDestinationStrings.lsAzureBlobStorage_UI_Name;
            }
        }
        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Joins account and container with a dot: Id "acct" and container "backups" give
            // "acct.backups".
            return string.Format("{0}.{1}", Id, ContainerName);
        }
        #endregion BackupDestination Members
        #region ICloudBackupDestination Members
        /// <summary>
        /// <see cref="ICloudBackupDestination.ExtractCloudError(Exception)"/>
        /// </summary>
        public override BackupConditionEnum? ExtractCloudError(Exception e)
        {
            // Walks the InnerException chain until it reaches a FormatException or a WebException.
            // If the chain runs out first, the error is not one this destination maps, and null is
            // returned.
            while (!(e is FormatException) && !(e is System.Net.WebException))
            {
                e = e.InnerException;
                if (e == null)
                {
                    return null;
                }
            }

            if (e is FormatException)
            {
                // A FormatException anywhere in the chain is reported as invalid credentials.
                return BackupConditionEnum.CLOUD_CITY_INVALID_CREDENTIALS;
            }

            if (e is System.Net.WebException)
            {
                // A name-resolution failure or an HTTP protocol error also counts as invalid
                // credentials. Any other WebException status falls through to null.
                if (((System.Net.WebException) e).Status == System.Net.WebExceptionStatus.NameResolutionFailure ||
                    ((System.Net.WebException) e).Status == System.Net.WebExceptionStatus.ProtocolError)
                {
                    return BackupConditionEnum.CLOUD_CITY_INVALID_CREDENTIALS;
                }
            }

            return null;
        }

        /// <summary>
        /// <see cref="CloudDestination.ConnectionString"/>
        /// </summary>
        public override string ConnectionString
        {
            set
            {
                base.ConnectionString = value;
                // Only the setter is overridden. Each assignment also recomputes Id from the
                // account name in the new string, so the concurrency keys and ToString follow the
                // new connection string.
                Id = AzureConnectionStringHelper.GetAccountName(value);
            }
        }

        public override bool ValidateConnectionString(string connectionString)
        {
            return AzureConnectionStringHelper.ValidateConnectionString(connectionString);
        }
        public override bool ValidateAccountNameChars(string accountName)
        {
            // Accepts only lowercase ASCII letters and digits. The empty string also matches, so
            // the length has to be checked separately with ValidateAccountNameLength.
            return Regex.IsMatch(accountName, @"^[a-z0-9]*$");
        }
        public override bool ValidateAccountNameLength(string accountName)
        {
            // Bounds are inclusive: "abc" (3 characters) and a 24-character name pass, while "ab"
            // and 25 characters fail.
            return
                accountName.Length >= 3 &&
                accountName.Length <= 24;
        }
        #endregion ICloudBackupDestination Members
        #region Abstract members
        protected override ICloudFileProviderAsync GetCloudProvider()
        {
            // Any scheme other than connection string builds the provider from the Id and ApiKey
            // pair.
            if (AuthenticationScheme != CloudAuthenticationScheme.ConnectionString)
            {
                return CloudFileProviderFactory.CreateAzureProviderAsync(Id, ApiKey);
            }

            return CloudFileProviderFactory.CreateAzureProviderAsync(ConnectionString);
        }
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            // The settings page and the wizard both bind a CloudDestinationControl to this
            // instance. Here it is wrapped as an expandable control with an empty string argument.
            var control = new CloudDestinationControl(this, options.ConnectionTesterInfo);
            return new ExpandableSettingControl[]
          {
            control.ToExpandableControl(String.Empty)
          };
        }
        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            var control = new CloudDestinationControl(this, options.ConnectionTesterInfo);
            return control;
        }

        protected override void UpgradeAuthenticationScheme()
        {
            // There is nothing to convert when the scheme is already connection string or when Id
            // or ApiKey is empty. After a successful conversion, a second call returns here.
            if (
                AuthenticationScheme == CloudAuthenticationScheme.ConnectionString ||
                string.IsNullOrEmpty(Id) ||
                string.IsNullOrEmpty(ApiKey))
            {
                return;
            }

            // construct a connection string from the given id/api key

            ConnectionString = AzureConnectionStringHelper.CreateConnectionString(Id, ApiKey);
            // The order matters. The connection string is assigned first, and its setter
            // re-derives Id from it. Then the scheme switches. ApiKey is cleared only last,
            // because CreateConnectionString needed it.
            AuthenticationScheme = CloudAuthenticationScheme.ConnectionString;
            // this key is replaced by the connection string
            ApiKey = string.Empty;
        }

        protected override string GetURL()
        {
            // This host suffix is the same for every account. It carries no account or container
            // name, unlike ConcurrencyPath.
            return "blob.core.windows.net";
        }
        #endregion Abstract members
    }
}
