using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// A drop-down list of the three months of a quarter; MonthOfQuarter is the chosen one, 1 for
	/// the first.
	/// </summary>
	public class QuarterCombobox : ComboBox
	{
		public QuarterCombobox()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			for ( int i = 1; i <= 3; i++ )
				Items.Add( OrdinalNumber.Format( i ) + " month of the quarter" );
			SelectedIndex = 0;
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int MonthOfQuarter
		{
			get { return SelectedIndex + 1; }
			set { SelectedIndex = value - 1; }
		}
	}
}
