/*
 * Extends the AWS SDK's IAmazonS3 client with object-lock and metadata helpers keyed by bucket
 * name. The object-level helpers also take the bucket's lock mode and a flag for using the
 * container name as a folder. Each Task-returning helper accepts a forceSynchronous flag and a
 * CancellationToken.
 */
namespace WelmeVio.Cloud
{
    using Amazon.S3;
    using Amazon.S3.Model;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Encapsulates WaitAsync/Release StrongSemaphore actions.
    /// </summary>
    internal interface ICloudS3Client : IAmazonS3
    {
        Task<ObjectLockConfiguration> GetObjectLockAsync(bool forceSynchronous, ObjectLockMode bucketLockMode, string bucketName, CloudObjectName objectName, bool useContainerNameAsFolder, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the bucket's lock mode and retention days as a tuple; PutObjectLockConfiguration
        /// takes the same pair back.
        /// </summary>
        Task<(ObjectLockMode lockMode, int retentionDays)> GetObjectLockConfiguration(bool forceSynchronous, string bucketName, CancellationToken cancellationToken);

        Task<bool> PutObjectLockConfiguration(bool forceSynchronous, string bucketName, ObjectLockMode lockMode, int retentionDays, CancellationToken cancellationToken);
        Task<GetObjectMetadataResponse> GetObjectMetadataAsync(bool forceSynchronous, ObjectLockMode bucketLockMode, string bucketName, CloudObjectName objectName, bool useContainerNameAsFolder, CancellationToken cancellationToken);
        /// <summary>
        /// Takes a response from GetObjectMetadataAsync together with the bucket lock mode and
        /// returns a retain-until date.
        /// </summary>
        DateTime GetObjectLockRetainUntilDate(ObjectLockMode bucketLockMode, GetObjectMetadataResponse response);
        Task<WelmeVio.Functional.Unit> PutObjectLockInfo(bool forceSynchronous, ObjectLockMode lockMode, string bucketName, CloudObjectName objectName, bool useContainerNameAsFolder, bool bypassRequested, DateTime retainUntilDate, CancellationToken cancellationToken);
    }
}
