/*
 * Extension methods read retry and reason data from exceptions that implement
 * IExceptionWithRetryInfo or IExceptionWithReasonId, and fall back to 0, false or Guid.Empty for
 * any other exception. Rethrow throws a new instance of the exception's own type that wraps the
 * original.
 */
using System;
using WelmeVio.Logging;

namespace WelmeVio.ErrorHandling
{
    public static class ExceptionExtensions
    {
        public static int GetRetryAfterInterval(this Exception e)
        {
            return ((e as IExceptionWithRetryInfo)?.RetryAfterInterval).GetValueOrDefault();
        }

        public static bool GetTooManyRequests(this Exception e)
        {
            return (e as IExceptionWithRetryInfo)?.TooManyRequests ?? false;
        }

        public static Guid GetReasonId(this Exception e)
        {
            return (e as IExceptionWithReasonId)?.ReasonId ?? Guid.Empty;
        }

        public static void Rethrow( this Exception e )
        {
            // A null exception is ignored: nothing is thrown.
            if (e == null)
                return;

            Exception newEx;
            var exceptionType = e.GetType();
            try
            {
                // Only works when the runtime type has a (string, Exception) constructor; the new
                // instance keeps the original as InnerException, so its stack trace is kept there.
                newEx = (Exception) Activator.CreateInstance( exceptionType, e.Message, e );
            }
            catch
            {
                // With no such constructor, the original is logged as a warning and thrown again
                // directly instead of wrapped.
                EventLog.LogError( ErrorLevel.Warning, "ExceptionExtensions.Rethrow", "", $"Cannot wrap exception {exceptionType.Name}", e );
                throw e;
            }

            throw newEx;
        }
    }
}
