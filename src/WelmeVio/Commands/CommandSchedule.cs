/*
 * Base for command schedules: subclasses decide through OccursAfter and NextOccurrence when a
 * command runs next, and this class keeps the timestamps they read. Callers record a requested
 * time with SetScheduled, then call SetOccurrenceStart when a run begins and SetOccurrenceEnd when
 * it ends. Every timestamp starts at DateTime.MinValue, which stands for never.
 */
using System;

namespace WelmeVio.Commands
{
    /// <summary>
    /// Summary description for CommandSchedule.
    /// </summary>
    [Serializable]
    public abstract class CommandSchedule
    {
        private DateTime lastScheduledTime = DateTime.MinValue;
        private DateTime lastOccurredScheduleTime = DateTime.MinValue;
        private DateTime lastOccurredStartTime = DateTime.MinValue;
        private DateTime lastOccurredEndTime = DateTime.MinValue;

        public DateTime LastScheduledTime
        { get { return lastScheduledTime; } }

        public DateTime LastOccurredScheduleTime
        { get { return lastOccurredScheduleTime; } }

        public DateTime LastOccurredStartTime
        { get { return lastOccurredStartTime; } }

        public DateTime LastOccurredEndTime
        { get { return lastOccurredEndTime; } }

        protected CommandSchedule() {}

        public abstract bool OccursAfter(DateTime afterThisTime);
        
        public void SetOccurrenceStart(DateTime scheduledTime, DateTime startTime)
        {
            lastOccurredScheduleTime = scheduledTime;
            lastOccurredStartTime = startTime;
            // Clearing the end marks the new occurrence as still running until SetOccurrenceEnd is
            // called.
            lastOccurredEndTime = DateTime.MinValue;
        }
        
        public void SetOccurrenceEnd(DateTime scheduledTime, DateTime endTime)
        {
            // An end for an older scheduled time is ignored, so it cannot close a newer
            // occurrence.
            if (lastOccurredScheduleTime == scheduledTime)
            {
                lastOccurredEndTime = endTime;
            }
        }
        
        public void SetScheduled(DateTime scheduledTime)
        {
            lastScheduledTime = scheduledTime;
        }

        public abstract DateTime NextOccurrence(DateTime afterThisTime, DateTime beforeThisTime);
    }
}
