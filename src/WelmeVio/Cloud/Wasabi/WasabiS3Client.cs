using Amazon.Runtime.Internal;
using Amazon.S3.Model;
using Amazon.S3.Model.Internal.MarshallTransformations;
using Amazon.S3.Util;
using WelmeVio.Chunking;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Security.Cryptography;
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Routes ComplianceWasabi lock operations to the provider's compliance subresource. Every
    /// other lock mode falls through to the standard S3 object-lock logic in the base class.
    /// </summary>
    internal class WasabiS3Client : AmazonCloudS3Client
    {
        #region - Constructors -

        public WasabiS3Client(string awsAccessKeyId, string awsSecretAccessKey,
            Amazon.S3.AmazonS3Config clientConfig)
            : base(awsAccessKeyId, awsSecretAccessKey, clientConfig)
        { }

        #endregion

        #region - Public methods -
        #region - Compliance Operations (Synchronous) -

        /// <summary>
        /// Gets the bucket retention settings using configuration
        /// supplied in a GetBucketRequest object.
        /// </summary>
        /// 
        /// <param name="request">
        /// A GetBucketRequest object that configures a GetBucket request
        /// call.
        /// </param>
        /// 
        /// <returns>
        /// Response object containing the compliance settings.
        /// </returns>
        public virtual GetBucketComplianceResponse GetBucketCompliance(GetBucketComplianceRequest request)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = GetBucketComplianceRequestMarshaller.Instance;
            options.ResponseUnmarshaller = GetBucketComplianceResponseUnmarshaller.Instance;

            return Invoke<GetBucketComplianceResponse>(request, options);
        }

        /// <summary>
        /// Gets the bucket retention settings using supplied request
        /// </summary>
        /// <param name="request">
        /// A GetBucketRequest object that configures a GetBucket request
        /// call.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads
        /// to receive notice of cancellation.
        /// </param>
        /// <returns>A task that represents the asynchronous GetBucket operation. Its Result property
        /// returns a GetBucketResponse.</returns>
        public virtual Task<GetBucketComplianceResponse> GetBucketComplianceAsync(GetBucketComplianceRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = GetBucketComplianceRequestMarshaller.Instance;
            options.ResponseUnmarshaller = GetBucketComplianceResponseUnmarshaller.Instance;

            return InvokeAsync<GetBucketComplianceResponse>(request, options, cancellationToken);
        }

        /// <summary>
        /// Gets Object compliance settings
        /// </summary>
        /// <param name="request">
        /// A GetObjectComplianceRequest object that configures a GetObjectCompliance request
        /// call.
        /// </param>
        /// <returns>
        /// The Response from the GetObjectCompliance service method.
        /// </returns>
        public virtual GetObjectComplianceResponse GetObjectCompliance(GetObjectComplianceRequest request)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = GetObjectComplianceRequestMarshaller.Instance;
            options.ResponseUnmarshaller = GetObjectComplianceResponseUnmarshaller.Instance;

            return Invoke<GetObjectComplianceResponse>(request, options);
        }

        /// <summary>
        /// Gets Object compliance settings using supplied request
        /// </summary>
        /// <param name="request">
        /// A GetObjectComplianceRequest object that configures a GetObjectCompliance request
        /// call.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads
        /// to receive notice of cancellation.
        /// </param>
        /// <returns>A task that represents the asynchronous GetObjectCompliance operation. Its Result property
        /// returns a GetObjectComplianceResponse.</returns>
        public virtual Task<GetObjectComplianceResponse> GetObjectComplianceAsync(GetObjectComplianceRequest request, CancellationToken cancellationToken = default)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = GetObjectComplianceRequestMarshaller.Instance;
            options.ResponseUnmarshaller = GetObjectComplianceResponseUnmarshaller.Instance;

            return InvokeAsync<GetObjectComplianceResponse>(request, options, cancellationToken);
        }

        /// <summary>
        /// This operation is useful to determine if a bucket exists and you have permission to access it.
        /// 
        /// The operation returns a 200 OK if the bucket exists and you have permission to
        /// access it.
        /// </summary>
        /// <param name="request">
        /// A GetObjectMetadataRequest object that configures a GetObjectMetadata request
        /// call.
        /// </param>
        /// <returns>
        /// The Response from the GetObjectMetadata service method.
        /// </returns>
        public virtual GetObjectMetadataResponse GetObjectMetadataEx(GetObjectMetadataRequest request)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = GetObjectMetadataRequestMarshaller.Instance;
            // The Ex unmarshaller is used instead of the stock one, so provider-specific headers
            // such as the retention time can be read from the response.
            options.ResponseUnmarshaller = GetObjectMetadataExResponseUnmarshaller.Instance;

            return Invoke<GetObjectMetadataResponse>(request, options);
        }

        /// <summary>
        /// Returns object metadata using supplied request.
        /// 
        /// This operation is useful to determine if a bucket exists and you have permission to
        /// access it.
        /// 
        /// The operation returns a 200 OK if the bucket exists and you have permission to
        /// access it.
        /// </summary>
        /// <param name="request">
        /// A GetObjectMetadataRequest object that configures a GetObjectMetadata request
        /// call.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads
        /// to receive notice of cancellation.
        /// </param>
        /// <returns>A task that represents the asynchronous GetObjectMetadata operation. Its Result property
        /// returns a GetObjectMetadataResponse.</returns>
        public virtual Task<GetObjectMetadataResponse> GetObjectMetadataExAsync(GetObjectMetadataRequest request,
                                                                                CancellationToken cancellationToken = default)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = GetObjectMetadataRequestMarshaller.Instance;
            options.ResponseUnmarshaller = GetObjectMetadataExResponseUnmarshaller.Instance;

            return InvokeAsync<GetObjectMetadataResponse>(request, options, cancellationToken);
        }

        /// <summary>
        /// Uses the PUT operation on the compliance subresource to update Object Compliance configuration.
        /// This operation conceptually updates an existing configuration; it does not apply a complete updated
        /// configuration replacing existing configuration.
        /// </summary>
        /// <param name="request">Container for the request.</param>
        /// <returns>
        /// The Response from the PutObjectCompliance.
        /// </returns>
        public virtual PutObjectComplianceResponse PutObjectCompliance(PutObjectComplianceRequest request)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = PutObjectComplianceRequestMarshaller.Instance;
            options.ResponseUnmarshaller = PutObjectComplianceResponseUnmarshaller.Instance;

            return Invoke<PutObjectComplianceResponse>(request, options);
        }

        /// <summary>
        /// Initiates the asynchronous execution of the PutObjectComplianceRequest operation.
        /// </summary>
        /// <param name="request">Container for the necessary parameters to execute the PutObjectCompliance operation.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads
        /// to receive notice of cancellation.
        /// </param>
        /// <returns>A task that represents the asynchronous PutObjectCompliance operation.</returns>
        public virtual Task<PutObjectComplianceResponse> PutObjectComplianceAsync(PutObjectComplianceRequest request,
                                                                                  CancellationToken cancellationToken = default)
        {
            var options = new InvokeOptions();
            options.RequestMarshaller = PutObjectComplianceRequestMarshaller.Instance;
            options.ResponseUnmarshaller = PutObjectComplianceResponseUnmarshaller.Instance;

            return InvokeAsync<PutObjectComplianceResponse>(request, options, cancellationToken);
        }
        #endregion
        #region - Object Lock -
        public override async Task<ObjectLockConfiguration?> GetObjectLockAsync(bool forceSynchronous,
                                                                                 ObjectLockMode bucketLockMode,
                                                                                 string? bucketName,
                                                                                 CloudObjectName objectName,
                                                                                 bool useContainerNameAsFolder,
                                                                                 CancellationToken cancellationToken)
        {
            // Only ComplianceWasabi uses the compliance subresource. Any other mode uses standard
            // S3 object lock.
            if (bucketLockMode == ObjectLockMode.ComplianceWasabi)
            {
                var request = new GetObjectComplianceRequest
                {
                    BucketName = bucketName,
                    Key = GetKey(bucketName, objectName.Name, useContainerNameAsFolder),
                    VersionId = objectName.VersionId
                };

                var response = forceSynchronous ? GetObjectCompliance(request) : await GetObjectComplianceAsync(request, cancellationToken);

                // Any non-200 status becomes an HttpException that carries the same status code.
                if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    throw new System.Web.HttpException((int)response.HttpStatusCode,
                                                        string.Format("Failed to get ObjectLock for '{0}'-'{1}'.", bucketName, objectName));

                ObjectComplianceConfiguration compliance = response.Compliance;

                // A null compliance block means the object has no retention, reported as null
                // rather than as a configuration.
                return null == compliance ? null : new ObjectLockConfiguration(ObjectLockMode.ComplianceWasabi, compliance.RetentionTime);
            }
            else
                return await base.GetObjectLockAsync(forceSynchronous, bucketLockMode, bucketName, objectName,
                                                     useContainerNameAsFolder, cancellationToken);
        }

        public override async Task<(ObjectLockMode lockMode, int retentionDays)> GetObjectLockConfiguration(bool forceSynchronous,
                                                                                                      string bucketName, CancellationToken cancellationToken)
        {
            // Standard S3 object lock is checked first, and the provider's bucket compliance is
            // consulted only when that reports Unknown.
            var lockModeResult = await base.GetObjectLockConfiguration(forceSynchronous, bucketName, cancellationToken);
            if (lockModeResult.lockMode == ObjectLockMode.Unknown)
            {
                var bucketComplianceRequest = new GetBucketComplianceRequest
                {
                    BucketName = bucketName
                };

                var bucketComplianceResponse = forceSynchronous ? GetBucketCompliance(bucketComplianceRequest) : await GetBucketComplianceAsync(bucketComplianceRequest, cancellationToken);
                // A failed compliance lookup is only logged; the Unknown result from the base is
                // then returned.
                if (bucketComplianceResponse.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    WelmeVio.Logging.EventLog.LogDebug(nameof(WasabiS3Client), string.Format("{0} StatusCode: {1} for '{2}'", "GetBucketCompliance", bucketComplianceResponse.HttpStatusCode, bucketName));
                else if (bucketComplianceResponse.Compliance?.Status == BucketComplianceStatus.Enabled)
                {
                    // An enabled compliance setting must carry a positive retention day count. A
                    // missing value, zero or a negative number throws rather than being treated as
                    // no lock.
                    if (bucketComplianceResponse.Compliance.IsSetRetentionDays() == false) throw new InvalidOperationException("RetentionDays is not set");
                    int bucketLockRetentionDays = bucketComplianceResponse.Compliance.RetentionDays;
                    if (bucketLockRetentionDays <= 0) throw new InvalidOperationException(string.Format("RetentionDays ({0}) is invalid", bucketLockRetentionDays));
                    return (ObjectLockMode.ComplianceWasabi, bucketLockRetentionDays);
                }
            }
            return lockModeResult;
        }

        public override async Task<GetObjectMetadataResponse> GetObjectMetadataAsync(bool forceSynchronous,
                                                                                     ObjectLockMode bucketLockMode,
                                                                                     string? bucketName,
                                                                                     CloudObjectName objectName,
                                                                                     bool useContainerNameAsFolder,
                                                                                     CancellationToken cancellationToken)
        {
            if (bucketLockMode == ObjectLockMode.ComplianceWasabi)
            {
                var request = new GetObjectMetadataRequest
                {
                    BucketName = bucketName,
                    Key = GetKey(bucketName!, objectName.Name, useContainerNameAsFolder),
                    VersionId = objectName.VersionId
                };

                return forceSynchronous ? GetObjectMetadataEx(request) : await GetObjectMetadataExAsync(request, cancellationToken);
            }
            else
                return await base.GetObjectMetadataAsync(forceSynchronous, bucketLockMode, bucketName,
                                                         objectName, useContainerNameAsFolder, cancellationToken);
        }

        public override DateTime GetObjectLockRetainUntilDate(ObjectLockMode bucketLockMode, GetObjectMetadataResponse response)
        {
            if (bucketLockMode == ObjectLockMode.ComplianceWasabi)
            {
                var retainUntilDate = default(DateTime);
                // The header holds the retain-until time. If it is absent or empty,
                // default(DateTime) is returned.
                var retentionTime = response.Headers["x-wasabi-retention-time"];   // always returned in UTC
                if (!string.IsNullOrEmpty(retentionTime))
                {
                    try
                    {
                        // The value is parsed with the invariant culture so the result does not
                        // depend on the machine's locale.
                        var date = (DateTime)Convert.ChangeType(retentionTime, typeof(DateTime), CultureInfo.InvariantCulture);
                        // default(DateTime) is left unconverted, so it keeps meaning "no
                        // retention" instead of being shifted by the local offset.
                        if (date != default(DateTime))
                            date = date.ToUniversalTime();  // the expected format is UTC
                        retainUntilDate = date;
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is logged and default(DateTime) is returned, so a
                        // malformed header never throws to the caller.
                        LoggingHelper.LogError(ex, "WASABI_RETENTION_TIME", ErrorLevel.Error);
                    }
                }

                return retainUntilDate;
            }
            else
                return base.GetObjectLockRetainUntilDate(bucketLockMode, response);
        }

        public override async Task<Unit> PutObjectLockInfo(bool forceSynchronous, ObjectLockMode lockMode,
                                                           string? bucketName, CloudObjectName objectName, bool useContainerNameAsFolder,
                                                           bool bypassRequested, DateTime retainUntilDate, CancellationToken cancellationToken)
        {
            if (lockMode == ObjectLockMode.ComplianceWasabi)
            {
                // Only RetentionTime is sent. bypassRequested is not used on this path.
                var request = new PutObjectComplianceRequest
                {
                    BucketName = bucketName,
                    Compliance = new ObjectComplianceConfiguration { RetentionTime = retainUntilDate },
                    Key = GetKey(bucketName!, objectName.Name, useContainerNameAsFolder),
                    VersionId = objectName.VersionId
                };

                var response = forceSynchronous ? PutObjectCompliance(request) : await PutObjectComplianceAsync(request, cancellationToken);

                // Any non-200 status becomes an HttpException so a failed lock is never silently
                // ignored.
                if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    throw new System.Web.HttpException((int)response.HttpStatusCode,
                                                        string.Format("Failed to put ObjectCompliance for object '{0}'-'{1}'.", bucketName, objectName));

                return Unit.Instance;
            }
            else
                return await base.PutObjectLockInfo(forceSynchronous, lockMode, bucketName, objectName, useContainerNameAsFolder,
                                                    bypassRequested, retainUntilDate, cancellationToken);
        }
        #endregion

        #endregion
    }
}
