/*
 * Holds one fetcher's content and time stamp for the poller. RequiresUpdating decides whether a
 * fetch is due. FetchContent fills a fresh list from the fetcher and records success in updated.
 * OnContentUpdated or OnContentUpdatedAlert then raise ContentUpdated with that content and time
 * stamp, but only after a successful fetch.
 */
using System;
using WelmeVio;
using IDesign.Helpers;
using System.Collections;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;

namespace PrineRex.Poller
{
    [Serializable]
    public class ServiceConsoleCom : IServiceConsoleCom
    {
        private DateTime timeStamp;
        private TimeSpan frequency;
        private IContentsFetcher contentsFetcher;
        private bool forceNextRefresh = false;
        private bool updated = false;
        private ArrayList content = new ArrayList();

        public ServiceConsoleCom(DateTime timeStamp, TimeSpan frequency, IContentsFetcher fetcher, bool forceRefresh, ContentUpdatedEventHandler ContentUpdatedHandler)
        {
            this.timeStamp = timeStamp;
            this.frequency = frequency;
            contentsFetcher = fetcher;
            ContentUpdated += ContentUpdatedHandler;
            forceNextRefresh = forceRefresh;
        }

        /// <summary>
        /// A forced refresh is honoured once and then reset. Otherwise, the result is true only
        /// when the fetcher's current stamp is earlier than the
        /// DateTimeEx.SafeSubtractFromNow(frequency) cutoff and differs from the stored stamp.
        /// </summary>
        public bool RequiresUpdating()
        {
            if (forceNextRefresh)
            {
                forceNextRefresh = false;
                return true;
            }

            DateTime current = contentsFetcher.GetCurrentTimeStamp();
            if (DateTimeEx.SafeSubtractFromNow(frequency) > current && current != timeStamp)
                return true;
            else
                return false;
        }

        public ArrayList Content
        {
            get { return content; }
        }

        public void FetchContent()
        {
            try
            {
                // A new list is created, so lists handed out earlier keep their old items. The
                // time stamp is read before the content is filled.
                content = new ArrayList();
                timeStamp = contentsFetcher.GetCurrentTimeStamp();
                contentsFetcher.UpdateContent(content);
                updated = true;
            }
            catch
            {
                // After a failure, the next RequiresUpdating call returns true, and updated stays
                // false so no event is raised.
                forceNextRefresh = true;
                updated = false;
            }
        }

        public void OnContentUpdated()
        {
            if (updated && ContentUpdated != null)
                EventsHelper.UnsafeFire(
                    ContentUpdated,
                    new object[] { this, new ContentUpdatedEventArgs(content, timeStamp) });
        }

        /// <summary>
        /// Unlike OnContentUpdated, this path clears updated so the event fires once per fetch. It
        /// then sets content to null, so Content returns null until the next FetchContent.
        /// </summary>
        public void OnContentUpdatedAlert()
        {
            if (updated && ContentUpdated != null)
            {
                updated = false;
                ContentUpdated(this, new ContentUpdatedEventArgs(content, timeStamp));
                content = null;
            }
        }

        public event ContentUpdatedEventHandler ContentUpdated;
    }
}
