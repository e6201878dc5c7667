using WelmeVio.Globalization;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// Twelve boxes, January first, matching the activeMonths arrays of the occurrences.
	/// </summary>
	public class MonthsOfYearCheckboxList : CheckboxList
	{
		protected override int ItemCount
		{
			get { return 12; }
		}

		protected override string GetItemName( int index, bool longName )
		{
			return longName ? MonthsOfYear.Long.Get( index ) : MonthsOfYear.Short.Get( index );
		}
	}
}
