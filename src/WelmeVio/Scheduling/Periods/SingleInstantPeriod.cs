/*
 * Period that holds one moment: it matches only that moment's calendar day and yields a single
 * zero-length time interval at its time of day.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Periods
{
	[ClassSetting(ClassSectionType.NoSection)]
  [Serializable()]
	public class SingleInstantPeriod : Period
	{
		[Setting()]
		private DateTime instance;

		public SingleInstantPeriod(DateTime instance)
		{
			this.instance = instance;
		}

		/// <summary>
		/// The body assigns nothing, so instance holds only what the base constructor sets.
		/// </summary>
		public SingleInstantPeriod(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override TimeInterval[] GetTimeIntervals(DateTime date)
		{
			// Only calendar days are compared, so a date at any time on the instance's day
			// matches.
			if (date.Date == this.instance.Date)
				return new TimeInterval[] { new TimeInterval(this.instance.TimeOfDay, this.instance.TimeOfDay) };
			else
				return new TimeInterval[0];
		}

		public override bool IsDateOnly
		{
			get
			{
				return false;
			}
		}

		public override bool IsValidDate(DateTime date)
		{
			return date.Date == this.instance.Date;
		}

		public override DateTime GetNextDate(DateTime start)
		{
			// Only a start on an earlier day yields the instance's midnight; a start on the same
			// day or later yields MinValue.
			if (start.Date < this.instance.Date)
				return this.instance.Date;
			return DateTime.MinValue;
		}

		public override string ToString()
		{
			return "Single instant period at " + instance.ToString();
		}
	}
}
