/*
 * Holds S3 error-code strings and extension methods that classify an AmazonS3Exception by pairing
 * its HTTP status with its ErrorCode. Both checks return false for a null exception instead of
 * throwing, so they can be called directly on the result of an `as` cast.
 */
using System.Net;

namespace WelmeVio.Cloud;
using Amazon.S3;

/// <summary>
/// https://docs.aws.amazon.com/AmazonS3/latest/API/ErrorResponses.html#ErrorCodeList
/// </summary>
public static class AWSErrorCodes
{
    public const string NoSuchBucket = "NoSuchBucket";
    public const string InvalidAccessKeyId = "InvalidAccessKeyId";
    public const string SignatureDoesNotMatch = "SignatureDoesNotMatch";
    public const string AccessDenied = "AccessDenied";
    public const string RequestTimeout = "RequestTimeout";
    public const string PermanentRedirect = "PermanentRedirect";
    public const string MovedPermanently = "MovedPermanently";
    public const string OperationForbidden = "Operation Forbidden";
    public const string FailedDependency = "Failed Dependency";

    /// <summary>
    /// True only when the status is 403 and the code is exactly AccessDenied, compared
    /// case-sensitively. A 403 carrying another code, such as SignatureDoesNotMatch, returns false.
    /// </summary>
    public static bool IsAccessDenied(this AmazonS3Exception exception)
    {
        if (exception == null)
        {
            return false;
        }

        return exception.StatusCode == HttpStatusCode.Forbidden && exception.ErrorCode == AWSErrorCodes.AccessDenied;
    }

    public static bool IsBadRequest(this AmazonS3Exception exception)
    {
        if (exception == null)
        {
            return false;
        }

        return exception.StatusCode == HttpStatusCode.BadRequest && exception.ErrorCode == AWSErrorCodes.AccessDenied;
    }
}
