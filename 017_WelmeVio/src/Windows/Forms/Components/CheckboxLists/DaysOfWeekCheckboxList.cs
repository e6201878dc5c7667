using System;
using System.Globalization;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// The seven days of the week. Value is indexed by DayOfWeek (Sunday first), as the schedules
	/// keep their active days; the boxes are shown from the culture's first day of the week.
	/// </summary>
	public class DaysOfWeekCheckboxList : CheckboxList
	{
		public DaysOfWeekCheckboxList()
			: base(7)
		{
		}

		/// <summary>
		/// One flag per day, indexed by DayOfWeek: whether the user may tick it.
		/// </summary>
		public bool[] AllowCheckDays
		{
			get { return AllowCheckItems; }
			set { AllowCheckItems = value; }
		}

		protected override string GetItemName(int index, bool longName)
		{
			DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
			return longName ? format.DayNames[index] : format.AbbreviatedDayNames[index];
		}

		protected override int ItemAtPosition(int position)
		{
			return ((int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + position) % 7;
		}
	}
}
