using System.Linq;
using System.Windows.Forms;
using BitLockerPrepare;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;

namespace PrineRex.UI.ContentPanels.Job.PrepareMedia
{
    /// <summary>
    /// Works through the rows of a job's media one medium at a time: a row the user asked to
    /// encrypt starts when no other is encrypting, else it waits for the drive being encrypted.
    /// With auto processing on, a medium found in a drive is encrypted without asking, and rows
    /// whose medium is not in a drive look for it again every few seconds.
    /// </summary>
    public class DelayedPrepareMediaController
    {
        private const int TickMilliseconds = 1000;
        private const int SearchEveryTicks = 5;

        private readonly DelayedPrepareMediaControl[] items;
        private readonly Timer timer = new Timer { Interval = TickMilliseconds };
        private int ticks;

        /// <summary>
        /// The rows of the job's destination and engine; each row prepares its medium through its
        /// own copy of the destination.
        /// </summary>
        public DelayedPrepareMediaController(BackupDestination destination, DelayedPrepareMediaControl[] items, BackupEngine engine)
        {
            this.items = items;
            timer.Tick += delegate { Process(); };
        }

        public bool EnableAutoProcessing
        {
            get { return timer.Enabled; }
            set { timer.Enabled = value; }
        }

        /// <summary>
        /// One round over the rows, as the timer runs it.
        /// </summary>
        public void Process()
        {
            ticks++;
            DelayedPrepareMediaControl busy = items.FirstOrDefault(item =>
                item.Status == PrepareBitlockerMediaStatus.Encrypting || item.Status == PrepareBitlockerMediaStatus.Pausing);

            foreach (DelayedPrepareMediaControl item in items)
            {
                if (item.Status == PrepareBitlockerMediaStatus.MediaFound && !item.MediaSearchRequested)
                {
                    item.Encrypt();
                }

                if (item.Status == PrepareBitlockerMediaStatus.EncryptionRequested)
                {
                    if (busy == null)
                    {
                        item.DoEncrypt();
                        busy = item;
                    }
                    else
                    {
                        item.EncrtyptAfter(busy.FoundDrive.ToString());
                    }
                }
                else if (item.MediaSearchRequested && item.Status != PrepareBitlockerMediaStatus.SearchingMedia)
                {
                    // the search the row asked for has ended
                    item.MediaSearchRequested = false;
                }
                else if (item.Status == PrepareBitlockerMediaStatus.DriveNotAvailable && ticks % SearchEveryTicks == 0)
                {
                    item.RefreshDrives();
                }
            }

            if (busy == null)
            {
                DelayedPrepareMediaControl next = items.FirstOrDefault(item => item.Status == PrepareBitlockerMediaStatus.QueuedForEncryption);
                if (next != null)
                {
                    next.Encrypt();
                }
            }
        }
    }
}
