namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// The sides of a bordered panel whose corners are drawn square although RectangleCorners
	/// rounds them, so that the panel joins the one next to it on that side.
	/// </summary>
	public enum CornerReductionType
	{
		None = 0,
		NoReduction = None,
		Top = 1,
		Bottom = 2,
		Low = Bottom,
		Both = 3,
		Left = 4,
		Right = 8,
	}
}
