/*
 * Schedule that runs a command whenever a supplied handler reports readiness, and otherwise uses
 * the same time-window rule as EveryTimeCommandSchedule.
 */
using System;

using IDesign.Helpers;

namespace WelmeVio.Commands
{

    /// <summary>
    /// Summary description for WhenReadyCommandSchedule.
    /// </summary>
    [Serializable]
    public class WhenReadyCommandSchedule : CommandSchedule
    {
        private ScheduleReadyEventHandler scheduleReadyEventHandler;

        public WhenReadyCommandSchedule(ScheduleReadyEventHandler scheduleReadyEventHandler)
        {
            this.scheduleReadyEventHandler = scheduleReadyEventHandler;
        }

        public override bool OccursAfter(DateTime afterThisTime)
        { return true; }

        private bool IsReady
        { get {
            // A fresh args object for each query means IsReady is false unless a handler sets it
            // during this fire.
            ScheduleReadyEventArgs args = new ScheduleReadyEventArgs();
            EventsHelper.UnsafeFire(scheduleReadyEventHandler, new object[]{this, args});
            return args.IsReady;
        } }

        public override DateTime NextOccurrence(DateTime afterThisTime, DateTime beforeThisTime)
        {
            // Readiness is checked on every call, before any time comparison.
            if (!IsReady)
            {
                return DateTime.MinValue;
            }

            DateTime now = DateTimeEx.Now;
            // Example: with a window of 10:00 to 10:05 and now 10:02, the result is 10:02. A
            // window start in the future gives that start plus one millisecond.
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
