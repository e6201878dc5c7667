namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// The seven days laid out in two columns.
	/// </summary>
	public class DaysOfWeekTwoColumnsCheckboxList : DaysOfWeekCheckboxList
	{
		public DaysOfWeekTwoColumnsCheckboxList()
		{
			SetRowsCalculateColumns( 4 );
		}
	}
}
