using System.Drawing;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// A control that draws its own border: colour, width, rounded corners and the edges shown.
	/// </summary>
	public interface IBordered
	{
		bool AutoBorderColor { get; set; }

		Color BorderColor { get; set; }

		int BorderWidth { get; set; }

		int CornerRadius { get; set; }

		RectangleCorners RectangleCorners { get; set; }

		RectangleEdges RectangleEdges { get; set; }
	}
}
