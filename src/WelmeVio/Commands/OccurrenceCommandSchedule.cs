using System;


using WelmeVio.Scheduling;

namespace WelmeVio.Commands
{

    /// <summary>
    /// Summary description for OccurrenceCommandSchedule.
    /// </summary>
    [Serializable]
    public class OccurrenceCommandSchedule : CommandSchedule
    {
        private Occurrence occurrence;

        public override bool OccursAfter(DateTime afterThisTime)
        {
            // True only when both a next date and a next time of day after the given moment exist.
            return occurrence.GetNextDate(afterThisTime) != DateTime.MinValue
                    && occurrence.GetNextTime(afterThisTime, afterThisTime.TimeOfDay) != TimeSpan.MinValue;
        }
        
        public OccurrenceCommandSchedule(Occurrence occurrence)
        {
            this.occurrence = occurrence;
        }
        
        public override DateTime NextOccurrence(DateTime afterThisTime, DateTime beforeThisTime)
        {
            // Never schedule before the last occurrence that has already run.
            if (LastOccurredScheduleTime > afterThisTime)
            {
                afterThisTime = LastOccurredScheduleTime;
            }
            DateTime nextDate = occurrence.GetNextDate(afterThisTime);
            if (nextDate == DateTime.MinValue) { return nextDate; }
            TimeSpan minTimeSpan = afterThisTime.TimeOfDay;
            // For a date after the window start's date, any time of day qualifies; on that same date
            // the time must not fall before the window start's time of day.
            if (nextDate > afterThisTime.Date)
            {
                minTimeSpan = TimeSpan.Zero;
            }
            
            TimeSpan nextTime = occurrence.GetNextTime(nextDate, minTimeSpan);
            DateTime next = nextDate + nextTime;
            if (next > beforeThisTime) { return DateTime.MinValue; }
            return next;
        }
    }
}
