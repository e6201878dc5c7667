using System;
using WelmeVio.Scheduling.Flexible.Specification;

namespace WelmeVio.Scheduling.Flexible
{
  /// <summary>
  /// The constructors without a relevance range: the recurrence is relevant from DateRange.MinDate
  /// on, without end.
  /// </summary>
  public partial class FullDateRecurrence
  {
    private FullDateRecurrence(YearSpecification yearSpecification, WithinYear withinYear)
      : this(yearSpecification, withinYear, new DateRange(DateRange.MinDate, DateTime.MaxValue))
    {
    }

    private FullDateRecurrence(int year, WithinYear withinYear)
      : this(YearSpecification.CreateSingle(year), withinYear)
    {
    }

    private FullDateRecurrence(WithinYear withinYear)
      : this(YearSpecification.EveryYear, withinYear)
    {
    }
  }
}
