/*
 * Builds a GraphicsPath outline of a rectangle in which each corner is either a quarter-circle arc
 * or a square corner, chosen by RectangleCorners flags. The main Create overload traces the
 * corners clockwise from the top-left and joins them with straight edges. The other overloads take
 * a Rectangle, or supply defaults, and then forward to it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	public abstract class RoundedRectangle
	{

		public static GraphicsPath CreatePlusOne(int inx, int iny, int width, int height, int radius, RectangleCorners corners)
		{
			// Grows the outline by one pixel on every side and the radius by two; for example (10,
			// 10, 50, 50, radius 4) becomes (9, 9, 52, 52, radius 6).
			return Create(inx - 1, iny - 1, width + 2, height + 2, radius + 2, corners);
		}

		public static GraphicsPath Create(int inx, int iny, int width, int height, int radius, RectangleCorners corners)
		{
			int x = inx;
			int y = iny;
			// y2 holds the right edge's x coordinate and y1 the bottom edge's y coordinate.
			int y2 = width + x;
			int y1 = height + y;

			int neg_ra_x = y2 - radius;
			int neg_ra_y = y1 - radius;
			int pos_ra_x = x + radius;
			int pos_ra_y = y + radius;

			int diameter = radius * 2;
			// The arc bounding boxes sit flush against the right and bottom edges; with x 0, width
			// 100 and radius 10, arc_x is 80, so the box spans 80 to 100.
			int arc_x = y2 - diameter;
			int arc_y = y1 - diameter;

			GraphicsPath prox = new GraphicsPath();

			prox.StartFigure();
			// The bitwise test lets corners passes several corners combined in one value.
			if (((int)RectangleCorners.TopLeft & (int)corners) == (int)RectangleCorners.TopLeft)
			{
				prox.AddArc(x, y, diameter, diameter, 180f, 90f);
			}
			else
			{
				// A square corner starts and ends where an arc would, so the straight edges that
				// follow join it without a gap.
				prox.AddLine(x, pos_ra_y, x, y);
				prox.AddLine(x, y, pos_ra_x, y);
			}

			prox.AddLine(pos_ra_x, y, neg_ra_x, y);

			if (((int)RectangleCorners.TopRight & (int)corners) == (int)RectangleCorners.TopRight)
			{
				prox.AddArc(arc_x, y, diameter, diameter, 270f, 90f);
			}
			else
			{
				prox.AddLine(neg_ra_x, y, y2, y);
				prox.AddLine(y2, y, y2, pos_ra_y);
			}

			prox.AddLine(y2, pos_ra_y, y2, neg_ra_y);

			if (((int)RectangleCorners.BottomRight & (int)corners) == (int)RectangleCorners.BottomRight)
			{
				prox.AddArc(arc_x, arc_y, diameter, diameter, 0f, 90f);
			}
			else
			{
				prox.AddLine(y2, neg_ra_y, y2, y1);
				prox.AddLine(y2, y1, neg_ra_x, y1);
			}

			prox.AddLine(neg_ra_x, y1, pos_ra_x, y1);

			if (((int)RectangleCorners.BottomLeft & (int)corners) == (int)RectangleCorners.BottomLeft)
			{
				prox.AddArc(x, arc_y, diameter, diameter, 90f, 90f);
			}
			else
			{
				prox.AddLine(pos_ra_x, y1, x, y1);
				prox.AddLine(x, y1, x, neg_ra_y);
			}

			prox.AddLine(x, neg_ra_y, x, pos_ra_y);
			return prox;
		}

		public static GraphicsPath Create(Rectangle rect, int radius, RectangleCorners c)
		{
			// Subtracting one puts the right and bottom edges on the rectangle's last pixel row
			// and column.
			return Create(rect.X, rect.Y, rect.Width - 1, rect.Height - 1, radius, c);
		}

		public static GraphicsPath CreatePlusOne(Rectangle rect, int radius, RectangleCorners c)
		{
			return CreatePlusOne(rect.X, rect.Y, rect.Width - 1, rect.Height - 1, radius, c);
		}

		public static GraphicsPath Create(int x,
		                                  int y,
		                                  int width,
		                                  int height,
		                                  int radius)
		{
			return Create(x, y, width, height, radius, RectangleCorners.All);
		}

		public static GraphicsPath Create(Rectangle rect, int radius)
		{
			return Create(rect.X, rect.Y, rect.Width, rect.Height, radius);
		}

		public static GraphicsPath Create(int x,
		                                  int y,
		                                  int width,
		                                  int height)
		{
			return Create(x, y, width, height, 5);
		}

		public static GraphicsPath Create(Rectangle rect)
		{
			return Create(rect.X, rect.Y, rect.Width, rect.Height);
		}

	}
}
