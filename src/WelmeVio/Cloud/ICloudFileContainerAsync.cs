/*
 * Defines the asynchronous contract for one cloud container: reading, writing, checking and
 * deleting objects, listing them through a caller-supplied token, and inspecting versioning,
 * object-lock and lifecycle configuration. Most methods take a CancellationToken and return a
 * Task. Several optional operations are paired with an Is...Supported flag reporting whether the
 * container implements them. Listing and bulk deletion return a plain Task, and their entries and
 * counts go into the passed token objects instead. ObjectVersioningStatus, ObjectLockMode and
 * ObjectLockCheckStatus describe the states these calls report.
 */
namespace WelmeVio.Cloud
{
    using WelmeVio.Chunking;
    using WelmeVio.Functional;
    using WelmeVio.Statistics;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    public enum ObjectVersioningStatus
    {
        /// <summary>
        /// The negative values keep Uninitialized and Unknown apart from the three reported states,
        /// which run 0 to 2.
        /// </summary>
        Uninitialized = -2,
        Unknown = -1,
        Off = 0,
        Suspended = 1,
        Enabled = 2
    }

    public interface ICloudFileContainerAsync
    {
        Task<ObjectVersioningStatus> GetObjectVersioningStatus(CancellationToken cancellationToken);

        /// <summary>
        /// Gets cloud object immutability settings.
        /// </summary>
        Task<ObjectLockConfiguration> GetLockConfigurationAsync(CloudObjectName objectName, CancellationToken cancellationToken);

        /// <summary>
        /// Extends the lock by changing object's RetainUntilDate.
        /// </summary>
        Task<Unit> ExtendLockAsync(CloudObjectName objectName, DateTime retainUntilDate, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the specified object and writes its contents to outputStream.
        /// </summary>
        Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken);

        /// <summary>
        /// Creates (uploads) the object in the specified container.
        /// </summary>
        Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken);

        Task<bool> ObjectExistsAsync(CloudObjectName objectName, bool strongCheck, CancellationToken cancellationToken);

        Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken);

        Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken);

        /// <summary>
        /// Pairs with DeleteObjectsAsync, telling whether this container supports the batch call.
        /// </summary>
        bool IsDeleteObjectsAsyncSupported { get; }

        Task DeleteObjectsAsync(IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken);

        /// <summary>
        /// Reports whether ListObjectsAsync can provide retain-until dates for the objects it
        /// lists.
        /// </summary>
        bool IsListObjectsAsyncRetainUntilDateSupported { get; }

        bool IsListObjectsAsyncSupported { get; }

        /// <summary>
        /// Listed entries reach the caller through token.Add, and the token's Marker holds the
        /// API-specific value used for each async call; listKind picks which versions or delete
        /// markers are included.
        /// </summary>
        Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token);

        bool IsDeleteContainerAsyncSupportsNonEmptyContainer { get; }

        Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token);

        bool IsObjectLockChecked { get; }

        bool IsObjectLockEnabled { get; }

        ObjectLockMode GetObjectLockMode();

        DateTime GetRetainUntilDate();

        ICloudObjectLockStats ObjectLockStats { get; }

        /// <summary>
        /// The nullable expectedRetentionDays has the same type as ImmutabilityRetentionDays in the
        /// immutability settings interfaces; the result is one of the ObjectLockCheckStatus values
        /// below.
        /// </summary>
        Task<ObjectLockCheckStatus> CheckObjectLockConfiguration(CancellationToken cancellationToken, uint? expectedRetentionDays, bool readOnly);

        Task<bool> CheckLifecycleConfiguration(CancellationToken cancellationToken);

        ICloudSettings ProviderSpecificSettings { get; }

        Func<bool, ICloudLimiterRequestsStats> RequestsStatsFunc { get; }

        void LogStatistics();
    }

    public enum ObjectLockMode
    {
        Unknown,
        NoDefault,
        Governance,
        Compliance,
        ComplianceWasabi
    }

    /// <summary>
    /// Groups results into not configured, configured in several forms, access denied, and the
    /// three outcomes checked against an expected retention.
    /// </summary>
    public enum ObjectLockCheckStatus
    {
        NotConfigured,

        ConfiguredWithoutRetention,
        ConfiguredWithDefault,

        ConfiguredComplianceWithoutVersioning,
        ConfiguredGovernance,
        ConfiguredContainerLevel,

        NotConfiguredAccessDenied,

        ConfiguredWithExpectedNoDefault,
        ConfiguredWithExpectedWithDefault,
        ConfiguredWithExpectedWithDefaultUpdated
    }
}
