/*
 * Abstract base for date recurrences, with two shared search helpers that subclasses call from
 * GetNextDate. One helper walks a single sequence of dates. The other nests a lower-level sequence
 * inside each step of a higher-level one, such as a day inside a month. In both, DateTime.MinValue
 * means no further date.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible
{  
  /// <summary>
  /// Summary description for DateRecurrence.
  /// </summary>
  [Serializable]
  public abstract class DateRecurrence : IGetNextDate
  {
    public abstract DateTime Start
    {
      set;
    }

    /// <summary>
    /// For each higher-level date, walks the lower-level dates that begin there while AreEqual
    /// still places them in the same higher-level unit, and returns the first one after start, or
    /// equal to it when includeStart is set.
    /// </summary>
    protected static DateTime GetNextDate(DateTime start, bool includeStart, IGetNextDate lowerLevel, IGetNextDateEquals higherLevel)
    {
      DateTime to = higherLevel.GetNextDate(start, true);
      while (to != DateTime.MinValue)
      {
        DateTime from = lowerLevel.GetNextDate(to, true);
        // This loop ends once the lower level runs out or moves into another higher-level unit.
        while (from != DateTime.MinValue && higherLevel.AreEqual(to, from))
        {
          if (includeStart && from == start)
            return from;
          else if (from > start)
            return from;
          from = lowerLevel.GetNextDate(from, false);
        }
        // The outer search carries on from the last lower-level date tried, so the next
        // higher-level step starts at that date and may still include it.
        if (from != DateTime.MinValue)
          to = higherLevel.GetNextDate(from, true);
        else
          to = higherLevel.GetNextDate(to, false);
      }

      return DateTime.MinValue;
    }

    /// <summary>
    /// Steps through level's dates until one is later than start, or equal to it when includeStart
    /// is set.
    /// </summary>
    protected static DateTime GetNextDate(DateTime start, bool includeStart, IGetNextDate level)
    {
      DateTime current = level.GetNextDate(start, true);
      while (current != DateTime.MinValue)
      {
        if (includeStart && current == start)
          return current;
        else if (current > start)
          return current;
        current = level.GetNextDate(current, false);
      }

      return DateTime.MinValue;
    }

    public abstract bool IsValidDate(DateTime date);

    public abstract DateTime GetNextDate(DateTime start, bool includeStart);

    protected DateRecurrence()
    {
    }
  }
}
