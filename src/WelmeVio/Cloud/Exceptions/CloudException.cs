using System;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using WelmeVio.ErrorHandling;
using WelmeVio.Logging;

namespace WelmeVio.Cloud.Exceptions
{
    /// <summary>
    /// A failure of a cloud call, with the HTTP status the store answered (0 when none). The
    /// provider code wraps every failure in it, so callers handle one type whatever the store.
    /// </summary>
    [Serializable]
    public class CloudException : Exception
    {
        public CloudException(string message, Exception innerException, HttpStatusCode? httpStatusCode = null)
            : base(message, innerException)
        {
            HttpStatusCode = httpStatusCode ?? GetHttpStatusCode(innerException) ?? (HttpStatusCode)0;
        }

        public HttpStatusCode HttpStatusCode { get; }

        /// <summary>Wraps every exception.</summary>
        public static ExceptionFilter Default => ExceptionFilter.Empty;

        /// <summary>Wraps a cancellation too, as any other failure.</summary>
        public static ExceptionFilter DoNotRethrowOperationCancellation => ExceptionFilter.Empty;

        /// <summary>
        /// Once the token is cancelled, a cancellation exception is rethrown as it is instead of
        /// being wrapped, so the caller sees the cancellation.
        /// </summary>
        public static ExceptionFilter RethrowOperationCancellationIfCancelled(CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                return ExceptionFilter.Empty;
            }

            return ExceptionFilter.New().Include<OperationCanceledException>().Include<TaskCanceledException>();
        }

        /// <summary>
        /// Returns e as a CloudException (a RetryableCloudException when trying again can help);
        /// an exception the filter includes is rethrown unchanged instead.
        /// </summary>
        public static CloudException WrapException(Exception e, HttpStatusCode? httpStatusCode, string message, ExceptionFilter exceptionFilter, bool logWrappedException = true)
        {
            if (exceptionFilter != null && exceptionFilter.IsIncluded(e))
            {
                ExceptionDispatchInfo.Capture(e).Throw();
            }

            if (e is CloudException cloudException)
            {
                return cloudException;
            }

            var code = httpStatusCode ?? GetHttpStatusCode(e);
            var fullMessage = string.IsNullOrEmpty(message) ? e.Message : $"{message}: {e.Message}";
            if (logWrappedException)
            {
                EventLog.LogDebug("CloudException", $"{fullMessage} (status {(int?)code})");
            }

            if (IsRetryable(e, code))
            {
                return new RetryableCloudException(fullMessage, e, code);
            }

            return new CloudException(fullMessage, e, code);
        }

        /// <summary>
        /// As above; a cancellation is rethrown as it is once the token is cancelled.
        /// </summary>
        public static CloudException WrapException(Exception e, HttpStatusCode? httpStatusCode, string message, ExceptionFilter exceptionFilter, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested && e is OperationCanceledException)
            {
                ExceptionDispatchInfo.Capture(e).Throw();
            }

            return WrapException(e, httpStatusCode, message, exceptionFilter);
        }

        public static bool IsAmazonS3Exception(Exception e)
        {
            return e is AmazonS3Exception;
        }

        public static string GetAmazonS3ExceptionErrorCode(Exception e)
        {
            return (e as AmazonS3Exception)?.ErrorCode;
        }

        /// <summary>
        /// The text to show for a failure at the named destination: the store's error code and
        /// message where it gave them.
        /// </summary>
        public static string GetExceptionError(Exception e, string destinationName)
        {
            var inner = e;
            while (inner != null && !(inner is AmazonServiceException) && inner.InnerException != null)
            {
                inner = inner.InnerException;
            }

            if (inner is AmazonServiceException ase)
            {
                return $"{destinationName}: {ase.ErrorCode} ({(int)ase.StatusCode}) {ase.Message}";
            }

            return $"{destinationName}: {e.Message}";
        }

        private static HttpStatusCode? GetHttpStatusCode(Exception e)
        {
            switch (e)
            {
                case null:
                    return null;
                case CloudException ce:
                    return ce.HttpStatusCode;
                case AmazonServiceException ase:
                    return ase.StatusCode;
                case System.Web.HttpException he:
                    return (HttpStatusCode)he.GetHttpCode();
                case FileNotFoundException _:
                case DirectoryNotFoundException _:
                    return HttpStatusCode.NotFound;
                case WebException we when we.Response is HttpWebResponse response:
                    return response.StatusCode;
                default:
                    return null;
            }
        }

        private static bool IsRetryable(Exception e, HttpStatusCode? code)
        {
            if (code.HasValue && (int)code.Value != 0)
            {
                return (int)code.Value >= 500 || code.Value == HttpStatusCode.RequestTimeout || (int)code.Value == 429;
            }

            return e is WebException || e is IOException || e is TimeoutException;
        }
    }

    /// <summary>
    /// A cloud failure that may pass when the call is made again (a busy or unreachable store, a
    /// broken connection, a source that could not be read this time).
    /// </summary>
    [Serializable]
    public class RetryableCloudException : CloudException
    {
        public RetryableCloudException(string message, Exception innerException, HttpStatusCode? httpStatusCode = null)
            : base(message, innerException, httpStatusCode)
        {
        }
    }
}
