using System;
using WelmeVio.Scheduling.Flexible.Specification;

namespace WelmeVio.Scheduling.Flexible
{  
  /// <summary>
  /// Summary description for DayWithinMonth.
  /// </summary>
  [Serializable]
  public class DayWithinMonth : WithinMonth
  {
    public readonly MonthDaySpecification MonthDaySpecification;

    public DayWithinMonth(MonthDaySpecification daySpecification)
    {
      MonthDaySpecification = daySpecification;
    }

    public DayWithinMonth(int monthday)
    {
      // This builds a one-day specification from the given month day.
      MonthDaySpecification = MonthDaySpecification.CreateSingle(monthday);
    }

    public DayWithinMonth(DayType dayType, int dayNum)
    {
      MonthDaySpecification = MonthDaySpecification.CreateSingle(dayType, dayNum);
    }

    /// <summary>
    /// Setting Start sets the start of the wrapped specification; nothing here reads it back.
    /// </summary>
    public override DateTime Start
    {
      set { MonthDaySpecification.Start = value; }
    }

    public override bool IsValidDate(DateTime date)
    {
      //This defines a wide range of different possible SPECIFIC MONTH DAY specifications, namely:
      // #1: a single day in a month (13 September, 23 October)
      // #2: anyday-from-first of a specified week in a month (First Monday in a month)
      // #3: anyday-from-last of a specified week in a month (Last Tuesday in a month, Last Wednesday in a month)
      // #4: first specified day of a month (First Sunday in a month, First Monday in a month)
      // #5: last specified day of a month (last Saturday in a month)
      // #6: first day of the month (first day of month)
      // #7: last day of the month (last day of month)

      return MonthDaySpecification.IsValidDate(date);      
    }
    
    public override DateTime GetNextDate(DateTime start, bool includeStart)
    {
      // This takes the first day matching the month-day specification, using the single-level
      // search.
      return DateRecurrence.GetNextDate(start, includeStart, MonthDaySpecification);
    }

    public override string  ToString()
    {
      return MonthDaySpecification.ToString();
    }
  }
}
