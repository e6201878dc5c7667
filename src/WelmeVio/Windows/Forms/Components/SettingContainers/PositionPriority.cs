namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// Where an expandable setting control goes among its neighbours: a container sorts its
	/// controls by this value, lowest first. The callers name the same places in several ways,
	/// so equal places share a value.
	/// </summary>
	public enum PositionPriority
	{
		Normal = 0,
		Neutral = Normal,
		Middle = Normal,
		MID = Normal,
		First = -40,
		HighestPrecedence = First,
		SuperceedingOnly = First,
		Top = -30,
		Important = -20,
		High = Important,
		MediumHigh = -10,
		Height = MediumHigh,
		Third = MediumHigh,
		Low = 10,
		Lower = 20,
		ListItem = Lower,
		ExpandsBelow = 30,
		Last = 40,
	}
}
