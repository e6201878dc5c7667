using System;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// Which corners of a bordered rectangle are rounded.
	/// </summary>
	[Flags]
	public enum RectangleCorners
	{
		None = 0,
		TopLeft = 1,
		TopRight = 2,
		BottomLeft = 4,
		BottomRight = 8,
		BottomLeftCorner = BottomLeft,
		BottomRightCorner = BottomRight,
		All = TopLeft | TopRight | BottomLeft | BottomRight,
	}
}
