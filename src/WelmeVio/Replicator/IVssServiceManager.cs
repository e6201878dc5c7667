/*
 * Raises events around stopping and starting services: before each attempt, after success, and on
 * failure, where the two error events use a separate ServiceErrorEventArgs type from
 * RestoreManager.
 */
using System;

namespace WelmeVio.Replicator
{
    public interface IVssServiceManager
    {
        event EventHandler<RestoreManager.ServiceEventArgs> AttemptingServiceStop;
        event EventHandler<RestoreManager.ServiceEventArgs> AttemptingServiceStart;
        event EventHandler<RestoreManager.ServiceEventArgs> ServiceStopped;
        event EventHandler<RestoreManager.ServiceEventArgs> ServiceStarted;
        event EventHandler<RestoreManager.ServiceErrorEventArgs> ServiceStartError;
        event EventHandler<RestoreManager.ServiceErrorEventArgs> ServiceStopError;
    }
}
