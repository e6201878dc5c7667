/*
 * Weekly options held as two seven-entry weekday arrays, a first week and a second week, each
 * length-checked on assignment; Scheduled is true when either week has any day ticked.
 */
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes
{
  [Serializable]
  [ClassSetting(ClassSectionType.Independent)]
  public class SchOptWeeklySchedule : SettingsBase
  {
    /// <summary>
    /// Both arrays start all false, so a new instance is not scheduled.
    /// </summary>
    [Setting]
    private bool[] weekdays = new bool[7];
    [Setting]
    private bool[] second_weekdays = new bool[7];

    public bool[] Weekdays
    {
      get
      {
        return weekdays;
      }
      set
      {
        // A null array fails on value.Length with NullReferenceException.
        if (value.Length != 7)
          throw new ArgumentException("The Weekly.Weekdays array must have a length of 7");
        weekdays = value;
      }
    }

    public bool[] SecondWeekdays
    {
      get
      {
        return second_weekdays;
      }
      set
      {
        if (value.Length != 7)
          throw new ArgumentException("The Weekly.SecondWeekdays array must have a length of 7");
        second_weekdays = value;
      }
    }

    public bool Scheduled
    {
      get
      {
        // Example: with no first-week days and the fourth second-week entry ticked, this count is
        // 0, so the result falls to the second-week count of 1 and is true.
        if (FirstWeekActiveDays <= 0)
          return SecondWeekActiveDays > 0;
        return true;
      }
    }

    public int FirstWeekActiveDays
    {
      get
      {
        return Weekdays.Where(i => i).Count();
      }
    }

    public int SecondWeekActiveDays
    {
      get
      {
        return SecondWeekdays.Where(i => i).Count();
      }
    }

    public SchOptWeeklySchedule()
    {
    }

    public SchOptWeeklySchedule(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
