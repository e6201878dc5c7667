/*
 * FullDateRecurrence finds and checks dates that match two rules together, a year rule (which
 * years count) and a within-year rule (which days inside a year count), limited to a DateRange.
 * The static factories build the within-year rule from day-of-year, month and day, month and week,
 * or year-week parts, wrapping them in DayWithinYear, MonthToDayWithinYear or
 * WeekAndDayWithinYear. They pick the year rule as given, as one year through
 * YearSpecification.CreateSingle, or as YearSpecification.EveryYear. Construction pushes the range
 * start into both rules, and the Start setter can later move both together. GetNextDate clamps the
 * start into the range and then runs the base class's two-level search, with DateTime.MinValue
 * meaning no date.
 */
using System;
using WelmeVio.Scheduling.Flexible.Specification;

namespace WelmeVio.Scheduling.Flexible
{
  /// <summary>
  /// Summary description for FullDateRecurrence.
  /// </summary>
  [Serializable]
  public partial class FullDateRecurrence : DateRecurrence
  {
    /// <summary>
    /// The range is applied twice: IsValidDate rejects dates outside it, and GetNextDate moves the
    /// search start into it before searching.
    /// </summary>
    public readonly DateRange Relevance;
    /// <summary>
    /// The year rule is the higher level of the search, so its AreEqual decides whether a candidate
    /// day still belongs to the year step being walked.
    /// </summary>
    public readonly YearSpecification YearSpecification;
    /// <summary>
    /// The within-year rule is the lower level: it supplies the candidate days that the year rule
    /// then accepts or moves past.
    /// </summary>
    public readonly WithinYear WithinYear;

    /// <summary>
    /// Both specifications get relevance.From as their start, so their own counting begins where
    /// the allowed range begins.
    /// </summary>
    private FullDateRecurrence(YearSpecification yearSpecification, WithinYear withinYear, DateRange relevance)
    {
      // The field is assigned before its Start is set, so the start is stored on the same object
      // that IsValidDate and GetNextDate later use.
      YearSpecification = yearSpecification;
      // relevance must not be null here, since its From is read straight away.
      YearSpecification.Start = relevance.From;

      // The within-year rule gets the same start as the year rule, just as the Start setter does,
      // so both levels count from one date.
      WithinYear = withinYear;
      WithinYear.Start = relevance.From;

      // IsValidDate, GetNextDate and ToString all read this range, so it has to be set for every
      // instance made here.
      Relevance = relevance;
    }    
    
    /// <summary>
    /// This narrows the year rule to the single given year.
    /// </summary>
    private FullDateRecurrence(int year, WithinYear withinYear, DateRange relevance)
      : this(YearSpecification.CreateSingle(year), withinYear, relevance)
    {
    }

    /// <summary>
    /// This applies the year rule to every year.
    /// </summary>
    private FullDateRecurrence(WithinYear withinYear, DateRange relevance)
      : this(YearSpecification.EveryYear, withinYear, relevance)
    {
    }
    /// <summary>
    /// This is the most general factory: the caller supplies both rules, and each factory below
    /// builds the within-year rule from simpler parts.
    /// </summary>
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, WithinYear withinYear, DateRange relevance)
    {
      return new FullDateRecurrence(yearSpecification,  withinYear, relevance);
    }
    /// <summary>
    /// A day-of-year specification is wrapped in DayWithinYear.
    /// </summary>
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, YearDaySpecification yearDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(yearSpecification, new DayWithinYear(yearDaySpecification), relevance);
    }
    /// <summary>
    /// Month plus day-of-month becomes a MonthToDayWithinYear.
    /// </summary>
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, MonthSpecification monthSpecification, MonthDaySpecification monthDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(yearSpecification, new MonthToDayWithinYear(monthSpecification, monthDaySpecification), relevance);
    }
    /// <summary>
    /// Month, week-of-month and weekday also become a MonthToDayWithinYear, through its three-part
    /// constructor.
    /// </summary>
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, MonthSpecification monthSpecification, MonthWeekSpecification monthWeekSpecification, WeekDaySpecification weekDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(yearSpecification, new MonthToDayWithinYear(monthSpecification, monthWeekSpecification, weekDaySpecification), relevance);
    }
    /// <summary>
    /// Week-of-year plus weekday is wrapped in WeekAndDayWithinYear.
    /// </summary>
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, YearWeekSpecification yearWeekSpecification, WeekDaySpecification weekDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(yearSpecification, new WeekAndDayWithinYear(yearWeekSpecification, weekDaySpecification), relevance);
    }

    /// <summary>
    /// This constructor takes two arguments, but the private constructors shown here take three;
    /// the call depends on an overload in another part of this partial class.
    /// </summary>
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, WithinYear withinYear)
    {
      // This overload and the four after it match the ones above but pass no DateRange to the
      // constructor.
      return new FullDateRecurrence(yearSpecification, withinYear);
    }
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, YearDaySpecification yearDaySpecification)
    {
      return new FullDateRecurrence(yearSpecification, new DayWithinYear(yearDaySpecification));
    }
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, MonthSpecification monthSpecification, MonthDaySpecification monthDaySpecification)
    {
      return new FullDateRecurrence(yearSpecification, new MonthToDayWithinYear(monthSpecification, monthDaySpecification));
    }
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, MonthSpecification monthSpecification, MonthWeekSpecification monthWeekSpecification, WeekDaySpecification weekDaySpecification)
    {
      return new FullDateRecurrence(yearSpecification, new MonthToDayWithinYear(monthSpecification, monthWeekSpecification, weekDaySpecification));
    }
    public static FullDateRecurrence CreateInstance(YearSpecification yearSpecification, YearWeekSpecification yearWeekSpecification, WeekDaySpecification weekDaySpecification)
    {
      return new FullDateRecurrence(yearSpecification, new WeekAndDayWithinYear(yearWeekSpecification, weekDaySpecification));
    }

    /// <summary>
    /// The SingleYear factories take plain integers and go through the constructor that narrows the
    /// year rule to the one year given.
    /// </summary>
    public static FullDateRecurrence CreateInstanceSingleYearByDay(int year, int yearday, DateRange relevance)
    {
      return new FullDateRecurrence(year, new DayWithinYear(yearday), relevance);
    }
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, int monthday, DateRange relevance)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, monthday), relevance);
    }
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, int monthweek, int weekday, DateRange relevance)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, monthweek, weekday), relevance);
    }    
    /// <summary>
    /// This form takes the weekday as a DayOfWeek instead of an int; both forms are handed to
    /// MonthToDayWithinYear.
    /// </summary>
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, int monthweek, DayOfWeek weekday, DateRange relevance)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, monthweek, weekday), relevance);
    }
    /// <summary>
    /// The DayType and dayNum pair is a further MonthToDayWithinYear form; what the pair selects is
    /// decided inside that class.
    /// </summary>
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, DayType dayType, int dayNum, DateRange relevance)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, dayType, dayNum), relevance);
    }
    public static FullDateRecurrence CreateInstanceSingleYearByWeek(int year, int yearweek, int weekday, DateRange relevance)
    {
      return new FullDateRecurrence(year, new WeekAndDayWithinYear(yearweek, weekday), relevance);
    }

    /// <summary>
    /// These single-year forms match the ones above but pass no DateRange.
    /// </summary>
    public static FullDateRecurrence CreateInstanceSingleYearByDay(int year, int yearday)
    {
      return new FullDateRecurrence(year, new DayWithinYear(yearday));
    }
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, int monthday)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, monthday));
    }
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, int monthweek, int weekday)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, monthweek, weekday));
    }    
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, int monthweek, DayOfWeek weekday)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, monthweek, weekday));
    }
    public static FullDateRecurrence CreateInstanceSingleYearByMonth(int year, int month, DayType dayType, int dayNum)
    {
      return new FullDateRecurrence(year, new MonthToDayWithinYear(month, dayType, dayNum));
    }
    public static FullDateRecurrence CreateInstanceSingleYearByWeek(int year, int yearweek, int weekday)
    {
      return new FullDateRecurrence(year, new WeekAndDayWithinYear(yearweek, weekday));
    }

    /// <summary>
    /// The EveryYear factories go through the constructor that uses YearSpecification.EveryYear, so
    /// only the within-year rule and the range limit the dates.
    /// </summary>
    public static FullDateRecurrence CreateInstanceEveryYear(WithinYear withinYearSpecification, DateRange relevance)
    {
      return new FullDateRecurrence(withinYearSpecification, relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByDay(YearDaySpecification yearDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(new DayWithinYear(yearDaySpecification), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(MonthSpecification monthSpecification, MonthDaySpecification monthDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(monthSpecification, monthDaySpecification), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(MonthSpecification monthSpecification, MonthWeekSpecification monthWeekSpecification, WeekDaySpecification weekDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(monthSpecification, monthWeekSpecification, weekDaySpecification), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByWeek(YearWeekSpecification yearWeekSpecification, WeekDaySpecification weekDaySpecification, DateRange relevance)
    {
      return new FullDateRecurrence(new WeekAndDayWithinYear(yearWeekSpecification, weekDaySpecification), relevance);
    }

    /// <summary>
    /// The EveryYear forms from here on pass no DateRange.
    /// </summary>
    public static FullDateRecurrence CreateInstanceEveryYear(WithinYear withinYearSpecification)
    {
      return new FullDateRecurrence(withinYearSpecification);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByDay(YearDaySpecification yearDaySpecification)
    {
      return new FullDateRecurrence(new DayWithinYear(yearDaySpecification));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(MonthSpecification monthSpecification, MonthDaySpecification monthDaySpecification)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(monthSpecification, monthDaySpecification));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(MonthSpecification monthSpecification, MonthWeekSpecification monthWeekSpecification, WeekDaySpecification weekDaySpecification)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(monthSpecification, monthWeekSpecification, weekDaySpecification));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByWeek(YearWeekSpecification yearWeekSpecification, WeekDaySpecification weekDaySpecification)
    {
      return new FullDateRecurrence(new WeekAndDayWithinYear(yearWeekSpecification, weekDaySpecification));
    }

    /// <summary>
    /// These integer forms match the specification-based EveryYear factories but build the
    /// specifications from plain numbers.
    /// </summary>
    public static FullDateRecurrence CreateInstanceEveryYearByDay(int yearday, DateRange relevance)
    {
      return new FullDateRecurrence(new DayWithinYear(yearday), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, int monthday, DateRange relevance)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, monthday), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, int monthweek, int weekday, DateRange relevance)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, monthweek, weekday), relevance);
    }    
    /// <summary>
    /// Like its neighbors this method is static, so it is called on the type.
    /// </summary>
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, int monthweek, DayOfWeek weekday, DateRange relevance)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, monthweek, weekday), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, DayType dayType, int dayNum, DateRange relevance)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, dayType, dayNum), relevance);
    }
    public static FullDateRecurrence CreateInstanceEveryYearByWeek(int yearweek, int weekday, DateRange relevance)
    {
      return new FullDateRecurrence(new WeekAndDayWithinYear(yearweek, weekday), relevance);
    }

    /// <summary>
    /// The last integer forms pass no DateRange.
    /// </summary>
    public static FullDateRecurrence CreateInstanceEveryYearByDay(int yearday)
    {
      return new FullDateRecurrence(new DayWithinYear(yearday));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, int monthday)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, monthday));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, int monthweek, int weekday)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, monthweek, weekday));
    }    
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, int monthweek, DayOfWeek weekday)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, monthweek, weekday));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByMonth(int month, DayType dayType, int dayNum)
    {
      return new FullDateRecurrence(new MonthToDayWithinYear(month, dayType, dayNum));
    }
    public static FullDateRecurrence CreateInstanceEveryYearByWeek(int yearweek, int weekday)
    {
      return new FullDateRecurrence(new WeekAndDayWithinYear(yearweek, weekday));
    }

    /// <summary>
    /// The same start goes to both levels so they count from the same date.
    /// </summary>
    public override DateTime Start
    {
      // Only the two rules are changed; Relevance stays as built, so GetNextDate still clamps to
      // the original range even when the new start falls outside it.
      set
      {
        // The year rule is updated first and the within-year rule second, mirroring the
        // constructor.
        YearSpecification.Start = value;
        WithinYear.Start = value;
      }
    }
    
    /// <summary>
    /// A date must lie in the relevance range, pass the year rule and pass the within-year rule.
    /// </summary>
    public override bool IsValidDate(DateTime date)
    {
      // The && operators stop at the first failure, so a date outside the range never reaches
      // either specification.
      return
        Relevance.IsInRange(date) &&
        YearSpecification.IsValidDate(date) &&
        WithinYear.IsValidDate(date);
    }

    /// <summary>
    /// After clamping, includeStart still applies as passed: when start is before the range and
    /// includeStart is false, a match falling exactly on From is skipped, because the base search
    /// then returns only dates later than From. The base search takes the next year step from
    /// newStart and walks within-year days that the year rule counts as the same year, returning
    /// the first one that passes the includeStart test.
    /// </summary>
    public override DateTime GetNextDate(DateTime start, bool includeStart)
    {
      // A start before the range moves up to From, so the first day of the range can itself be
      // returned.
      DateTime newStart = Relevance.MoveToWithinRange(start);
      // A start after the range leaves nothing to find.
      if (newStart == DateTime.MinValue)
        return DateTime.MinValue;
      else
        return DateRecurrence.GetNextDate(newStart, includeStart, WithinYear, YearSpecification);
    }

    /// <summary>
    /// This is not used anywhere in this part of the class.
    /// </summary>
    protected static int YearsToSearch = 10;
    
    /// <summary>
    /// The text is built from the three parts only and adds no state of its own.
    /// </summary>
    public override string ToString()
    {
      // The output has the form "year rule, within-year rule - range", using each part's own
      // ToString.
      return YearSpecification.ToString() + ", " + WithinYear.ToString() + " - " + Relevance.ToString();
    }
  }
}
