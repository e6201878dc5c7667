/*
 * Schedule that is always due: it offers an occurrence whenever asked, using the current time or a
 * moment just after the window start.
 */
using System;

namespace WelmeVio.Commands
{
    /// <summary>
    /// Summary description for EveryTimeCommandSchedule.
    /// </summary>
    [Serializable]
    public class EveryTimeCommandSchedule : CommandSchedule
    {
        public EveryTimeCommandSchedule()
        { }

        public override bool OccursAfter(DateTime afterThisTime)
        { return true; }

        public override DateTime NextOccurrence(DateTime afterThisTime, DateTime beforeThisTime)
        {
            DateTime now = DateTimeEx.Now;
            // Example: with a window of 10:00 to 10:05 and now 10:02, the result is 10:02. A
            // window starting at 11:00 gives 11:00:00.001 without comparing against
            // beforeThisTime. A window that has already ended gives MinValue, meaning none.
            if (now > afterThisTime && now <= beforeThisTime)
            {
                return now;
            }
            if (afterThisTime > now)
            {
                return afterThisTime.AddMilliseconds(1);
            }
            return DateTime.MinValue;            
        }
    }
}
