/*
 * Singleton that relays progress updates from the diagnostics sender to SignalR clients, each
 * mapped to a ContactSupportProgress model.
 */
using System;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Diagnostics;
using ContactSupportProgress = WelmeVio.BA.WebAPI.Models.ContactSupportProgress;

namespace WelmeVio.BA.WebAPI.SignalR
{
    internal class ContactSupportProxy : NotificationsProxy, INotificationSource
    {
        private static ContactSupportProxy _instance;

        static ContactSupportProxy()
        {
            _instance = new ContactSupportProxy();
        }

        public static ContactSupportProxy Instance
        {
            get { return _instance; }
        }

        private ContactSupportProxy()
        {
        }

        string INotificationSource.Name
        {
            get { return @"ContactSupportNotificationsSource"; }
        }

        /// <summary>
        /// The sender is looked up at subscribe time. If it is not set up yet, nothing is attached
        /// and this class does not retry, so progress is missed until Subscribe is called again.
        /// </summary>
        protected override void Subscribe()
        {
            var sender = DiagnosticsSenderContainer.Instance.DiagnosticsSender;
            if (sender == null)
            {
                LogDebug("DiagnosticsSenderContainer hasn't been setup in time for Subscribe() call!");
                return;
            }

            sender.ProgressUpdated += OnContactSupportProgressChanged;
        }

        /// <summary>
        /// Looks the sender up again rather than storing it, so if the container now holds a
        /// different sender, the handler stays on the old one.
        /// </summary>
        protected override void Unsubscribe()
        {
            var sender = DiagnosticsSenderContainer.Instance.DiagnosticsSender;

            if (sender != null)
            {
                sender.ProgressUpdated -= OnContactSupportProgressChanged;
            }
        }

        /// <summary>
        /// Maps each sender event to the web model before pushing it, so clients receive only the
        /// model type.
        /// </summary>
        private void OnContactSupportProgressChanged(object sender, ContactSupportProgressEventArgs args)
        {
            var modelProgress = MapperHelper.Map<ContactSupportProgress>(args.Progress);

            LogDebug($"{nameof(OnContactSupportProgressChanged)}: {modelProgress}");
            NotifyClients(ContactSupportNotificationTypes.ProgressChanged, modelProgress);
        }

        private void LogDebug(string message)
        {
        }
    }
}
