namespace WelmeVio.ErrorHandling
{
    /// <summary>
    /// An exception from a service that says when to try again.
    /// </summary>
    public interface IExceptionWithRetryInfo
    {
        /// <summary>How long to wait before retrying.</summary>
        int RetryAfterInterval { get; }

        /// <summary>True when the service refused because of too many requests.</summary>
        bool TooManyRequests { get; }
    }
}
