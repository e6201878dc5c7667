/*
 * Yearly schedule options: twelve month flags, a choice among eleven rules, five week flags, seven
 * weekday flags, 32 day flags, 53 ISO week flags and one named weekday. Each array setter enforces
 * its length. Scheduled checks that every entry type the chosen rule relies on has at least one
 * tick.
 */
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes
{
  [Serializable]
  [ClassSetting(ClassSectionType.Independent)]
  public class SchOptYearlySchedule : SettingsBase
  {
    /// <summary>
    /// No month starts ticked, unlike the monthly options, so every rule that needs a month starts
    /// unscheduled.
    /// </summary>
    [Setting]
    private bool[] months = new bool[12];
    [Setting]
    private SchOptYearlySchedule.ScheduledOptions options = SchOptYearlySchedule.ScheduledOptions.MonthsWeeksAndWeekdays;
    [Setting]
    private bool[] weeks = new bool[5];
    [Setting]
    private bool[] weekdays = new bool[7];
    [Setting]
    private bool[] days = new bool[32];
    /// <summary>
    /// 53 entries, one per possible ISO 8601 week of a year, since long ISO years have a week 53.
    /// </summary>
    [Setting]
    private bool[] isoweeks = new bool[53];
    [Setting]
    private DayOfWeek specifiedWeekday = DayOfWeek.Monday;

    public bool[] Months
    {
      get
      {
        return months;
      }
      set
      {
        // A null array fails on value.Length with NullReferenceException rather than the
        // ArgumentException below.
        if (value.Length != 12)
          throw new ArgumentException("The Yearly.Months array must have a length of 12");
        months = value;
      }
    }

    public SchOptYearlySchedule.ScheduledOptions Options
    {
      get
      {
        return options;
      }
      set
      {
        options = value;
      }
    }

    public bool[] Weeks
    {
      get
      {
        return weeks;
      }
      set
      {
        if (value.Length != 5)
          throw new ArgumentException("The Yearly.Weeks array must have a length of 5");
        weeks = value;
      }
    }

    public bool[] Weekdays
    {
      get
      {
        return weekdays;
      }
      set
      {
        if (value.Length != 7)
          throw new ArgumentException("The Yearly.Weekdays array must have a length of 7");
        weekdays = value;
      }
    }

    public bool[] Days
    {
      get
      {
        return days;
      }
      set
      {
        if (value.Length != 32)
          throw new ArgumentException("The Yearly.Days array must have a length of 32");
        days = value;
      }
    }

    public bool[] ISOWeeks
    {
      get
      {
        return isoweeks;
      }
      set
      {
        if (value.Length != 53)
          throw new ArgumentException("The Yearly.ISOWeeks array must have a length of 53");
        isoweeks = value;
      }
    }

    public DayOfWeek SpecifiedWeekday
    {
      get
      {
        return specifiedWeekday;
      }
      set
      {
        specifiedWeekday = value;
      }
    }

    public bool Scheduled
    {
      get
      {
        // The four year-wide first/last rules give true with nothing ticked, and the four
        // per-month first/last rules need a ticked month. MonthsWeeksAndWeekdays needs a month, a
        // week and a weekday; MonthsAndDays needs a month and a day; ISOWeeksAndWeekdays needs a
        // month as well as an ISO week and a weekday. Example: a new instance uses
        // MonthsWeeksAndWeekdays with nothing ticked and gives false, while OnLastScheduledOfYear
        // gives true. Undefined rule values give false.
        switch (Options)
        {
          case SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear:
          case SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear:
          case SchOptYearlySchedule.ScheduledOptions.OnLastSpecifiedWeekdayOfYear:
          case SchOptYearlySchedule.ScheduledOptions.OnLastScheduledOfYear:
            return true;
          case SchOptYearlySchedule.ScheduledOptions.FirstSpecifiedWeekdayOfMonth:
          case SchOptYearlySchedule.ScheduledOptions.FirstScheduledOfMonth:
          case SchOptYearlySchedule.ScheduledOptions.LastSpecifiedWeekdayOfMonth:
          case SchOptYearlySchedule.ScheduledOptions.LastScheduledOfMonth:
            return ActiveMonths > 0;
          case SchOptYearlySchedule.ScheduledOptions.MonthsWeeksAndWeekdays:
            if (ActiveMonths > 0 && ActiveWeeks > 0)
              return ActiveWeekdays > 0;
            return false;
          case SchOptYearlySchedule.ScheduledOptions.MonthsAndDays:
            if (ActiveMonths > 0)
              return ActiveDays > 0;
            return false;
          case SchOptYearlySchedule.ScheduledOptions.ISOWeeksAndWeekdays:
            if (ActiveMonths > 0 && ActiveISOWeeks > 0)
              return ActiveWeekdays > 0;
            return false;
          default:
            return false;
        }
      }
    }

    public int ActiveMonths
    {
      get
      {
        return Months.Where(i => i).Count();
      }
    }

    public int ActiveWeeks
    {
      get
      {
        return Weeks.Where(i => i).Count();
      }
    }

    public int ActiveWeekdays
    {
      get
      {
        return Weekdays.Where(i => i).Count();
      }
    }

    public int ActiveDays
    {
      get
      {
        return Days.Where(i => i).Count();
      }
    }

    public int ActiveISOWeeks
    {
      get
      {
        // Counts ticked ISO weeks, from 0 to 53.
        return ISOWeeks.Where(i => i).Count();
      }
    }

    public SchOptYearlySchedule()
    {
    }

    public SchOptYearlySchedule(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Members take the values 0 to 10 in declaration order; Scheduled treats the first four as
    /// needing nothing ticked and ties the next four to ticked months.
    /// </summary>
    public enum ScheduledOptions
    {
      OnFirstSpecifiedWeekdayOfYear,
      OnFirstScheduledOfYear,
      OnLastSpecifiedWeekdayOfYear,
      OnLastScheduledOfYear,
      FirstSpecifiedWeekdayOfMonth,
      FirstScheduledOfMonth,
      LastSpecifiedWeekdayOfMonth,
      LastScheduledOfMonth,
      MonthsWeeksAndWeekdays,
      MonthsAndDays,
      ISOWeeksAndWeekdays,
    }
  }
}
