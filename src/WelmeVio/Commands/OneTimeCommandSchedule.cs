/*
 * Schedule that fires once, at a fixed time given at construction.
 */
using System;

using WelmeVio.Scheduling;

namespace WelmeVio.Commands
{
    /// <summary>
    /// Summary description for OneTimeCommandSchedule.
    /// </summary>
    [Serializable]
    public class OneTimeCommandSchedule : CommandSchedule
    {
        private DateTime executeTime = DateTime.MinValue;

        public DateTime ExecuteTime
        { get { return executeTime; } }

        public OneTimeCommandSchedule(DateTime executeTime)
        {
            this.executeTime = executeTime;
        }
        
        public override bool OccursAfter(DateTime afterThisTime)
        {
            // After an occurrence for executeTime has started, LastOccurredScheduleTime equals
            // executeTime, so this becomes false and the command is not offered again.
            return LastOccurredScheduleTime < executeTime && executeTime > afterThisTime;
        }
        
        public override DateTime NextOccurrence(DateTime afterThisTime, DateTime beforeThisTime)
        {
            // Example: an executeTime of 12:00 with a window of 11:00 to 12:30 returns 12:00, and
            // a window of 11:00 to 11:30 returns MinValue.
            if (OccursAfter(afterThisTime) && executeTime <= beforeThisTime)
            {
                return executeTime;
            }
            return DateTime.MinValue;
        }
    }
}
