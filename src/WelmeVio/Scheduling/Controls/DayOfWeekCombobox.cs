using System;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// A drop-down list of the days of the week; VisibleDays (Sunday first) chooses which days it
	/// offers.
	/// </summary>
	public class DayOfWeekCombobox : ComboBox
	{
		private bool[] visibleDays = new bool[] { true, true, true, true, true, true, true };

		public DayOfWeekCombobox()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			FillItems();
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool[] VisibleDays
		{
			get { return visibleDays; }
			set
			{
				if ( value.Length != 7 )
					throw new ArgumentException( "The VisibleDays array must have a length of 7" );
				DayOfWeek? selected = SelectedItem == null ? (DayOfWeek?)null : ( (DayItem)SelectedItem ).Day;
				visibleDays = value;
				FillItems();
				if ( selected.HasValue )
					Value = selected.Value;
			}
		}

		/// <summary>
		/// The chosen day; setting a day the list does not offer leaves nothing chosen.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public DayOfWeek Value
		{
			get { return SelectedItem == null ? DayOfWeek.Sunday : ( (DayItem)SelectedItem ).Day; }
			set
			{
				SelectedIndex = -1;
				for ( int i = 0; i < Items.Count; i++ )
				{
					if ( ( (DayItem)Items[i] ).Day == value )
						SelectedIndex = i;
				}
			}
		}

		private void FillItems()
		{
			Items.Clear();
			for ( int i = 0; i < 7; i++ )
			{
				if ( visibleDays[i] )
					Items.Add( new DayItem( (DayOfWeek)i ) );
			}
		}

		private class DayItem
		{
			public readonly DayOfWeek Day;

			public DayItem( DayOfWeek day )
			{
				Day = day;
			}

			public override string ToString()
			{
				return DaysOfWeek.Long.Get( Day );
			}
		}
	}
}
