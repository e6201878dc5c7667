/*
 * Declares the contracts for cloud backup destinations. The base destination interface describes
 * what a provider supports: custom URLs, URL templates, regions, SSL-warning handling, versioning
 * and container naming limits. It also holds the async calls that create or open a storage
 * container, with or without explicit limiter settings. The full destination interface adds
 * credentials, chosen through an authentication scheme. Separate types cover WebDAV connection
 * data and the stages of seeding.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using System.Threading;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.FileCatalogue;

namespace WelmeVio.BA.CloudCity.Destinations
{
    public enum CloudAuthenticationScheme
    {
        Unknown,
        IdAndKey,
        ConnectionString
    }

    public interface IWebDAVDestination
    {
        string Url { get; set; }
        bool IgnoreSSLWarnings { get; set; }
        string UserName { get; set; }
        string UserPassword { get; set; }
    }

    public interface ICloudDestinationBase : IamInTheCloud, ICanGetCloudImmutabilitySettings, IBackupDestinationForFileCatalogues
    {
        DestinationType DestinationType { get; }
        /// <summary>
        /// The new modifier hides a member of the same name inherited from a base interface, so an
        /// implementer may have to give both members, for example through an explicit interface
        /// implementation.
        /// </summary>
        new string ContainerName { get; set; }
        OptionsContext Context { get; set; }
        bool SupportsCustomURL { get; }
        bool IsVersioningForced { get; }
        bool IsPeriodCharNotSupported { get; }   // true if cloud storage container does not support dots - '.' in container name
        new string URL { get; set; }
        bool SupportsURLTemplate { get; }
        string URLTemplate { get; }
        bool SupportsRegions { get; }
        string Region { get; set; }
        IEnumerable<CloudRegion> Regions { get; }
        bool SupportsDefaultRegion { get; }
        CloudRegion DefaultRegion { get; }
        bool SupportsIgnoreSslWarnings { get; }
        bool IgnoreSslWarnings { get; set; }
        new bool ShowBackupDestinationNote{ get; set; }
        new string BackupDestinationNote { get; set; }
        /// <summary>
        /// Each container call comes in two overloads; the one with CloudLimiterSettings lets a
        /// caller, such as a restore with an explicit GET limit, pass its own request limits.
        /// </summary>
        Task<ICloudFileContainerAsync> CreateContainer( bool enableRetry, CancellationToken cancellationToken );
        Task<ICloudFileContainerAsync> CreateContainer( bool enableRetry, CloudLimiterSettings limiterSettings, CancellationToken cancellationToken );
        Task<ICloudFileContainerAsync> GetContainer( bool enableRetry, CancellationToken cancellationToken );
        Task<ICloudFileContainerAsync> GetContainer( bool enableRetry, CloudLimiterSettings limiterSettings, CancellationToken cancellationToken );
        Task<ICloudFileContainerAsync> GetExistingContainerAsync( bool enableRetry, CancellationToken cancellationToken );
        Task<ICloudBackupManager> GetCloudBackupManagerForDiscovery();
        BackupConditionEnum? ExtractCloudError( Exception e );
        bool DestinationEquals( Object obj );
    }

    public enum SeedingStage
    {
        Off,
        SeedingFailed,
        SeedingCompleted,
        Initiated,
        ReadyToSeedToDrive,
        SeedingToDriveCompleted,
        ReadyToShipDrive
    }

    public interface ICloudDestination : ICloudDestinationBase, ICanBeReplaced, IDestinationWithName
    {
        string Id { get; set; }
        string ApiKey { get; set; }
        string ConnectionString { get; set; }
        /// <summary>
        /// Selects which credentials apply: Id and ApiKey for IdAndKey, or ConnectionString, which
        /// ValidateConnectionString can check first.
        /// </summary>
        CloudAuthenticationScheme AuthenticationScheme { get; set; }
        bool ValidateConnectionString( string connectionString );
    }
}
