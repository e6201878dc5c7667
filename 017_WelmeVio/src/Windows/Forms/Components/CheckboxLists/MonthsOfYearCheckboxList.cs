using System.Globalization;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// The twelve months, January first; Value is indexed by month number less one.
	/// </summary>
	public class MonthsOfYearCheckboxList : CheckboxList
	{
		public MonthsOfYearCheckboxList()
			: base(12)
		{
		}

		protected override string GetItemName(int index, bool longName)
		{
			DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
			return longName ? format.MonthNames[index] : format.AbbreviatedMonthNames[index];
		}
	}
}
