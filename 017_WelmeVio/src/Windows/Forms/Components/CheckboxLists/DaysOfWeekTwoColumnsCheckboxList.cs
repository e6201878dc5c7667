namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// The days of the week in two columns of four and three.
	/// </summary>
	public class DaysOfWeekTwoColumnsCheckboxList : DaysOfWeekCheckboxList
	{
		public DaysOfWeekTwoColumnsCheckboxList()
		{
			SetRowsCalculateColumns(4);
		}
	}
}
