using System;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

namespace WelmeVio.SupportedApplications.SBS2008
{
    /// <summary>
    /// Writes a job's start, success and completion as Windows Backup events, so the Small
    /// Business Server 2008/2011 console, which reads those events, shows the job's backups.
    /// The event templates are the ones the installed Windows Backup provider registers.
    /// </summary>
    public class SBS08ConsoleIntegration
    {
        // kept as object: a field of ProviderMetadata's type would keep the class from loading where
        // the event log reader isn't (Mono), and the SBS checks below from answering
        private readonly object provider;

        public SBS08ConsoleIntegration()
        {
            if (IsSBS2008 || IsSBS2011)
            {
                try
                {
                    provider = CreateProvider();
                }
                catch (Exception)
                {
                    // no Windows Backup provider registered (or no event log service): nothing to write to
                    provider = null;
                }
            }
        }

        private static object CreateProvider()
        {
            return new ProviderMetadata(WindowsBackupEventsLogger.ProviderName);
        }

        public static bool IsSBS2008
        {
            get { return WindowsInfo.Instance.IsSBS && WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2008; }
        }

        public static bool IsSBS2011
        {
            get { return WindowsInfo.Instance.IsSBS && WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2008r2; }
        }

        /// <summary>
        /// True on SBS 2008/2011 where the Windows Backup provider's events can be written.
        /// </summary>
        public bool Enabled
        {
            get { return provider != null; }
        }

        /// <summary>
        /// The newest template version the provider registers for the event; 0 when it has none.
        /// </summary>
        public byte FigureOutTemplateVersionForEvent(int eventId)
        {
            var versions = ((ProviderMetadata)provider).Events.Where(e => e.Id == eventId).Select(e => e.Version).ToList();
            return versions.Count == 0 ? (byte)0 : versions.Max();
        }

        public void LogBackupStartedEvent(byte templateVersion, bool isSharing)
        {
            WriteEvent(WindowsBackupEventsLogger.eventidBACKUP_START_EVENT, templateVersion, isSharing);
        }

        public void LogBackupSucceededEvent(byte templateVersion, DateTime backupStart, DateTime backupEnd, uint backupResult, string destination, string description, ulong bytesBackedUp)
        {
            WriteEvent(WindowsBackupEventsLogger.eventidBACKUP_SUCCESS_EVENT, templateVersion, backupStart, backupEnd, backupResult, destination, description, bytesBackedUp);
        }

        public void LogBackupCompletedEvent(byte templateVersion, DateTime backupStart, DateTime backupEnd, uint backupResult, string destination, string description, ulong bytesBackedUp)
        {
            WriteEvent(WindowsBackupEventsLogger.eventidBACKUP_STOPPED_EVENT, templateVersion, backupStart, backupEnd, backupResult, destination, description, bytesBackedUp);
        }

        private void WriteEvent(int eventId, byte templateVersion, params object[] values)
        {
            EventMetadata metadata = ((ProviderMetadata)provider).Events.FirstOrDefault(e => e.Id == eventId && e.Version == templateVersion);
            if (metadata == null)
                throw new InvalidOperationException(string.Format("{0} registers no event {1} version {2}", WindowsBackupEventsLogger.ProviderName, eventId, templateVersion));

            // The manifest compiler numbers a provider's channels from 16 in the order it lists them.
            int channelIndex = metadata.LogLink == null ? -1 : ((ProviderMetadata)provider).LogLinks.ToList().FindIndex(l => l.LogName == metadata.LogLink.LogName);
            byte channel = channelIndex < 0 ? (byte)0 : (byte)(16 + channelIndex);

            var descriptor = new EventDescriptor(eventId, templateVersion, channel, (byte)metadata.Level.Value, (byte)metadata.Opcode.Value, metadata.Task.Value, metadata.Keywords.Aggregate(0L, (all, k) => all | k.Value));
            using (var eventProvider = new EventProvider(((ProviderMetadata)provider).Id))
            {
                if (!eventProvider.WriteEvent(ref descriptor, values))
                    throw new InvalidOperationException(string.Format("Writing event {0} of {1} failed: {2}", eventId, WindowsBackupEventsLogger.ProviderName, EventProvider.GetLastWriteEventError()));
            }
        }
    }
}
