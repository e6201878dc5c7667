using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace WelmeVio.Scheduling
{
  /// <summary>
  /// Summary description for TimeInterval.
  /// </summary>
  [Serializable]
  public class TimeInterval: IComparable
  {
    #region Variables    
    private TimeSpan start;
    private TimeSpan end;
    //These may be used to see whether or not the time starts/ends at the end or beginning of the day.
    public static TimeSpan DayEnd = new TimeSpan(1, 0, 0, 0); //interval goes till midnight
    public static TimeSpan DayStart = new TimeSpan(0); //interval starts at midnight
    /// <summary>
    /// BeforeDayStart and AfterDayEnd lie outside the range that ContainsTime accepts; here they
    /// only change how ToString writes an end.
    /// </summary>
    public static TimeSpan BeforeDayStart = new TimeSpan(-1, 0, 0, 0);
    public static TimeSpan AfterDayEnd = new TimeSpan(2, 0, 0, 0);
    #endregion
    
    #region Constructors    
    protected TimeInterval(){}
    
    /// <summary>
    /// Nothing is checked here, so a negative start or an end before start is stored as passed in.
    /// </summary>
    public TimeInterval(TimeSpan start, TimeSpan end)
    {
      //Start may be after the end of the day. Indicates the time range goes till after midnight
      //End may be greater than the length of a day. Indicates the time range goes till after midnight
      //End must be larger than start, unless both start and end are equal. Indicates a single time.
      this.start = start;
      this.end = end;
    }
    #endregion
    
    #region Properties
    public TimeSpan Duration { get { return (end - start);    } }    
    public bool IsWholeDay   { get { return (StartsAtStartOfDay && EndsAtEndOfDay); } }
    public bool StartsAtStartOfDay { get { return this.start == DayStart;      } }
    public bool EndsAtEndOfDay     { get { return this.end == DayEnd; } }
    #endregion
    
    #region Methods
    public bool ContainsTime(TimeSpan time)
    {
      // DayEnd itself is accepted, so 24:00 passes this check, but it matches only an interval
      // whose end lies beyond 24:00 or a single time at 24:00.
      if (time < DayStart || time > DayEnd)
        throw new ArgumentException("The time is invalid: either negative, or greater than 24 hours"); 
    
      // When start equals end the interval is a single point, which would otherwise be empty under
      // the half-open test below.
      if(start == end)              // single time
        return time == start;  
      else                          // only contains those times between start and end (not including end)
        return (time >= start && time < end);           
    }
    
    /// <summary>
    /// Intervals are ordered by start time, and by end time when the starts are equal.
    /// </summary>
    public int CompareTo(object obj)
    {
      TimeInterval other = obj as TimeInterval;      
      if(other == null)
        throw new ArgumentException("Cannot compare a TimeInterval to another object");      
      
      //First, try comparing the start times.
      if(start != other.start)
        return start.CompareTo(other.start);
      
      //If the start times are equal, try comparing the end times
      if(end != other.end)
        return end.CompareTo(other.end);
      
      //both the start and end times are equal apparently, so return 0:
      //equal time intervals.
      return 0;
    }
    
    //Intervals overlap if this.start lays within the range of other, or if other.start
    //lays within the range of this
    public bool Overlaps(TimeInterval interval)
    {
      // Ends are exclusive, so intervals that only touch, such as 01:00-02:00 and 02:00-03:00, do
      // not overlap and cannot be added together.
      return ((interval.start >= start && interval.start < end) || (start >= interval.start && start < interval.end));
    }
    
    //Note: following static methods are used to combine some TimeInterval objects
    public static TimeInterval operator +(TimeInterval x, TimeInterval y)
    {
      TimeSpan startTime, endTime;
      if(!x.Overlaps(y))
        throw new ArgumentException("The two TimeIntervals must overlap to add them together");
      
      //startTime = the earlier time
      if(x.start < y.start)
        startTime = x.start;
      else
        startTime = y.start;
      
      //endTime = the later time
      if(x.end > y.end)
        endTime = x.end;
      else
        endTime = y.end;
      
      return new TimeInterval(startTime, endTime);
    }
    
    /// <summary>
    /// An argument that is not a TimeInterval makes CompareTo throw, so this operator throws too.
    /// </summary>
    public static bool operator <(TimeInterval x, TimeInterval y)
    {
      return x.CompareTo(y) < 0;
    }
    
    public static bool operator >(TimeInterval x, TimeInterval y)
    {
      return x.CompareTo(y) > 0;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      if (start == BeforeDayStart)
        sb.Append("Before day start");
      else
        sb.Append(start.ToString());
      
      sb.Append(" - ");

      if(end == AfterDayEnd)
        sb.Append("After day end");
      else if(end == DayEnd)
        sb.Append("End of day");
      else
        sb.Append(end.ToString());

      return sb.ToString();
    }
    #endregion
  }  
}
