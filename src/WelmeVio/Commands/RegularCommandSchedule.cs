/*
 * Repeats a command at a fixed interval, and RegularityType picks how the interval is measured. It
 * runs either from one scheduled start to the next, with or without skipping slots missed during a
 * long run, or from one run's end to the next start. NextOccurrence works from the timestamps kept
 * by CommandSchedule and returns DateTime.MinValue when nothing falls inside the window.
 */
using System;



namespace WelmeVio.Commands
{

    [WelmeVio.Globalization.LocalizedSetting]
    public enum RegularityType
    {
        /// <summary>
        /// TimeSpan is between one start and the next start. If first start takes longer than TimeSpan then skip overlapped occurrences
        /// </summary>
        [WelmeVio.Globalization.Description("TimeSpan is between one start and the next start. If first start takes longer than TimeSpan then skip overlapped occurrences")]
        BetweenStartsAndSkipOnOverlap,
        /// <summary>
        /// TimeSpan is between one start and the next start. If first start takes longer than TimeSpan then execute anyway
        /// </summary>
        [WelmeVio.Globalization.Description("TimeSpan is between one start and the next start. If first start takes longer than TimeSpan then execute anyway")]
        BetweenStartsAndExecuteOnOverlap,
        /// <summary>
        /// TimeSpan is between the last end time and the next start
        /// </summary>
        [WelmeVio.Globalization.Description("TimeSpan is between the last end time and the next start")]
        BetweenEndAndNextStart
    }
    
    /// <summary>
    /// Summary description for RegularCommandSchedule.
    /// </summary>
    [Serializable]
    public class RegularCommandSchedule : CommandSchedule
    {
        /// <summary>
        /// Interval added to a base time; a value of TimeSpan.MaxValue makes OccursAfter report
        /// that no occurrence remains.
        /// </summary>
        private TimeSpan frequency;
        private RegularityType regularityType;

        public TimeSpan Frequency
        { get { return frequency; } }
        
        public RegularityType RegularityType
        { get { return regularityType; } }
        
        public RegularCommandSchedule(TimeSpan frequency, RegularityType regularityType)
        {
            this.frequency = frequency;
            this.regularityType = regularityType;
        }

        public override bool OccursAfter(DateTime afterThisTime)
        {
            if (TimeSpan.MaxValue == this.Frequency)
            {
                return false;
            }
            return true;
        }

        private void Log(string s)
        {
            Log(s, null);
        }
        
        private void Log(string s, object o)
        {}

        public override DateTime NextOccurrence(DateTime afterThisTime, DateTime beforeThisTime)
        {
            // Moving the window start forward keeps the result from falling before the last
            // started occurrence.
            if (LastOccurredScheduleTime > afterThisTime)
            {
                afterThisTime = LastOccurredScheduleTime;
            }
            // True when SetScheduled recorded a time later than the schedule time of the last
            // started occurrence, meaning a run was requested but has not begun.
            bool alreadyScheduledNotStarted = LastScheduledTime != DateTime.MinValue && LastScheduledTime > LastOccurredScheduleTime;
            Log("alreadyScheduledNotStarted: {0}", alreadyScheduledNotStarted);
            
            DateTime occurrence;
            // LastOccurredEndTime is MinValue both before any run and while a started occurrence
            // has not ended, because SetOccurrenceStart clears it, so both cases take this path
            // when nothing is pending.
            if (!alreadyScheduledNotStarted && LastOccurredEndTime == DateTime.MinValue)
            {
                Log("never before executed");
                // Example: with now 10:00 and a frequency of 5 minutes, a window start of 9:58
                // gives 10:05 and a window start of 10:10 gives 10:15.
                if (afterThisTime > DateTimeEx.Now)
                {
                    occurrence = afterThisTime + this.frequency;
                }
                else
                {
                    occurrence = DateTimeEx.Now + this.frequency;
                }
                // Unlike the later paths, this one clamps a time beyond the window to
                // beforeThisTime rather than rejecting it.
                if (occurrence > beforeThisTime)
                {
                    return beforeThisTime;
                }
                return occurrence;
            }
            
            if (this.regularityType == RegularityType.BetweenEndAndNextStart)
            {
                if (alreadyScheduledNotStarted)
                {
                    Log("last not started");
                    return DateTime.MinValue;
                }
                if (LastOccurredEndTime < LastOccurredStartTime)
                {
                    Log("last not finished");
                    return DateTime.MinValue;
                }
                // Example: a run that ended at 10:12 with a frequency of 5 minutes gives 10:17.
                occurrence = LastOccurredEndTime + this.frequency;
            }
            else if (this.regularityType == RegularityType.BetweenStartsAndSkipOnOverlap)
            {
                if (alreadyScheduledNotStarted)
                {
                    Log("last not started");
                    return DateTime.MinValue;
                }
                if (LastOccurredEndTime < LastOccurredStartTime)
                {
                    Log("last not finished");
                    return DateTime.MinValue;
                }
                // Steps from the last scheduled start to a point past the last end, which drops
                // slots that fell during the run. Example: a run started for 10:00 and ended at
                // 10:12 with a frequency of 5 minutes, so 10:05 and 10:10 are skipped and 10:15 is
                // chosen.
                occurrence = LastOccurredScheduleTime;
                while (occurrence < LastOccurredEndTime)
                {
                    occurrence = occurrence + this.frequency;
                }
            }
            else // RegularityType.BetweenStartsAndExecuteOnOverlap
            {
                // Runs are not awaited here: the next slot follows the later of the requested and
                // started schedule times, so runs may overlap.
                if (LastScheduledTime > LastOccurredScheduleTime)
                {
                    occurrence = LastScheduledTime + this.frequency;
                }
                else
                {
                    occurrence = LastOccurredScheduleTime + this.frequency;
                }
            }
            
            // Catches up to the window start one interval at a time. Example: a base of 10:05 with
            // a frequency of 5 minutes and a window start of 10:17 gives 10:20.
            while (occurrence < afterThisTime)
            {
                occurrence = occurrence + this.frequency;
            }
            
            // On this path a time beyond the window yields MinValue, meaning no occurrence in this
            // window.
            if (occurrence > beforeThisTime)
            {
                Log("doesn't fall in range");
                return DateTime.MinValue;
            }
            
            Log("ok next execution");
            return occurrence;
        }
    }
}
