/*
 * Describes one continuous span from a start DateTime to a later end DateTime. It reports which
 * calendar days the span touches and, for each such day, the single time interval it covers. An
 * end at exactly midnight counts as ending with the previous day.
 */
using System;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.Scheduling.Periods
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class SinglePeriod : Period
	{
		[Setting]
		private DateTime start;
		[Setting]
		private DateTime end;

		/// <summary>
		/// End must be strictly later than start, and an equal or earlier end throws
		/// ArgumentException.
		/// </summary>
		public SinglePeriod(DateTime start, DateTime end)
		{
			if (end > start)
			{
				this.start = start;
				this.end = end;
			}
			else
			{
				throw new ArgumentException("The end time must be greater than the start time");
			}
		}

		public SinglePeriod(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override bool IsDateOnly
		{
			get { return false; }
		}

		public override bool IsValidDate(DateTime date)
		{
			// Starting at 08:00 on day 1, an end at 00:00 on day 3 makes days 1 and 2 valid, while
			// an end at 10:00 on day 3 also makes day 3 valid.
			if (end.TimeOfDay == TimeSpan.Zero)
			{
				return (date.Date >= start.Date) && (date.Date <= end.Date.AddDays(-1));
			}
			else
			{
				return (date.Date >= start.Date) && (date.Date <= end.Date);
			}

		}

		/// <summary>
		/// The parameter hides the start field. Only the following day is tested, so a day more
		/// than one day before the span gives DateTime.MinValue.
		/// </summary>
		public override DateTime GetNextDate(DateTime start)
		{
			if (IsValidDate(start.AddDays(1)))
			{
				return start.AddDays(1);
			}
			else
			{
				return DateTime.MinValue;
			}
		}

		public override TimeInterval[] GetTimeIntervals(DateTime date)
		{
			date = date.Date;

			if (!IsValidDate(date))
			{
				return new TimeInterval[0];
			}
			else
			{
				TimeSpan startTime;
				// With the span from 08:00 on day 1 to 00:00 on day 3, day 1 gives 08:00 to
				// AfterDayEnd, and day 2 gives BeforeDayStart to DayEnd.
				if (date == start.Date)
				{
					startTime = start.TimeOfDay;
				}
				else
				{
					startTime = TimeInterval.BeforeDayStart;
				}

				TimeSpan endTime;
				if (date == end.Date)
				{
					endTime = end.TimeOfDay;
				}
				else if ((end.TimeOfDay == TimeSpan.Zero) && (date.AddDays(1) == end.Date))
				{
					endTime = TimeInterval.DayEnd;
				}
				else
				{
					endTime = TimeInterval.AfterDayEnd;
				}

				return new TimeInterval[] { new TimeInterval(startTime, endTime) };
			}
		}

		public override string ToString()
		{
			return string.Format("Single period: {0} - {1}", start, end);
		}
	}
}
