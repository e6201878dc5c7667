/*
 * Holds archive-day options: a monthly, a quarterly and a yearly entry, each an enable flag plus a
 * nested SchOptIndividualArchiveDay, together with a collection of backup times. The default
 * constructor enables all three and seeds one default time, while the deserialization constructor
 * assigns nothing itself.
 */
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes
{
  [Serializable]
  [ClassSetting(ClassSectionType.Independent)]
  public class SchOptArchiveDay2 : SettingsBase
  {
    [Setting]
    public bool HasMonthly;
    [Setting]
    public SchOptIndividualArchiveDay Monthly;
    [Setting]
    public bool HasYearly;
    [Setting]
    public SchOptIndividualArchiveDay Yearly;
    [Setting]
    public bool HasQuarterly;
    [Setting]
    public SchOptIndividualArchiveDay Quarterly;
    [Setting]
    private SortedTimeSpans backupTimes;

    public virtual TimeSpan BackupTime
    {
      get
      {
        // Returns the first stored time, or TimeSpan.Zero when none are stored.
        TimeSpan[] sortedTimes = backupTimes.ToArray();
        if (sortedTimes.Length > 0)
          return sortedTimes[0];
        return new TimeSpan();
      }
      set
      {
        // Replaces the whole collection with this one time, so a store holding 09:00 and 18:00 is
        // left with only 12:00 after setting 12:00.
        backupTimes = new SortedTimeSpans(new TimeSpan[1]
        {
          value
        });
      }
    }

    public TimeSpan[] BackupTimes
    {
      get
      {
        return backupTimes.ToArray();
      }
    }

    public SchOptArchiveDay2()
    {
      backupTimes = new SortedTimeSpans(new TimeSpan[1]
      {
        SchOptDailySchedule.DEFAULT_BACKUP_TIME
      });
      HasQuarterly = true;
      HasMonthly = true;
      HasYearly = true;
      Monthly = new SchOptIndividualArchiveDay();
      Quarterly = new SchOptIndividualArchiveDay();
      Yearly = new SchOptIndividualArchiveDay();
    }

    public SchOptArchiveDay2(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Monthly, Quarterly and Yearly each get their own instance of this type, so changing one
    /// leaves the others as they were.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Independent)]
    public class SchOptIndividualArchiveDay : SettingsBase
    {
      [Setting]
      public ArchiveDayEnum ArchiveDay;
      [Setting]
      public DayOfWeek ArchiveDayOfWeek;
      [Setting]
      public int DayOfMonth;
      [Setting]
      public int LastDayOfMonth;
      [Setting]
      public int MonthOfYear;
      [Setting]
      public int MonthOfQuarter;

      /// <summary>
      /// A new entry starts with ArchiveDayEnum.Day, day of month 1, Monday, and month 1 of both
      /// year and quarter; LastDayOfMonth also starts at 1.
      /// </summary>
      public SchOptIndividualArchiveDay()
      {
        ArchiveDay = ArchiveDayEnum.Day;
        DayOfMonth = 1;
        LastDayOfMonth = 1;
        ArchiveDayOfWeek = DayOfWeek.Monday;
        MonthOfYear = 1;
        MonthOfQuarter = 1;
      }

      public SchOptIndividualArchiveDay(SerializationInfo info, StreamingContext context)
        : base(info, context)
      {
      }
    }
  }
}
