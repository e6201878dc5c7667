using System;
using WelmeVio.Scheduling.Flexible.Specification;

namespace WelmeVio.Scheduling.Flexible
{  
  /// <summary>
  /// Summary description for DayWithinYear.
  /// </summary>
  [Serializable]
  public class DayWithinYear : WithinYear
  {
    public readonly YearDaySpecification YearDaySpecification;

    public DayWithinYear(YearDaySpecification yearDaySpecification)
   {
      YearDaySpecification = yearDaySpecification;
    }

    public DayWithinYear(int yearday)
    {
      // This builds a one-day specification from the given day number within the year.
      YearDaySpecification = YearDaySpecification.CreateSingle(yearday);
    }

    public override DateTime Start
    {
      set { YearDaySpecification.Start = value; }
    }

    public override bool IsValidDate(DateTime date)
    {
      //This defines a wide range of different possible SPECIFIC YEAR DAY specifications, namely:
      // #1: a single day in a year (42th day of 2004 (23 Feb), 364th day of 2004 (29 Dec))
      // #2: anyday-from-first of a specified monthweek, in this year
      // #3: anyday-from-last of a specified monthweek, in this year 
      // #4: first specified day of a month, in this year
      // #5: last specified day of a month, in this year
      // #6: first day of the year (so first day of first month of the year)
      // #7: last day of the year (so last day of last month of the year)

      return  YearDaySpecification.IsValidDate(date);      
    }

    public override DateTime GetNextDate(DateTime start, bool includeStart)
    {
      // This takes the first day matching the year-day specification, using the single-level
      // search.
      return DateRecurrence.GetNextDate(start, includeStart, YearDaySpecification);
    }

    public override string ToString()
    {
      return YearDaySpecification.ToString();
    }
  }
}
