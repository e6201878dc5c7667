/*
 * Holds a process-wide default work schedule, built once in the static constructor.
 */
using System;
using System.Xml.Serialization;
using WelmeVio.Config;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Flexible;
using WelmeVio.Scheduling.Flexible.Specification;

namespace WelmeVio.BA
{
    [Serializable]
    public class UserPrefs
    {
        public static Occurrence WorkSchedule;

        static UserPrefs()
        {
            // Recurs in every week of every year, Monday to Friday, at minute 0 of each hour from
            // 9 to 16.
            WorkSchedule = new RecurringOccurrence(FullDateRecurrence.CreateInstanceEveryYearByWeek(YearWeekSpecification.EveryWeek, WeekDaySpecification.CreateRange(DayOfWeek.Monday, DayOfWeek.Friday)),
                                                   FullTimeRecurrence.CreateInstanceByHour(HourSpecification.CreateRange(9, 16), HourMinuteSpecification.CreateSingle(0)));
        }
    }
}
