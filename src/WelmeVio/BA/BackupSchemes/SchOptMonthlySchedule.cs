/*
 * Monthly schedule options: twelve month flags, a choice of rule, five week flags, seven weekday
 * flags, 32 day flags and one named weekday. Each array setter enforces its fixed length.
 * Scheduled combines the rule with counts of ticked entries to say whether the settings select
 * anything at all.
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
  public class SchOptMonthlySchedule : SettingsBase
  {
    /// <summary>
    /// All twelve months start ticked, unlike the yearly options, which start with none ticked.
    /// </summary>
    [Setting]
    private bool[] months = new bool[12]
    {
      true,
      true,
      true,
      true,
      true,
      true,
      true,
      true,
      true,
      true,
      true,
      true
    };
    [Setting]
    private SchOptMonthlySchedule.ScheduledOptions options = SchOptMonthlySchedule.ScheduledOptions.WeeksAndWeekdays;
    /// <summary>
    /// Weeks, weekdays and days all start unticked, so a new instance is not yet scheduled.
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
        // The check reads value.Length first, so a null array throws NullReferenceException
        // instead of ArgumentException.
        if (value.Length != 12)
          throw new ArgumentException("The Monthly.Months array must have a length of 12");
        months = value;
      }
    }

    public SchOptMonthlySchedule.ScheduledOptions Options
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
          throw new ArgumentException("The Monthly.Weeks array must have a length of 5");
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
          throw new ArgumentException("The Monthly.Weekdays array must have a length of 7");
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
          throw new ArgumentException("The Monthly.Days array must have a length of 32");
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
        // With no ticked month the result is false whatever the rule. The four first/last rules
        // need nothing more; WeeksAndWeekdays needs at least one week and one weekday, and Days
        // needs one day. Example: a new instance has 12 months and the WeeksAndWeekdays rule but
        // no weeks, so it gives false until a week and a weekday are ticked. An undefined rule
        // value gives false.
        if (ActiveMonths < 1)
          return false;
        switch (Options)
        {
          case SchOptMonthlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday:
          case SchOptMonthlySchedule.ScheduledOptions.OnFirstScheduled:
          case SchOptMonthlySchedule.ScheduledOptions.OnLastSpecifiedWeekday:
          case SchOptMonthlySchedule.ScheduledOptions.OnLastScheduled:
            return true;
          case SchOptMonthlySchedule.ScheduledOptions.WeeksAndWeekdays:
            if (ActiveWeeks > 0)
              return ActiveWeekdays > 0;
            return false;
          case SchOptMonthlySchedule.ScheduledOptions.Days:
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
        // Counts true entries through the property, so it sees whatever array the setter last
        // stored.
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

    public SchOptMonthlySchedule()
    {
    }

    public SchOptMonthlySchedule(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Members take the values 0 to 5 in declaration order.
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
