/*
 * Abstract schedule event whose occurrences on a valid date are time-of-day intervals.
 * ContainsDateTime first checks the date, then tests the time of day against each interval from
 * GetTimeIntervals.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{
  /// <summary>
  /// Summary description for Period.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.NoSection)]
  public abstract class Period :ScheduleEvent
  {
    public abstract TimeInterval[] GetTimeIntervals(DateTime date); // gets the time ranges [01:00 PM to 02:00 PM] for the given date.

    protected Period() : base() { }
    public Period(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) {}   
    
    #region Methods    
    
    public bool ContainsDateTime(DateTime date)
    {
      if (IsValidDate(date))
      {
        TimeInterval []intervals = GetTimeIntervals(date);
        foreach(TimeInterval interval in intervals)
          if(interval.ContainsTime(date.TimeOfDay))
            return true;
      }      
      
      // Also reached when the date is valid but no interval covers the time, including when the
      // array is empty.
      return false;
    }
    
    #endregion
  }
}
