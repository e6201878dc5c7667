using System.ComponentModel;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// Five boxes for the 1st to 5th week of a month, matching the activeWeeks arrays of the
	/// occurrences.
	/// </summary>
	public class WeeksOfMonthCheckboxList : CheckboxList
	{
		protected override int ItemCount
		{
			get { return 5; }
		}

		protected override string GetItemName( int index, bool longName )
		{
			return longName ? OrdinalNumber.Format( index + 1 ) + " week" : OrdinalNumber.Format( index + 1 );
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool[] AllowCheckWeeks
		{
			get { return AllowCheckItems; }
			set { AllowCheckItems = value; }
		}
	}
}
