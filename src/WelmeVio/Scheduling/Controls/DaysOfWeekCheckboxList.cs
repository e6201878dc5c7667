using System.ComponentModel;
using WelmeVio.Globalization;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// Seven boxes, Sunday first, matching the activeDays arrays of the occurrences.
	/// </summary>
	public class DaysOfWeekCheckboxList : CheckboxList
	{
		protected override int ItemCount
		{
			get { return 7; }
		}

		protected override string GetItemName( int index, bool longName )
		{
			return longName ? DaysOfWeek.Long.Get( index ) : DaysOfWeek.Short.Get( index );
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool[] AllowCheckDays
		{
			get { return AllowCheckItems; }
			set { AllowCheckItems = value; }
		}
	}
}
