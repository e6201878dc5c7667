/*
 * Raises the progress, completion and disk-required events of a ZipEvents object, but only for the
 * events it reports wanting. The constructor creates three ProgressionInfo counters once: bytes of
 * the current file, bytes of all files, and all items. It shares them between reusable argument
 * objects, so every event reads the same running totals. Callers set totals through the Initialize
 * methods, raise progression as work advances, then call the completion methods to report what
 * remains. User data is copied into each argument object before a handler runs and read back
 * afterwards, so a handler can replace it for later events.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip;

/// <summary>This class manages the raising of Zip events by knowing which event should be raised when it is being asked to. You are not supposed to use it by yourself, but rather let the Framework use it during the event raising process. A ZipEvents object raises events on the source or target file system, so you must a have valid session pair, one for each file system.</summary>
/// <seealso cref="ZipEvents" />
public class ZipEventsSession : FileSystemEventsSession
{
    /// <summary>
    /// All three byte argument objects wrap the same two byte counters, and both item argument
    /// objects wrap the same item counter. Advancing a counter through any raising method is
    /// therefore seen by every other event.
    /// </summary>
    protected internal ZipEventsSession(ZipEvents events, object sender, object userData)
        : base(events, sender, userData)
    {
        m_zipEvents = events;
        // Initialize progress events arguments
        m_zipCurrentFileBytes = new ProgressionInfo();
        m_zipAllFilesBytes = new ProgressionInfo();
        m_zipAllItems = new ProgressionInfo();
        m_readingZipItemProgressionArgs = new ItemProgressionEventArgs(m_zipAllItems);
        m_buildingZipByteProgressionArgs = new ByteProgressionEventArgs(
            m_zipCurrentFileBytes,
            m_zipAllFilesBytes
        );
        m_buildingZipItemProgressionArgs = new ItemProgressionEventArgs(m_zipAllItems);
        m_copyingZipByteProgressionArgs = new ByteProgressionEventArgs(
            m_zipCurrentFileBytes,
            m_zipAllFilesBytes
        );
        m_gatheringZipContentByteProgressionArgs = new ByteProgressionEventArgs(
            m_zipCurrentFileBytes,
            m_zipAllFilesBytes
        );
    }

    /// <summary>Property for the attached events object</summary>
    public ZipEvents Events
    {
        get { return m_zipEvents; }
    }

    #region Internal Functions

    protected ItemProgressionEventArgs m_readingZipItemProgressionArgs;
    protected ByteProgressionEventArgs m_buildingZipByteProgressionArgs;
    protected ItemProgressionEventArgs m_buildingZipItemProgressionArgs;
    protected ByteProgressionEventArgs m_copyingZipByteProgressionArgs;
    protected ByteProgressionEventArgs m_gatheringZipContentByteProgressionArgs;
    protected ZipEvents m_zipEvents;
    /// <summary>
    /// Counts bytes for the file being processed now and is reset by InitializeCurrentTotalBytes.
    /// The block throttling and both byte completion methods measure against it.
    /// </summary>
    protected ProgressionInfo m_zipCurrentFileBytes;
    protected ProgressionInfo m_zipAllFilesBytes;
    protected ProgressionInfo m_zipAllItems;

    /// <summary>
    /// Resets the shared item counter. Call it before a reading or building phase so Processed
    /// counts from zero for that phase.
    /// </summary>
    public void InitializeTotalItems(long totalItems)
    {
        m_zipAllItems.Processed = 0;
        m_zipAllItems.Total = totalItems;
    }

    /// <summary>
    /// Resets the byte counter for all files, which every byte progression method advances
    /// alongside the current-file counter.
    /// </summary>
    public void InitializeTotalBytes(long totalBytes)
    {
        m_zipAllFilesBytes.Processed = 0;
        m_zipAllFilesBytes.Total = totalBytes;
    }

    /// <summary>
    /// Call it before each file's byte progression. Otherwise Processed keeps the previous file's
    /// count, and both the start event and the 64 KiB block arithmetic go by stale values.
    /// </summary>
    public void InitializeCurrentTotalBytes(long totalBytes)
    {
        m_zipCurrentFileBytes.Processed = 0;
        m_zipCurrentFileBytes.Total = totalBytes;
    }

    /// <summary>
    /// The item counter is incremented only after the handler returns. For the first item, the
    /// handler sees Processed 0, and the counter is 1 afterwards.
    /// </summary>
    public void OnReadingZipItemProgression(FileSystemItem currentItem)
    {
        if (m_zipEvents.WantsReadingZipItemProgression)
        {
            m_readingZipItemProgressionArgs.CurrentItem = currentItem;
            m_readingZipItemProgressionArgs.UserData = m_userData;
            try
            {
                m_zipEvents.OnReadingZipItemProgression(m_sender, m_readingZipItemProgressionArgs);
            }
            catch (Exception ex)
            {
                // Any exception from the handler is rethrown wrapped, with the original as the
                // inner exception.
                throw new TargetInvocationException(ex);
            }
            // Reads back user data so a value the handler replaced carries into the next event of
            // this session.
            m_userData = m_readingZipItemProgressionArgs.UserData;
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
            catch (Exception ex)
            {
                throw new TargetInvocationException(ex);
            }
            m_userData = m_buildingZipItemProgressionArgs.UserData;
            m_zipAllItems.Processed++;
        }
    }

    /// <summary>
    /// A zero increment while nothing has been processed raises one start event. After that, events
    /// fire only when the current-file count crosses a 65536-byte boundary or Percent reaches 100.
    /// For example, going from 60000 to 70000 moves block 0 to 1 and raises. Going from 70000 to
    /// 80000 stays in block 1 and raises only if Percent reaches 100.
    /// </summary>
    public void OnBuildingZipByteProgression(long increment)
    {
        if (m_zipEvents.WantsBuildingZipByteProgression)
        {
            m_buildingZipByteProgressionArgs.UserData = m_userData;
            if (increment == 0 && m_zipCurrentFileBytes.Processed == 0)
            {
                try
                {
                    m_zipEvents.OnBuildingZipByteProgression(
                        m_sender,
                        m_buildingZipByteProgressionArgs
                    );
                }
                catch (Exception ex)
                {
                    throw new TargetInvocationException(ex);
                }
            }
            // Integer division gives the 64 KiB block index before the increment, which is
            // compared with the index after it.
            var previousBlock = (int)(m_zipCurrentFileBytes.Processed / 65536);
            m_zipCurrentFileBytes.Processed += increment;
            m_zipAllFilesBytes.Processed += increment;
            if (m_zipCurrentFileBytes.Processed / 65536 > previousBlock || m_zipCurrentFileBytes.Percent == 100)
            {
                try
                {
                    m_zipEvents.OnBuildingZipByteProgression(
                        m_sender,
                        m_buildingZipByteProgressionArgs
                    );
                }
                catch (Exception ex)
                {
                    throw new TargetInvocationException(ex);
                }
            }
            m_userData = m_buildingZipByteProgressionArgs.UserData;
        }
    }

    /// <summary>
    /// Same start event and block throttling as the building method, on the same counters. Here,
    /// however, handler exceptions propagate unwrapped and UserData is assigned after the counters
    /// advance.
    /// </summary>
    [Obsolete(
        "This should no longer be called as the zip file is now created directly in its final destination. You can override OnGatheringZipContentByteProgression to retrieve progress information during the step preceding the creation of the zip file."
    )]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OnCopyingZipByteProgression(long increment)
    {
        if (m_zipEvents.WantsCopyingZipByteProgression)
        {
            if (increment == 0 && m_zipCurrentFileBytes.Processed == 0)
            {
                m_zipEvents.OnCopyingZipByteProgression(m_sender, m_copyingZipByteProgressionArgs);
            }
            var previousBlock = (int)(m_zipCurrentFileBytes.Processed / 65536);
            m_zipCurrentFileBytes.Processed += increment;
            m_zipAllFilesBytes.Processed += increment;
            m_copyingZipByteProgressionArgs.UserData = m_userData;
            if (m_zipCurrentFileBytes.Processed / 65536 > previousBlock || m_zipCurrentFileBytes.Percent == 100)
            {
                m_zipEvents.OnCopyingZipByteProgression(m_sender, m_copyingZipByteProgressionArgs);
            }
            m_userData = m_copyingZipByteProgressionArgs.UserData;
        }
    }

    /// <summary>
    /// Shares its byte counters with the building events. Reinitialize the current-file total
    /// between the gathering and building phases, or the block and Percent checks go by the earlier
    /// phase's counts.
    /// </summary>
    public void OnGatheringZipContentByteProgression(long increment)
    {
        if (m_zipEvents.WantsGatheringZipContentByteProgression)
        {
            m_gatheringZipContentByteProgressionArgs.UserData = m_userData;
            if (increment == 0 && m_zipCurrentFileBytes.Processed == 0)
            {
                try
                {
                    m_zipEvents.OnGatheringZipContentByteProgression(
                        m_sender,
                        m_gatheringZipContentByteProgressionArgs
                    );
                }
                catch (Exception ex)
                {
                    throw new TargetInvocationException(ex);
                }
            }
            var previousBlock = (int)(m_zipCurrentFileBytes.Processed / 65536);
            m_zipCurrentFileBytes.Processed += increment;
            m_zipAllFilesBytes.Processed += increment;
            if (m_zipCurrentFileBytes.Processed / 65536 > previousBlock || m_zipCurrentFileBytes.Percent == 100)
            {
                try
                {
                    m_zipEvents.OnGatheringZipContentByteProgression(
                        m_sender,
                        m_gatheringZipContentByteProgressionArgs
                    );
                }
                catch (Exception ex)
                {
                    throw new TargetInvocationException(ex);
                }
            }
            m_userData = m_gatheringZipContentByteProgressionArgs.UserData;
        }
    }

    /// <summary>
    /// Raises one last item event with the last CurrentItem, then clears CurrentItem and TargetItem
    /// so the reused argument object holds no stale item. AllItems is the item counter shared with
    /// reading, so reading progress alone can satisfy the Processed &gt; 0 check.
    /// </summary>
    public void OnBuildingZipItemCompletion()
    {
        if (m_zipEvents.WantsBuildingZipItemProgression && m_buildingZipItemProgressionArgs.AllItems.Processed > 0)
        {
            m_buildingZipItemProgressionArgs.UserData = m_userData;
            try
            {
                m_zipEvents.OnBuildingZipItemProgression(m_sender, m_buildingZipItemProgressionArgs);
            }
            catch (Exception ex)
            {
                throw new TargetInvocationException(ex);
            }
            m_buildingZipItemProgressionArgs.CurrentItem = null;
            m_buildingZipItemProgressionArgs.TargetItem = null;
            m_userData = m_buildingZipItemProgressionArgs.UserData;
        }
    }

    /// <summary>
    /// Mirrors the building completion: a final reading event only if some item was counted, then
    /// the item references on the reused argument object are cleared.
    /// </summary>
    public void OnReadingZipItemCompletion()
    {
        if (m_zipEvents.WantsReadingZipItemProgression && m_readingZipItemProgressionArgs.AllItems.Processed > 0)
        {
            m_readingZipItemProgressionArgs.UserData = m_userData;
            try
            {
                m_zipEvents.OnReadingZipItemProgression(m_sender, m_readingZipItemProgressionArgs);
            }
            catch (Exception ex)
            {
                throw new TargetInvocationException(ex);
            }
            m_readingZipItemProgressionArgs.CurrentItem = null;
            m_readingZipItemProgressionArgs.TargetItem = null;
            m_userData = m_readingZipItemProgressionArgs.UserData;
        }
    }

    /// <summary>
    /// Always throws, whatever the session state.
    /// </summary>
    public void OnCopyingZipByteCompletion()
    {
        throw new FileSystemInternalException(
            "The CopyingZipByteCompletion event is now obsolete and should not be raised."
        );
    }

    /// <summary>
    /// Pushes the bytes still missing as one increment, so the counter reaches Total and the
    /// Percent check can raise a final event. With Total 100000 and Processed 90000, it passes
    /// 10000. If Processed already equals or exceeds Total, nothing is raised.
    /// </summary>
    public void OnGatheringZipContentByteCompletion()
    {
        if (m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed > 0)
        {
            OnGatheringZipContentByteProgression(m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed);
        }
    }

    /// <summary>
    /// Same remainder logic as the gathering completion, raised through the building byte event and
    /// its throttling.
    /// </summary>
    public void OnBuildingZipByteCompletion()
    {
        if (m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed > 0)
        {
            OnBuildingZipByteProgression(m_zipCurrentFileBytes.Total - m_zipCurrentFileBytes.Processed);
        }
    }

    /// <summary>
    /// Unlike the progression methods, this fills the caller-supplied argument object with the
    /// current item, target item and user data, then reads back any user data the handler replaced.
    /// </summary>
    public void OnDiskRequired(DiskRequiredEventArgs e)
    {
        if (m_zipEvents.WantsDiskRequired)
        {
            e.CurrentItem = m_currentItem;
            e.TargetItem = m_targetItem;
            e.UserData = m_userData;
            try
            {
                m_zipEvents.OnDiskRequired(m_sender, e);
            }
            catch (Exception ex)
            {
                throw new TargetInvocationException(ex);
            }

            m_userData = e.UserData;
        }
    }

    #endregion
}
