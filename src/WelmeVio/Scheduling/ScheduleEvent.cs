using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Collections;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{  
  /// <summary>
  /// Summary description for event.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.NoSection)]
  public abstract class ScheduleEvent: SettingsBase
  {
    #region Variables    
    #endregion
    
    #region Properties    
    
    //This property is true only for events that are at most valid whole days, i.e. no times.      
    public abstract bool IsDateOnly {get;}
    
    #endregion
    
    #region Constructors    
    
    protected ScheduleEvent() : base(){}
    public ScheduleEvent(SerializationInfo info, StreamingContext context):base (info, context){}               
    
    #endregion
    
    #region Methods    
    
    //This method returns true if there is any occurrence on the given date. Derived classes need to implement that.
    public abstract bool IsValidDate(DateTime date);
    //return the date of the next IsValidDate.
    public abstract DateTime GetNextDate(DateTime start);

    /// <summary>
    /// Both ends of the range are included. from is tested as given, with its time of day, while
    /// later dates come from GetNextDate and are whole days.
    /// </summary>
    public DateTime[] GetDates(DateTime from, DateTime to)
    {
      DateTime current;
      ArrayList dates;
      
      to = to.Date; // .Date: just a year-month-day, no hour-min-sec.
      current = from.Date;
      dates = new ArrayList();
      // from is checked separately because GetNextDate always moves past the day it is given.
      if(IsValidDate(from))
        dates.Add(from);
      
      while(true)
      {
        current = GetNextDate(current);
        // GetNextDate returns DateTime.MinValue when nothing comes next, which stops the loop.
        if(current == DateTime.MinValue || current > to)
          break;
        dates.Add(current);
      }
      
      return (DateTime[])dates.ToArray(typeof(DateTime));
    }
    
    #endregion    
  }  
}
