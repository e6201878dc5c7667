using System;
using WelmeVio.Scheduling.Occurrences.Simple;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{  
  /// <summary>
  /// Summary description for WeekBasedCycleRotatingOccurrenceWithTime.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.NoSection)]
  public class WeekBasedCycleRotatingOccurrenceWithTime : Occurrences.Simple.WeekBasedBase
  {
    #region Variables  
    
    [Setting] private DateTime  startDate;
    [Setting] private OccurrenceTimes times;
    [Setting] private int              cycleWeeks;
    [Setting] private int              offset;
    [Setting] private DayOfWeek        rotateDay;

    #endregion
    
    #region Properties    
   
    protected DateTime StartDate { get { return startDate; } set { startDate = value; } }
    protected OccurrenceTimes Times { get { return times; } set { times = value; } }
    protected int CycleWeeks { get { return cycleWeeks; } set { cycleWeeks = value; } }
    protected int Offset { get { return offset; } set { offset = value; } }
    protected DayOfWeek RotateDay { get { return rotateDay; } set { rotateDay = value; } }
    #endregion
    
    #region Constructors    
    
    /// <summary>
    /// Each week belongs to a cycle of cycleWeeks weeks and counts only when its position in that
    /// cycle equals offset; a cycleWeeks of 0 turns the cycle check off, so every active day
    /// counts.
    /// </summary>
    public WeekBasedCycleRotatingOccurrenceWithTime(bool[] activeDays, DateTime startDate, int cycleWeeks, int offset, TimeSpan[] times, DayOfWeek rotateDay): base(activeDays)
    {      
      this.Times       = new OccurrenceTimes(times);
      // Dropping the time keeps the start-date comparison in IsValidDate working on whole days, so
      // a start time later than midnight cannot exclude its own first day.
      this.StartDate   = startDate.Date; //set to just date, don't keep time.      
      this.CycleWeeks  = cycleWeeks;      
      this.Offset      = offset;      
      this.RotateDay   = rotateDay;
    }
    
    public WeekBasedCycleRotatingOccurrenceWithTime(SerializationInfo info, StreamingContext context) : base(info, context) {}    
    
    #endregion
        
    #region Methods    
    
    public override bool IsValidTime(DateTime date, TimeSpan time)
    {
      if(times.IsValidTime(time))
        return IsValidDate(date);
      else
        return false;
    }
    
    public override bool IsDateOnly { get { return false; } }
    
    public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
    {
      if(IsValidDate(date))
        return times.GetNextTime(start);      
      else
        return TimeSpan.MinValue;
    }
    
    public override DateTime GetNextDate(DateTime start)
    {
      DateTime currentDate;
      if (NumActiveDaysInWeek == 0)
        return DateTime.MinValue;

      // The search begins on the day after start, so start itself is never returned; the loop ends
      // only because NumActiveDaysInWeek is above zero, which means some later day passes the
      // day-of-week check.
      currentDate = start.AddDays(1).Date;      
      while(!IsValidDate(currentDate))
        currentDate = currentDate.AddDays(1);

      return currentDate;
    }
    
    public override bool IsValidDate(DateTime date)
    {
      //Take care of simple case: If it isn't one of the days we're configured for, no point in continuing.
      if(!activeDays[(int)date.DayOfWeek])
        return false;
      
      //Simple case: If this date is smaller than the startDate it can't be valid.
      if(date.Date < startDate.Date)
        return false;

      //Take care of the simple case of cycleWeeks == 0, which means just return that it's a valid date.
      if (CycleWeeks == 0)
        return true;
      
      //Now the route is a bit complex, we have to answer this question:
      //Working under the assumption that the cycle starts on the same day as the startDate, we
      //hope to find out:
      //(a) is this week's rotateDay a valid [RotateDay;RotateDay+6] weekperiod?, and
      //(b) is this week properly positioned in the cycle as defined by the startDate.
      //If both (a) and (b) are true, we have ourselves a valid date.
      DateTime cycleStartDay;
      DateTime dateRotateDay;
      TimeSpan difference;
      int weekDifference;
      int realCycle;

      // Stepping back to the Sunday of the start week throws when that Sunday would fall before
      // DateTime.MinValue.
      try
      {
        cycleStartDay = StartDate; // the day that is considered start of the cycle.
        //W/O casting the DayOfWeek to an int, the subtraction doesn't work properly!
        cycleStartDay = cycleStartDay.AddDays(-(int)StartDate.DayOfWeek);
      }
      catch
      {
        // The fallback anchors the cycle to a Sunday near DateTime.MinValue instead.
        cycleStartDay = DateTime.MinValue;
        cycleStartDay = cycleStartDay.AddDays(6);
      }
      

      //Now check: is the rotateDay we're checking for in the cycle?
      //Well, it is if and only if it is identical to the cycleStartDay plus a modulo of CycleWeeks * 7 days.
      
      if ((int)StartDate.DayOfWeek < (int)RotateDay )
      {
        // The week is keyed by its rotate day. For example, with RotateDay = Wednesday (3) and a
        // start date on a Monday (1), 7 - 3 = 4 days are added to date.
        dateRotateDay = date.AddDays(7 - (int)RotateDay);
      }
      else
      {
        dateRotateDay = date.AddDays(-(int)RotateDay);
      }
      // The week count divides whole days by 7; C# truncates toward zero, so a negative difference
      // gives a negative weekDifference and a negative modulo.
      difference = (dateRotateDay - cycleStartDay);  
      weekDifference = difference.Days / 7;
      // For example, 20 weeks after the anchor with CycleWeeks = 3 gives 20 % 3 = 2, which must
      // equal Offset for the date to match.
      realCycle = weekDifference % CycleWeeks;
      
      if (realCycle == Offset)
        return true;
      else
        return false;
    }
    
    public override bool ShouldSendMediaChangeNotification(DateTime datetime)
    {
      DateTime logicalDay;
      
      if (NumActiveDaysInWeek == 0)//safety catch for zero length array.
        return false;

      // The clock time is shifted back by the logical-day offset, so a time before 06:00 counts as
      // belonging to the previous calendar day.
      logicalDay = datetime.Subtract(ScheduleGenerator.DefaultLogicalDayShift);

      return logicalDay.DayOfWeek == RotateDay;
    }
      
    #endregion

  }
  
}
