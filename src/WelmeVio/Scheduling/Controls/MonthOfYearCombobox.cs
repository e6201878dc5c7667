using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// A drop-down list of the twelve months; MonthOfYear is the chosen month, 1 for January.
	/// </summary>
	public class MonthOfYearCombobox : ComboBox
	{
		public MonthOfYearCombobox()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			for ( int i = 0; i < 12; i++ )
				Items.Add( MonthsOfYear.Long.Get( i ) );
			SelectedIndex = 0;
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int MonthOfYear
		{
			get { return SelectedIndex + 1; }
			set { SelectedIndex = value - 1; }
		}
	}
}
