/*
 * Whenever backup history is updated, reloads all known backups, sorts them newest first and maps
 * them to BackupForRecovery models. It pushes at most the configured number of them to clients as
 * one list.
 */
using System.Collections.Generic;
using System.Linq;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Config;
using WelmeVio.BA.DiscoverBackup;
using WelmeVio.FileCatalogue.BackupManagement;


namespace WelmeVio.BA.WebAPI.SignalR
{
    internal class BackupsForRecoveryProxy : NotificationsProxy, INotificationSource
    {
        /// <summary>
        /// Read once at construction, so changing the configuration later has no effect on this
        /// singleton.
        /// </summary>
        private readonly int refreshLimit;
        private static readonly BackupsForRecoveryProxy _instance;

        static BackupsForRecoveryProxy()
        {
            _instance = new BackupsForRecoveryProxy();
        }

        private BackupsForRecoveryProxy()
        {
            refreshLimit = ProductConfig.AvailableBackupsRefreshLimit;
        }

        public static BackupsForRecoveryProxy Instance
        {
            get { return _instance; }
        }

        protected override void Subscribe()
        {
            NotificationHandler.Instance.BackupHistoryUpdated += OnBackupHistoryUpdated;
        }

        protected override void Unsubscribe()
        {
            NotificationHandler.Instance.BackupHistoryUpdated -= OnBackupHistoryUpdated;
        }

        string INotificationSource.Name
        {
            get { return @"BackupHistoryNotificationsSource"; }
        }

        private void OnBackupHistoryUpdated(object sender, System.EventArgs eventArgs)
        {
            // Descending StartTime puts the newest backup first, so the limit keeps the most
            // recent ones.
            List<BackupSummary> backupCatalogSummaries = KnownBackups.LoadAll().Backups.OrderByDescending(summary => summary.StartTime).ToList();
            // Select is lazy, so only the backups that Take keeps are mapped. With a limit of 20
            // and 50 backups, the 20 newest are sent. A limit of zero or less sends an empty list.
            var backupsForRecovery = backupCatalogSummaries.Select(summary => MapperHelper.Map<BackupForRecovery>(summary)).Take(refreshLimit);
            NotifyClients(BackupHistoryNotificationTypes.BackupsForRecoveryModified, backupsForRecovery.ToList());
        }
    }
}
