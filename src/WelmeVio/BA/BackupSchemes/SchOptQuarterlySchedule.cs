/*
 * Quarterly options: three month flags, a choice of rule, and the same week, weekday, day and
 * named-weekday settings as the monthly options, with a fixed-length check on every array setter.
 * Scheduled decides from the rule and the counts of ticked entries whether anything is selected.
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
  public class SchOptQuarterlySchedule : SettingsBase
  {
    /// <summary>
    /// Only the first of the three months starts ticked.
    /// </summary>
    [Setting]
    private bool[] months = new bool[3]{ true, false, false };
    [Setting]
    private SchOptQuarterlySchedule.ScheduledOptions options = SchOptQuarterlySchedule.ScheduledOptions.WeeksAndWeekdays;
    /// <summary>
    /// Weeks, weekdays and days start unticked, so a new instance reports false from Scheduled.
    /// </summary>
    [Setting]
    private bool[] weeks = new bool[5];
    [Setting]
    private bool[] weekdays = new bool[7];
    [Setting]
    private bool[] days = new bool[32];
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
        // A null array fails on value.Length with NullReferenceException before the
        // ArgumentException check can run.
        if (value.Length != 3)
          throw new ArgumentException("The Quarterly.Months array must have a length of 3");
        months = value;
      }
    }

    public SchOptQuarterlySchedule.ScheduledOptions Options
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
          throw new ArgumentException("The Quarterly.Weeks array must have a length of 5");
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
          throw new ArgumentException("The Quarterly.Weekdays array must have a length of 7");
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
          throw new ArgumentException("The Quarterly.Days array must have a length of 32");
        days = value;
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
        // The month flags are not consulted here: the four first/last rules give true outright,
        // WeeksAndWeekdays needs a ticked week and weekday, and Days needs a ticked day. Example:
        // with all three months cleared and the OnLastScheduled rule, this still returns true,
        // where the monthly options would return false. An undefined rule value gives false.
        switch (Options)
        {
          case SchOptQuarterlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday:
          case SchOptQuarterlySchedule.ScheduledOptions.OnFirstScheduled:
          case SchOptQuarterlySchedule.ScheduledOptions.OnLastSpecifiedWeekday:
          case SchOptQuarterlySchedule.ScheduledOptions.OnLastScheduled:
            return true;
          case SchOptQuarterlySchedule.ScheduledOptions.WeeksAndWeekdays:
            if (ActiveWeeks > 0)
              return ActiveWeekdays > 0;
            return false;
          case SchOptQuarterlySchedule.ScheduledOptions.Days:
            return ActiveDays > 0;
          default:
            return false;
        }
      }
    }

    public int ActiveMonths
    {
      get
      {
        // Counts the ticked month flags, from 0 to 3.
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

    public SchOptQuarterlySchedule()
    {
    }

    public SchOptQuarterlySchedule(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Same six members and values 0 to 5 as the monthly rule, but a separate enum type, so the two
    /// convert only with a cast.
    /// </summary>
    public enum ScheduledOptions
    {
      OnFirstSpecifiedWeekday,
      OnFirstScheduled,
      OnLastSpecifiedWeekday,
      OnLastScheduled,
      WeeksAndWeekdays,
      Days,
    }
  }
}
