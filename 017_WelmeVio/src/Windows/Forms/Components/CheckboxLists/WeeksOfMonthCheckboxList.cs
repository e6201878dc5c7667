namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// The weeks of a month: first to fourth, and the last.
	/// </summary>
	public class WeeksOfMonthCheckboxList : CheckboxList
	{
		private static readonly string[] WeekNames = { "First", "Second", "Third", "Fourth", "Last" };
		private static readonly string[] ShortWeekNames = { "1st", "2nd", "3rd", "4th", "Last" };

		public WeeksOfMonthCheckboxList()
			: base(5)
		{
		}

		/// <summary>
		/// One flag per week: whether the user may tick it.
		/// </summary>
		public bool[] AllowCheckWeeks
		{
			get { return AllowCheckItems; }
			set { AllowCheckItems = value; }
		}

		protected override string GetItemName(int index, bool longName)
		{
			return longName ? WeekNames[index] : ShortWeekNames[index];
		}
	}
}
