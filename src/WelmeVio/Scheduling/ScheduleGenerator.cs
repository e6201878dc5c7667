/*
 * Static helpers that build boolean masks for schedules. Weekday arrays have seven entries indexed
 * by DayOfWeek, and month arrays have twelve entries. A default logical-day shift of six hours is
 * also provided. Each mask property builds a new array, so callers can change the result without
 * affecting other callers.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{  
  [Serializable]
  public class ScheduleGenerator
  {
    //Note: Logical day is the 24-hour period that wraps around midnight, e.g. 11 pm-11 pm, or 3pm - 3pm, or 6 am - 6 am
    
    public ScheduleGenerator(){}

    public static readonly TimeSpan DefaultLogicalDayShift  = new TimeSpan(6, 0, 0);
   
    //Remember that DateTime uses Sunday as day #0 (DateTime.Today.DayOfWeek), and
    //months are numbered 1 (January) until 12 (December) (DateTime.Today.Month)
    
    public static bool[] SingleDay(DayOfWeek day)            { return SingleDay((int)day); }
    /// <summary>
    /// day % 7 wraps values past 6, so 9 gives index 2 (Tuesday).
    /// </summary>
    public static bool[] SingleDay(int day)                  { bool[] output = new bool[7]; output[day % 7] = true; return output; }

    public static bool[] DayShift(bool[] activeDays, int numOfDays)
    {
      // C# % keeps the sign, so a negative shift is brought into 0..6: -1 becomes 6, and 9 becomes
      // 2.
      numOfDays %= 7;
      if(numOfDays < 0)
        numOfDays += 7;
      bool[] output = new bool[7];
      // Moves each flag forward by numOfDays. With a shift of 1, Sunday's flag lands on Monday and
      // Saturday's wraps to Sunday. activeDays needs at least seven entries.
      for(int i = 0; i < 7; ++i)        
        output[(i + numOfDays) % 7] = activeDays[i];
      return output;          
    }
    
    public static bool[] WeekDays           { get { return new bool[]{false, true, true, true, true, true, false};} }
    public static bool[] WeekEnds           { get { return new bool[]{true, false, false, false, false, false, true};} }
    public static bool[] AllDays            { get { return new bool[]{true, true, true, true, true, true, true};}}    
    /// <summary>
    /// Index 0 is January, so the true entries are January, April, July and October.
    /// </summary>
    public static bool[] QuarterMonths      { get { return new bool[]{true, false, false, true, false, false, true, false, false, true, false, false}; }}
    public static bool[] NonQuarterMonths   { get { return new bool[]{false, true, true, false, true, true, false, true, true, false, true, true};}}    
    public static bool[] AllMonths          { get { return new bool[]{true,true,true,true,true,true,true,true,true,true,true,true};} }    
    public static bool[] AllWeeksOfMonth    { get { return new bool[]{true, true, true, true, true};} }
  }
}
