using System;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.Scheduling.Flexible
{  
  /// <summary>
  /// Summary description for DateRange.
  /// </summary>
  [Serializable]
  public class DateRange
  {    
    [StaticSetting] public static DateTime MinDate;
    public readonly DateTime From;
    public readonly DateTime To;      
    
    //Localizable reference strings:    
    [LocalizedSetting] private static string lsStarting = "starting";
    [LocalizedSetting] private static string lsEnding   = "ending";
    
    #region methods
    static DateRange()
    {
      // MinDate is set before StaticSettings.Load, so a loaded setting can replace this default.
      MinDate = new DateTime(1900, 1, 1);
      StaticSettings.Load(typeof(DateRange));
    }  
    
    public DateRange(DateTime from, DateTime to)
    {
      // A from on or before MinDate is clamped to MinDate; the check uses the raw from while the
      // stored value drops the time.
      if (from > MinDate)
        From = from.Date;
      else
        From = MinDate;

      // This compares with the raw from and not the clamped From, so a to that is not later than
      // from collapses the range to a single day.
      if (to > from)
        To = to.Date;
      else
        To = From;

    }

    public bool IsInRange(DateTime date)
    {
      // date is compared with its time of day, while To is extended to cover all of its last day.
      if (date >= From)
      {
        // Any To in the year of DateTime.MaxValue counts as unbounded, because adding a day to
        // MaxValue would throw.
        if (To.Year != DateTime.MaxValue.Date.Year)
          return date < To.AddDays(1);
        else
          return true;
      }
      else
        return false;
    }
    
    //Returns the first day in the date range if the given start date lies before the range. Otherwise, returns
    //the given start date itself if it is within the range. If the given start date lies after the end date
    //of the range, DateTime.MinValue will be returned.
    public DateTime MoveToWithinRange(DateTime start)
    {
      // Inside the range the time of day is dropped; before the range the answer is From; after it
      // the answer is DateTime.MinValue.
      if(IsInRange(start))
        return start.Date;
      else if(start < From)
        return From;
      else
        return DateTime.MinValue;
    }  
    
    public override string ToString()
    {    
      return
        lsStarting + " " + From.ToString(DateTimeFormats.Formats.ShortDateOnly) + ", " +
        lsEnding + " " + To.ToString(DateTimeFormats.Formats.ShortDateOnly);
    }
    #endregion
  }
}
