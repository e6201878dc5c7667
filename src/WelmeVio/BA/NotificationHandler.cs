/*
 * Gathers notifications from the job service, the job cache and the licensing manager onto one
 * shared object, and lets application code raise its own app-wide events through it. Start hooks
 * private forwarders onto those sources and Stop unhooks them. Both run under one lock and check
 * _isMonitoring, so repeated calls to either do nothing. Each forwarder re-raises its source event
 * on the matching public event and keeps the original sender. The trigger methods raise events
 * with the handler itself as sender. Consumers subscribe to events on Instance and receive source
 * notifications only between a successful Start and the next Stop.
 */
using System;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Poller;
using WelmeVio.Logging;
using WelmeVio.Config;
using WelmeVio.RecoverAssist;

namespace WelmeVio.BA
{
    /// <summary>
    /// Singleton class for handling notifications from underlying API calls.
    /// Consumers require intimate knowledge of the API to avoid polling.
    /// </summary>
    public class NotificationHandler
    {
        #region Singleton Boilerplate

        private static NotificationHandler instance;

        /// <summary>
        /// True only after every subscription in Start has succeeded; Stop clears it only after
        /// every unsubscription has succeeded.
        /// </summary>
        private bool _isMonitoring;

        /// <summary>
        /// For synchronising locks
        /// </summary>
        private readonly object _subscriptionLock = new object();

        /// <summary>
        /// Created lazily on the first read and then returned for every later read.
        /// </summary>
        public static NotificationHandler Instance { get { return instance ?? (instance = new NotificationHandler()); } }

        /// <summary>
        /// Constructor
        /// </summary>
        protected NotificationHandler()
        {
        }

        #endregion

        #region Public Methods

        public void Start()
        {
            lock (_subscriptionLock)
            {
                if (_isMonitoring)
                {
                    return;
                }

                // If any subscription throws, the error is logged rather than raised and
                // _isMonitoring stays false, so a later Start call runs the subscriptions again.
                try
                {
                    JobService.Events.JobListChanged += OnJobListChanged;
                    JobCache.Instance.JobContentUpdated += OnJobContentUpdated;
                    // Both cache events go to the same forwarder, so consumers see a single
                    // JobContentUpdated event for content changes and for execution content
                    // changes.
                    JobCache.Instance.JobExecutionContentUpdated += OnJobContentUpdated;
                    MopManager.RemotableInstance.SubscribeToEvents(OnLicenseStatusChanged);

                    _isMonitoring = true;
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.NonCritical, "NotificationHandler", "", "Failed to subscribe to notifications", ex);
                }
            }
        }

        public void Stop()
        {
            lock (_subscriptionLock)
            {
                if (!_isMonitoring)
                {
                    return;
                }

                try
                {
                    JobService.Events.JobListChanged -= OnJobListChanged;
                    JobCache.Instance.JobContentUpdated -= OnJobContentUpdated;
                    JobCache.Instance.JobExecutionContentUpdated -= OnJobContentUpdated;
                    // Passes the same method group used in Start, so the manager receives an equal
                    // delegate to remove.
                    MopManager.RemotableInstance.UnsubscribeFromEvents(OnLicenseStatusChanged);

                    _isMonitoring = false;
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.NonCritical, "NotificationHandler", "", "Failed to unsubscribe event notification", ex);
                }
            }
        }

        #endregion

        #region Events

        public event JobNotificationEvent JobListChanged;     
        public event EventHandler JobContentUpdated;
        public event UpdatedEventHandler LicenseStatusChanged;     
        public event EventHandler BackupHistoryUpdated;
        public event EventHandler RestoreReportsUpdated;     
        public event RecoverAssistProgressEvent RecoverAssistProgressUpdated;
        public event EventHandler AvailableBackupsUpdated;
        public event EventHandler<Config.CryptoSafeGuardJobStatusChangedEventArgs> CryptoSafeGuardJobStatusChanged;
        #endregion

        #region Private Event Handlers

        private void OnJobListChanged(object sender, ListChangedEventArgs<BackupJob> listChangedEventArgs)
        {
            // The null check skips raising when no consumer has subscribed.
            if (JobListChanged != null)
            {
                JobListChanged(sender, listChangedEventArgs);
            }
        }

        private void OnJobContentUpdated(object sender, EventArgs eventArgs)
        {
            if (JobContentUpdated != null)
            {
                JobContentUpdated(sender, eventArgs);
            }
        }

        private void OnLicenseStatusChanged(object sender, EventArgs eventArgs)
        {
            if (LicenseStatusChanged != null)
            {
                LicenseStatusChanged(sender, eventArgs);
            }
        }

        #endregion

        #region Trigger App Events API

        /// <summary>
        /// Called by application code, not by a source event; the sender is this handler and the
        /// arguments are empty.
        /// </summary>
        public void OnBackupHistoryUpdated()
        {
            if (BackupHistoryUpdated != null)
            {
                BackupHistoryUpdated(this, new EventArgs());
            }
        }

        public void OnRestoreReportsUpdated()
        {
            if (RestoreReportsUpdated != null)
            {
                RestoreReportsUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes the status kind and progress arguments through unchanged to every
        /// RecoverAssistProgressUpdated subscriber.
        /// </summary>
        public void OnRecoverAssistProgress(StatusEventArgs.StatusKindType statusType, ProgressEventArgs args)
        {
            if (RecoverAssistProgressUpdated != null)
            {
                RecoverAssistProgressUpdated(this, statusType, args);
            }
        }

        public void OnAvailableBackupsUpdated()
        {
            if (AvailableBackupsUpdated != null)
            {
                AvailableBackupsUpdated(this, new EventArgs());
            }
        }

        public void OnCryptoSafeGuardJobStatusChanged(Config.CryptoSafeGuardJobStatusChangedEventArgs args)
        {
            // The null-conditional call does nothing when there are no subscribers, the same as
            // the explicit checks above.
            CryptoSafeGuardJobStatusChanged?.Invoke(this, args);
        }
        #endregion
    }
}
