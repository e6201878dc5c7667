/*
 * Extends the AWS SDK S3 client with object-lock and retention operations on buckets and
 * individual objects. Every operation takes a forceSynchronous flag that chooses between the
 * blocking SDK call and its async counterpart, and most of them turn a non-success HTTP status
 * into an HttpException. Per-object calls build their key through GetKey, so gets and puts address
 * the same key for the same flag. SDK retention modes are mapped onto the project's
 * ObjectLockMode. Responses that mean lock is unsupported or unconfigured become null or default
 * results instead of errors. GetObjectLockRetainUntilDate interprets a metadata response of the
 * kind GetObjectMetadataAsync returns.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Amazon.S3;
using Amazon.S3.Model;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.Cloud;

class AmazonCloudS3Client : AmazonS3Client, ICloudS3Client
{
    /// <summary>
    /// Passes the credentials and config straight to the SDK base client and keeps no extra state,
    /// so every method here acts only through base SDK calls.
    /// </summary>
    public AmazonCloudS3Client(string awsAccessKeyId, string awsSecretAccessKey, AmazonS3Config clientConfig)
        : base(awsAccessKeyId, awsSecretAccessKey, clientConfig)
    {
    }

    public virtual async Task<ObjectLockConfiguration?> GetObjectLockAsync(bool forceSynchronous,
        ObjectLockMode bucketLockMode, string bucketName, CloudObjectName objectName,
        bool useContainerNameAsFolder, CancellationToken cancellationToken)
    {
        try
        {
            var request = new GetObjectRetentionRequest
            {
                BucketName = bucketName,
                Key = GetKey(bucketName, objectName.Name, useContainerNameAsFolder),
                VersionId = objectName.VersionId
            };

            // When forceSynchronous is true the blocking call runs and cancellationToken has no
            // effect.
            var response = forceSynchronous
                ? this.GetObjectRetention(request)
                : await this.GetObjectRetentionAsync(request, cancellationToken);

            // A non-200 status that the SDK did not already throw for becomes an HttpException. It
            // is not an AmazonS3Exception, so the catch below rethrows it unchanged.
            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new HttpException((int) response.HttpStatusCode,
                    $"Failed to get ObjectLock for '{bucketName}'-'{objectName}'.");
            }

            var retention = response.Retention;
            if (retention == null)
            {
                return null;
            }

            var retentionMode = retention.Mode;
            if (retentionMode == null)
            {
                return null;
            }

            // Starts as Unknown so that any SDK mode other than Governance or Compliance falls
            // through to the logged null return below.
            var lockMode = ObjectLockMode.Unknown;
            if (retentionMode == ObjectLockRetentionMode.Governance)
            {
                lockMode = ObjectLockMode.Governance;
            }
            else if (retentionMode == ObjectLockRetentionMode.Compliance)
            {
                lockMode = ObjectLockMode.Compliance;
            }

            if (lockMode == ObjectLockMode.Unknown)
            {
                EventLog.LogDebug("AmazonCloudS3Client", $"Mode ({retentionMode}) is unknown for '{bucketName}'-'{objectName}'");
                return null;
            }

            // RetainUntilDate is passed through as the SDK returned it; unlike
            // GetObjectLockRetainUntilDate, no UTC conversion is applied here.
            return new ObjectLockConfiguration (lockMode, retention.RetainUntilDate);
        }
        catch (Exception e)
        {
            if (e is AmazonS3Exception s3e)
            {
                // A 501 status means the S3-compatible endpoint lacks the retention API, and this
                // is reported as "no retention" rather than as a failure.
                if (s3e.StatusCode == HttpStatusCode.NotImplemented)
                {
                    EventLog.LogDebug("AmazonCloudS3Client",
                        $"{nameof(GetObjectRetentionAsync)} is not implemented by S3 destination for {bucketName}.");
                    return null;
                }

                // A 400 InvalidRequest whose message contains "lock" in any letter case is also
                // read as lock being unavailable for this object, and yields null.
                if (s3e.StatusCode == HttpStatusCode.BadRequest && s3e.ErrorCode == "InvalidRequest" &&
                    s3e.Message.IndexOf("Lock", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return null;
                }

                // A 404 yields null only for the two listed lock-configuration codes. Any other
                // 404 error code is logged and rethrown.
                if (s3e.StatusCode == HttpStatusCode.NotFound)
                {
                    if (s3e.ErrorCode == "NoSuchObjectLockConfiguration" || s3e.ErrorCode == "ObjectLockConfigurationNotFoundError")
                    {
                        return null;
                    }
                }

                EventLog.LogDebug("AmazonCloudS3Client", $"{nameof(GetObjectLockAsync)} StatusCode: {s3e.StatusCode}, ErrorCode: {s3e.ErrorCode} for '{bucketName}'-'{objectName}'");
            }

            // The bare throw keeps the original stack trace. Every exception not returned above
            // reaches here, including HttpException and non-S3 exceptions.
            throw;
        }
    }

    /// <summary>
    /// Returns the bucket's default lock mode and retention in days. The result is (NoDefault, 0)
    /// when lock is enabled with no default rule. It is (Unknown, 0) when lock is not enabled, the
    /// configuration is not found, or the API returns 501.
    /// </summary>
    public virtual async Task<(ObjectLockMode lockMode, int retentionDays)> GetObjectLockConfiguration(bool forceSynchronous, string bucketName, CancellationToken cancellationToken)
    {
        var bucketLockMode = ObjectLockMode.Unknown;
        var retentionDays = 0;

        try
        {
            var request = new GetObjectLockConfigurationRequest { BucketName = bucketName };
            var response = forceSynchronous
                ? this.GetObjectLockConfiguration(request)
                : await this.GetObjectLockConfigurationAsync(request, cancellationToken);

            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new HttpException((int) response.HttpStatusCode,
                    $"Failed to get ObjectLock configuration for bucket '{bucketName}'.");
            }

            var configuration = response.ObjectLockConfiguration;
            if (configuration?.ObjectLockEnabled == ObjectLockEnabled.Enabled)
            {
                var bucketRetentionDays = 0;
                var retention = configuration.Rule?.DefaultRetention;
                if (retention == null)
                {
                    // set 'No Default Retention'
                    bucketLockMode = ObjectLockMode.NoDefault;
                    return (bucketLockMode, retentionDays);
                }

                if (retention.Days > 0)
                {
                    bucketRetentionDays = retention.Days;
                }

                // Years overrides Days when both are positive, at 365.25 days per year rounded up.
                // For example, 1 year gives ceil(365.25) = 366 and 3 years gives ceil(1095.75) =
                // 1096.
                if (retention.Years > 0)
                {
                    bucketRetentionDays = Convert.ToInt32(Math.Ceiling(retention.Years * 365.25));
                }

                // If neither Days nor Years is positive, the result stays (Unknown, 0) even though
                // lock is enabled on the bucket.
                if (bucketRetentionDays > 0)
                {
                    if (retention.Mode == null)
                    {
                        throw new InvalidOperationException("ObjectLockRetentionMode is invalid!");
                    }

                    if (retention.Mode == ObjectLockRetentionMode.Governance)
                    {
                        bucketLockMode = ObjectLockMode.Governance;
                    }
                    else if (retention.Mode == ObjectLockRetentionMode.Compliance)
                    {
                        bucketLockMode = ObjectLockMode.Compliance;
                    }
                    else
                    {
                        throw new InvalidOperationException($"{nameof(retention.Mode)}:{retention.Mode} is unsupported!");
                    }

                    retentionDays = bucketRetentionDays;
                }
            }
        }
        catch (Exception e)
        {
            // Only a 501, or a 404 with ObjectLockConfigurationNotFoundError, is swallowed, and
            // the method then returns (Unknown, 0). HttpException, the InvalidOperationExceptions
            // from mode mapping and every other error are rethrown.
            bool throwException = true;
            if (e is AmazonS3Exception s3e)
            {
                if (s3e.StatusCode == HttpStatusCode.NotImplemented)
                {
                    EventLog.LogDebug("AmazonCloudS3Client",
                        $"Skipping ObjectLock check for bucket '{bucketName}' as {nameof(GetObjectLockConfiguration)} is not implemented by S3 destination.");
                    throwException = false;
                }
                else if (s3e.StatusCode == HttpStatusCode.NotFound)
                {
                    // The error code must match exactly, since the comparison is ordinal and
                    // case-sensitive.
                    if (string.Equals(s3e.ErrorCode, "ObjectLockConfigurationNotFoundError", StringComparison.Ordinal))
                    {
                        // Don't throw an exception as ObjectLock is not required for all containers.
                        throwException = false;
                    }
                }
            }

            if (throwException)
            {
                throw;
            }
        }

        return (bucketLockMode, retentionDays);
    }

    /// <summary>
    /// Enables object lock on the bucket with a default retention measured in days. The mode
    /// mapping runs before the try, so NoDefault or Unknown throws InvalidOperationException to the
    /// caller. Any failure of the request itself is logged and reported as false.
    /// </summary>
    public virtual async Task<bool> PutObjectLockConfiguration(bool forceSynchronous, string bucketName, ObjectLockMode lockMode, int retentionDays, CancellationToken cancellationToken)
    {
        // Exceptions to be handled by calling function.
        ObjectLockRetentionMode retentionMode;
        if (lockMode == ObjectLockMode.Compliance)
        {
            retentionMode = ObjectLockRetentionMode.Compliance;
        }
        else if (lockMode == ObjectLockMode.Governance)
        {
            retentionMode = ObjectLockRetentionMode.Governance;
        }
        else
        {
            throw new InvalidOperationException($"{nameof(lockMode)}:{lockMode} is unsupported!");
        }

        try
        {
            // Only Days is set on DefaultRetention; Years is left unset in this request.
            var newBucketObjectLockConfiguration = new PutObjectLockConfigurationRequest
            {
                BucketName = bucketName,
                ObjectLockConfiguration = new Amazon.S3.Model.ObjectLockConfiguration
                {
                    ObjectLockEnabled = ObjectLockEnabled.Enabled,
                    Rule = new ObjectLockRule
                    {
                        DefaultRetention = new DefaultRetention
                        {
                            Mode = retentionMode,
                            Days = retentionDays,
                        }
                    },
                }
            };

            var response = forceSynchronous
                ? this.PutObjectLockConfiguration(newBucketObjectLockConfiguration)
                : await this.PutObjectLockConfigurationAsync(newBucketObjectLockConfiguration, cancellationToken);

            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new HttpException((int) response.HttpStatusCode, $"Failed to set ObjectLock configuration for bucket '{bucketName}'.");
            }

            // True is returned only after a 200 response; reaching the final false requires a
            // caught exception.
            return true;
        }
        catch (Exception e)
        {
            if (e is AmazonS3Exception s3e)
            {
                EventLog.LogDebug("AmazonCloudS3Client", $"{nameof(PutObjectLockConfiguration)} StatusCode: {s3e.StatusCode}, ErrorCode: {s3e.ErrorCode} for '{bucketName}'");
            }
            else
            {
                WelmeVio.Logging.LoggingHelper.LogError(e);
            }
        }

        return false;
    }

    /// <summary>
    /// Resolves the key and version, fetches the object's metadata and returns the raw response.
    /// There is no status check and no catch, so SDK exceptions reach the caller.
    /// </summary>
    public virtual async Task<GetObjectMetadataResponse> GetObjectMetadataAsync(bool forceSynchronous,
        ObjectLockMode bucketLockMode, string bucketName, CloudObjectName objectName,
        bool useContainerNameAsFolder, CancellationToken cancellationToken)
    {
        var request = new GetObjectMetadataRequest
        {
            BucketName = bucketName,
            Key = GetKey(bucketName, objectName.Name, useContainerNameAsFolder),
            VersionId = objectName.VersionId
        };

        GetObjectMetadataResponse response;
        response = forceSynchronous
            ? this.GetObjectMetadata(request)
            : await this.GetObjectMetadataAsync(request, cancellationToken);
        
        return response;
    }

    /// <summary>
    /// Returns the object's retain-until date in UTC only when the object's mode is Governance or
    /// Compliance and equals bucketLockMode; otherwise it returns default(DateTime). For example, a
    /// Governance bucket with a Compliance object yields DateTime.MinValue.
    /// </summary>
    public virtual DateTime GetObjectLockRetainUntilDate(ObjectLockMode bucketLockMode, GetObjectMetadataResponse response)
    {
        var retainUntilDate = default(DateTime);
        
        if (response.ObjectLockMode != null)
        {
            var objectLockMode = ObjectLockMode.Unknown;

            // The SDK enum is fully qualified because, inside this namespace, the bare name
            // ObjectLockMode resolves to the project's own type.
            if (response.ObjectLockMode == Amazon.S3.ObjectLockMode.Governance)
            {
                objectLockMode = ObjectLockMode.Governance;
            }
            else if (response.ObjectLockMode == Amazon.S3.ObjectLockMode.Compliance)
            {
                objectLockMode = ObjectLockMode.Compliance;
            }

            if (objectLockMode == ObjectLockMode.Unknown)
            {
                EventLog.LogDebug("GetObjectLockRetainUntilDate", $"ObjectLockMode ({response.ObjectLockMode}) is unknown");
            }
            else
            {
                if (bucketLockMode == objectLockMode)
                {
                    var ts = response.ObjectLockRetainUntilDate;
                    // A default date is left untouched so it stays equal to default and is not
                    // shifted by ToUniversalTime.
                    if (ts != default)
                    {
                        ts = ts.ToUniversalTime();
                    }

                    retainUntilDate = ts;
                }
            }        
        }

        return retainUntilDate;
    }

    /// <summary>
    /// Sets retention on one object version. Only Compliance and Governance are accepted, and any
    /// other mode throws before a request is sent. Unlike PutObjectLockConfiguration, nothing is
    /// caught here, so SDK exceptions and the HttpException go to the caller.
    /// </summary>
    public virtual async Task<Unit> PutObjectLockInfo(bool forceSynchronous, ObjectLockMode lockMode, string bucketName, CloudObjectName objectName, bool useContainerNameAsFolder, bool bypassRequested, DateTime retainUntilDate, CancellationToken cancellationToken)
    {
        ObjectLockRetentionMode retentionMode;
        if (lockMode == ObjectLockMode.Compliance)
        {
            retentionMode = ObjectLockRetentionMode.Compliance;
        }
        else if (lockMode == ObjectLockMode.Governance)
        {
            retentionMode = ObjectLockRetentionMode.Governance;
        }
        else
        {
            throw new InvalidOperationException($"{nameof(lockMode)}:{lockMode} is unsupported!");
        }

        var request = new PutObjectRetentionRequest
        {
            BucketName = bucketName,
            Retention = new ObjectLockRetention
            {
                // The date on which this Object Lock Retention will expire. (This property value is in native DateTime Utc format.)
                Mode = retentionMode,
                RetainUntilDate = retainUntilDate
            },
            Key = GetKey(bucketName, objectName.Name, useContainerNameAsFolder),
            VersionId = objectName.VersionId
        };

        // BypassGovernanceRetention is set only when requested and otherwise left at the SDK
        // default. It lets the request change an existing Governance retention.
        if (bypassRequested)
        {
            request.BypassGovernanceRetention = true;
        }

        var response = forceSynchronous
              ? this.PutObjectRetention(request)
              : await this.PutObjectRetentionAsync(request, cancellationToken);
        // Both 200 and 204 count as success; any other status throws.
        if (response.HttpStatusCode != HttpStatusCode.OK && response.HttpStatusCode != HttpStatusCode.NoContent)
        {
            // http://docs.amazonwebservices.com/AmazonS3/latest/API/RESTObjectPUT.html - 200 ok
            // http://docs.amazonwebservices.com/AmazonS3/latest/API/RESTObjectCOPY.html - 204 NoContent -https://learn.microsoft.com/en-us/dotnet/api/system.net.httpstatuscode
            throw new HttpException((int) response.HttpStatusCode,
                $"Failed to put ObjectRetention for object '{bucketName}'-'{objectName}'.");
        }

        return Unit.Instance;
    }

    /// <summary>
    /// With folder mode on, bucket "b" and object "x/y.bin" give the key "b/x/y.bin"; with it off,
    /// the key is "x/y.bin".
    /// </summary>
    protected string GetKey(string bucketName, string objectName, bool useContainerNameAsFolder)
    {
        if (!useContainerNameAsFolder)
        {
            return objectName;
        }

        return $"{bucketName}/{objectName}";
    }
}
