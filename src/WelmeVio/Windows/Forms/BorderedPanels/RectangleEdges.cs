using System;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// Which edges of a bordered rectangle are drawn.
	/// </summary>
	[Flags]
	public enum RectangleEdges
	{
		None = 0,
		Left = 1,
		Top = 2,
		Right = 4,
		Bottom = 8,
		B = Bottom,
		LTR = Left | Top | Right,
		All = Left | Top | Right | Bottom,
		AllFourSidesInUIFlatStyle = All,
	}
}
