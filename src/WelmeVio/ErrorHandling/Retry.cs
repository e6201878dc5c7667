/*
 * Runs an action up to retryCount times, sleeping retryInterval after each failure and then
 * calling an optional cleanup callback that decides whether to keep going. Every exception from
 * the action and from cleanup is collected and thrown together as one AggregateException once the
 * attempts run out or cleanup returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WelmeVio.ErrorHandling
{
    public static class Retry
    {
        public static void Do( Action action, Func<Exception, bool> cleanup, TimeSpan retryInterval, int retryCount )
        {
            Do<object>( () =>
            {
                action();
                return null;
            }, cleanup, retryInterval, retryCount );
        }

        public static T Do<T>( Func<T> action, Func<Exception, bool> cleanup, TimeSpan retryInterval, int retryCount )
        {
            var exceptions = new List<Exception>();
            bool needRetry = false;
            Exception finalException = null;

            // A retryCount of zero or less runs nothing and throws an empty AggregateException.
            for (int retry = 0; retry < retryCount; ++retry)
            {
                // After cleanup itself throws, needRetry skips the action on the next pass, so
                // only the sleep and cleanup run again, and that pass still uses up an attempt.
                if (!needRetry)
                {
                    try
                    {
                        return action();
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add( ex );
                        finalException = ex;
                    }
                }

                // The sleep also runs after the last failed attempt, before the aggregate is
                // thrown.
                Thread.Sleep( retryInterval );

                // Without a cleanup callback, the action is simply retried until the count is used
                // up.
                if (cleanup != null)
                {
                    try
                    {
                        var needRetryAfterCleanup = cleanup(finalException);
                        needRetry = false;
                        if (!needRetryAfterCleanup)
                            break;
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add( ex );
                        needRetry = true;
                    }
                }
            }
            
            throw new AggregateException(exceptions);
        }
    }
}
