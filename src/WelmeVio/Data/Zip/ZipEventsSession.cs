/*
 * Raises the zip-specific progress and disk-request events for one operation, on top of the base
 * session's sender, user data and current items. Three ProgressionInfo counters are shared: the
 * current-file and all-files byte counters back every byte-progression args object, and the item
 * counter backs both item-progression args. The Initialize methods therefore reset totals that all
 * of those args see. Each notifier checks whether ZipEvents wants the event, passes the session's
 * user data in, calls the handler and keeps whatever user data the handler left. Byte notifiers
 * are throttled to one call per 64 KB crossed, and the completion methods send the final call.
 */
using WelmeVio.Data.FileSystem;
using System.ComponentModel;
using System.Reflection;

namespace WelmeVio.Data.Zip
{
    /// <summary>
    /// Represent a single zip file session operation. A operation session is created at the beginning and then disposed
    /// at the end of any high-level FileSystemEvents call.
    /// </summary>
    public class ZipEventsSession : FileSystemEventsSession
    {
        /// <summary>
        /// These args objects are created once and reused for every notification in the session.
        /// </summary>
        protected ItemProgressionEventArgs m_readingZipItemProgressionArgs;
        protected ByteProgressionEventArgs m_buildingZipByteProgressionArgs;
        protected ItemProgressionEventArgs m_buildingZipItemProgressionArgs;
        protected ByteProgressionEventArgs m_copyingZipByteProgressionArgs;
        protected ByteProgressionEventArgs m_gatheringZipContentByteProgressionArgs;

        protected ZipEvents m_zipEvents;

        protected ProgressionInfo m_zipCurrentFileBytes;
        protected ProgressionInfo m_zipAllFilesBytes;
        protected ProgressionInfo m_zipAllItems;

        protected internal ZipEventsSession(ZipEvents events, object sender, object userData)
                : base(events, sender, userData)
        {
            m_zipEvents = events;

            // Create ProgressionInfo objects.
            m_zipCurrentFileBytes = new ProgressionInfo();
            m_zipAllFilesBytes = new ProgressionInfo();
            m_zipAllItems = new ProgressionInfo();

            // Create and initialize the event args objects.
            m_readingZipItemProgressionArgs = new ItemProgressionEventArgs(m_zipAllItems);
            m_buildingZipByteProgressionArgs = new ByteProgressionEventArgs(m_zipCurrentFileBytes, m_zipAllFilesBytes);
            m_buildingZipItemProgressionArgs = new ItemProgressionEventArgs(m_zipAllItems);
            m_copyingZipByteProgressionArgs = new ByteProgressionEventArgs(m_zipCurrentFileBytes, m_zipAllFilesBytes);
            m_gatheringZipContentByteProgressionArgs = new ByteProgressionEventArgs(m_zipCurrentFileBytes, m_zipAllFilesBytes);
        }

        public ZipEvents Events
        {
            get { return m_zipEvents; }
        }

        /// <summary>
        /// This also resets Processed to 0, so call it before the notifications of a new phase; the
        /// item notifiers then count up toward the given total.
        /// </summary>
        public void InitializeTotalItems(long totalItems)
        {
            m_zipAllItems.Processed = 0;
            m_zipAllItems.Total = totalItems;
        }

        public void InitializeTotalBytes(long totalBytes)
        {
            m_zipAllFilesBytes.Processed = 0;
            m_zipAllFilesBytes.Total = totalBytes;
        }

        /// <summary>
        /// Call this before each file's byte notifications, because the initial notification and
        /// the 64 KB throttle both depend on this counter's Processed value.
        /// </summary>
        public void InitializeCurrentTotalBytes(long totalBytes)
        {
            m_zipCurrentFileBytes.Processed = 0;
            m_zipCurrentFileBytes.Total = totalBytes;
        }

        public void OnReadingZipItemProgression(FileSystemItem currentItem)
        {
            if (m_zipEvents.WantsReadingZipItemProgression)
            {
                m_readingZipItemProgressionArgs.CurrentItem = currentItem;
                m_readingZipItemProgressionArgs.UserData = m_userData;

                // Any exception from the handler surfaces as a TargetInvocationException, with the
                // original exception as its inner exception.
                try
                {
                    m_zipEvents.OnReadingZipItemProgression(m_sender, m_readingZipItemProgressionArgs);
                }
                catch (System.Exception e)
                {
                    throw new TargetInvocationException(e);
                }

                // The handler may replace UserData; copying it back carries the new value into
                // later notifications.
                m_userData = m_readingZipItemProgressionArgs.UserData;

                // The counter advances after the handler runs, and only when the event is wanted.
                // With no subscriber, Processed stays at 0, so the completion method raises
                // nothing either.
                m_zipAllItems.Processed++;
            }
        }

        public void OnBuildingZipItemProgression(FileSystemItem currentItem)
        {
            if (m_zipEvents.WantsBuildingZipItemProgression)
            {
                m_buildingZipItemProgressionArgs.CurrentItem = currentItem;
                m_buildingZipItemProgressionArgs.UserData = m_userData;

                try
                {
                    m_zipEvents.OnBuildingZipItemProgression(m_sender, m_buildingZipItemProgressionArgs);
                }
                catch (System.Exception e)
                {
                    throw new TargetInvocationException(e);
                }

                m_userData = m_buildingZipItemProgressionArgs.UserData;

                m_zipAllItems.Processed++;
            }
        }

        public void OnBuildingZipByteProgression(long increment)
        {
            if (m_zipEvents.WantsBuildingZipByteProgression)
            {
                m_buildingZipByteProgressionArgs.UserData = m_userData;

                // Initial notification.
                if (increment == 0 && m_zipCurrentFileBytes.Processed == 0)
                {
                    try
                    {
                        m_zipEvents.OnBuildingZipByteProgression(m_sender, m_buildingZipByteProgressionArgs);
                    }
                    catch (System.Exception e)
                    {
                        throw new TargetInvocationException(e);
                    }
                }

                // Update byte progression.
                int segment = (int)(m_zipCurrentFileBytes.Processed / 65536);

                m_zipCurrentFileBytes.Processed += increment;
                m_zipAllFilesBytes.Processed += increment;

                // Notify for 64KB progression or final notification.
                if ((m_zipCurrentFileBytes.Processed / 65536 > segment) || m_zipCurrentFileBytes.Percent == 100)
                {
                    try
                    {
                        m_zipEvents.OnBuildingZipByteProgression(m_sender, m_buildingZipByteProgressionArgs);
                    }
                    catch (System.Exception e)
                    {
                        throw new TargetInvocationException(e);
                    }
                }

                m_userData = m_buildingZipByteProgressionArgs.UserData;
            }
        }

        [System.Obsolete("This should no longer be called as the zip file is now created directly in its final destination. You can override OnGatheringZipContentByteProgression to retrieve progress information during the step preceding the creation of the zip file.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnCopyingZipByteProgression(long increment)
        {
            // Unlike the other notifiers, this one does not wrap handler exceptions. UserData is
            // also set on the args only after the counters move, so the initial notification sees
            // whatever the args held before.
            if (m_zipEvents.WantsCopyingZipByteProgression)
            {
                // Initial notification.
                if (increment == 0 && m_zipCurrentFileBytes.Processed == 0)
                {
                    m_zipEvents.OnCopyingZipByteProgression(m_sender, m_copyingZipByteProgressionArgs);
                }

                // Update byte progression.
                int segment = (int)(m_zipCurrentFileBytes.Processed / 65536);

                m_zipCurrentFileBytes.Processed += increment;
                m_zipAllFilesBytes.Processed += increment;

                m_copyingZipByteProgressionArgs.UserData = m_userData;

                // Notify for 64KB progression or final notification.
                if ((m_zipCurrentFileBytes.Processed / 65536 > segment) || m_zipCurrentFileBytes.Percent == 100)
                {
                    m_zipEvents.OnCopyingZipByteProgression(m_sender, m_copyingZipByteProgressionArgs);
                }

                m_userData = m_copyingZipByteProgressionArgs.UserData;
            }
        }

        public void OnGatheringZipContentByteProgression(long increment)
        {
            if (m_zipEvents.WantsGatheringZipContentByteProgression)
            {
                m_gatheringZipContentByteProgressionArgs.UserData = m_userData;

                // Initial notification.
                if (increment == 0 && m_zipCurrentFileBytes.Processed == 0)
                {
                    try
                    {
                        m_zipEvents.OnGatheringZipContentByteProgression(m_sender, m_gatheringZipContentByteProgressionArgs);
                    }
                    catch (System.Exception e)
                    {
                        throw new TargetInvocationException(e);
                    }
                }

                // Update byte progression.
                int segment = (int)(m_zipCurrentFileBytes.Processed / 65536);

                m_zipCurrentFileBytes.Processed += increment;
                m_zipAllFilesBytes.Processed += increment;

                // Notify for 64KB progression or final notification.
                if ((m_zipCurrentFileBytes.Processed / 65536 > segment) || m_zipCurrentFileBytes.Percent == 100)
                {
                    try
                    {
                        m_zipEvents.OnGatheringZipContentByteProgression(m_sender, m_gatheringZipContentByteProgressionArgs);
                    }
                    catch (System.Exception e)
                    {
                        throw new TargetInvocationException(e);
                    }
                }

                m_userData = m_gatheringZipContentByteProgressionArgs.UserData;
            }
        }

        public void OnBuildingZipItemCompletion()
        {
            // The closing item notification is sent only if the event is wanted and the args'
            // AllItems shows at least one processed item. Afterwards the item references are
            // cleared, so the reused args hold no item.
            if (m_zipEvents.WantsBuildingZipItemProgression && m_buildingZipItemProgressionArgs.AllItems.Processed > 0)
            {
                m_buildingZipItemProgressionArgs.UserData = m_userData;

                try
                {
                    m_zipEvents.OnBuildingZipItemProgression(m_sender, m_buildingZipItemProgressionArgs);
                }
                catch (System.Exception e)
                {
                    throw new TargetInvocationException(e);
                }

                m_buildingZipItemProgressionArgs.CurrentItem = null;
                m_buildingZipItemProgressionArgs.TargetItem = null;

                m_userData = m_buildingZipItemProgressionArgs.UserData;
            }
        }

        public void OnReadingZipItemCompletion()
        {
            if (m_zipEvents.WantsReadingZipItemProgression && m_readingZipItemProgressionArgs.AllItems.Processed > 0)
            {
                m_readingZipItemProgressionArgs.UserData = m_userData;

                try
                {
                    m_zipEvents.OnReadingZipItemProgression(m_sender, m_readingZipItemProgressionArgs);
                }
                catch (System.Exception e)
                {
                    throw new TargetInvocationException(e);
                }

                m_readingZipItemProgressionArgs.CurrentItem = null;
                m_readingZipItemProgressionArgs.TargetItem = null;

                m_userData = m_readingZipItemProgressionArgs.UserData;
            }
        }

        public void OnCopyingZipByteCompletion()
        {
            // Calling this always throws FileSystemInternalException.
            throw new FileSystemInternalException("The CopyingZipByteCompletion event is now obsolete and should not be raised.");
        }

        public void OnGatheringZipContentByteCompletion()
        {
            // Sends the remaining Total minus Processed as one increment, so the closing call goes
            // through the usual throttle check with Processed equal to Total. When nothing
            // remains, no event is raised.
            if (m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed > 0)
            {
                OnGatheringZipContentByteProgression(m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed);
            }
        }

        public void OnBuildingZipByteCompletion()
        {
            if (m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed > 0)
            {
                OnBuildingZipByteProgression(m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed);
            }
        }

        public void OnDiskRequired(DiskRequiredEventArgs e)
        {
            if (m_zipEvents.WantsDiskRequired)
            {
                // The caller's args get the session's current item, target item and user data
                // before the handler runs. Any changes the handler makes to Action, ZipFile or
                // SplitSize stay on the same args object for the caller to read.
                e.CurrentItem = m_currentItem;
                e.TargetItem = m_targetItem;
                e.UserData = m_userData;

                try
                {
                    m_zipEvents.OnDiskRequired(m_sender, e);
                }
                catch (System.Exception ex)
                {
                    throw new TargetInvocationException(ex);
                }

                m_userData = e.UserData;
            }
        }
    }
}
