/*
 * Singleton that forwards progress events from the configure-encryption tracker to SignalR clients
 * after mapping each one to a ConfigureEncryptionProgress model.
 */
using System;
using WelmeVio.BA.WebAPI.ConfigureEncryption;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Diagnostics;

namespace WelmeVio.BA.WebAPI.SignalR
{
    public class ConfigureEncryptionProxy : NotificationsProxy, INotificationSource
    {
        private static ConfigureEncryptionProxy _instance;

        static ConfigureEncryptionProxy()
        {
            _instance = new ConfigureEncryptionProxy();
        }

        public static ConfigureEncryptionProxy Instance
        {
            get { return _instance; }
        }

        private ConfigureEncryptionProxy()
        {
        }

        string INotificationSource.Name
        {
            get { return @"ConfigureEncryptionNotificationSource"; }
        }

        /// <summary>
        /// If the tracker does not exist yet, no handler is attached, and this class never retries.
        /// Clients then get no progress until Subscribe runs again.
        /// </summary>
        protected override void Subscribe()
        {
            var tracker = ConfigureEncryptionProgressTracker.Instance;
            if (tracker == null)
            {
                LogDebug("ConfigureEncryptionProgressTracker hasn't been setup in time for Subscribe() call!");
                return;
            }

            tracker.ProgressChanged += OnConfigureEncryptionProgressChanged;
        }

        /// <summary>
        /// Tolerates a missing tracker, so Unsubscribe is safe even when Subscribe attached
        /// nothing.
        /// </summary>
        protected override void Unsubscribe()
        {
            var tracker = ConfigureEncryptionProgressTracker.Instance;

            if (tracker != null)
            {
                tracker.ProgressChanged -= OnConfigureEncryptionProgressChanged;
            }
        }

        /// <summary>
        /// Each tracker event is mapped to the web model before it is sent, so clients never
        /// receive the internal progress type.
        /// </summary>
        private void OnConfigureEncryptionProgressChanged(object sender, ConfigureEncryptionEventArgs args)
        {
            var modelProgress = MapperHelper.Map<ConfigureEncryptionProgress>(args.Progress);

            LogDebug($"{nameof(OnConfigureEncryptionProgressChanged)}: {modelProgress}");
            NotifyClients(ContactSupportNotificationTypes.ProgressChanged, modelProgress);
        }

        private void LogDebug(string message)
        {
        }
    }
}
