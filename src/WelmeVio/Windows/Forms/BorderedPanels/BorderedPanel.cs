using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// A panel that draws its own border on the edges chosen, with rounded corners where chosen,
	/// and fills its client area with a solid colour or a gradient.
	/// </summary>
	public class BorderedPanel : UserControl, IBordered
	{
		private Color borderColor = Color.SteelBlue;
		private Color oldBorderColor = Color.SteelBlue;
		private bool autoBorderColor;
		private int borderWidth = 1;
		private int cornerRadius;
		private RectangleCorners rectangleCorners = RectangleCorners.None;
		private RectangleEdges rectangleEdges = RectangleEdges.All;
		private CornerReductionType cornerHeightReduction = CornerReductionType.None;
		private bool fillClientArea;
		private bool gradientFill;
		private LinearGradientMode gradientMode = LinearGradientMode.Vertical;
		private Color gradientColor1 = SystemColors.Control;
		private Color gradientColor2 = SystemColors.Control;

		public BorderedPanel()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				oldBorderColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// When on, the border is the back colour darkened to three quarters; switching it off
		/// brings back the colour set before.
		/// </summary>
		[DefaultValue(false)]
		public bool AutoBorderColor
		{
			get { return autoBorderColor; }
			set
			{
				autoBorderColor = value;
				if (value)
				{
					oldBorderColor = borderColor;
					borderColor = Color.FromArgb((int)(BackColor.R * 0.75), (int)(BackColor.G * 0.75), (int)(BackColor.B * 0.75));
				}
				else
				{
					borderColor = oldBorderColor;
				}
				Invalidate();
			}
		}

		[DefaultValue(1)]
		public int BorderWidth
		{
			get { return borderWidth; }
			set { borderWidth = value; Invalidate(); }
		}

		[DefaultValue(0)]
		public int CornerRadius
		{
			get { return cornerRadius; }
			set { cornerRadius = value; Invalidate(); }
		}

		public RectangleCorners RectangleCorners
		{
			get { return rectangleCorners; }
			set { rectangleCorners = value; Invalidate(); }
		}

		public RectangleEdges RectangleEdges
		{
			get { return rectangleEdges; }
			set { rectangleEdges = value; Invalidate(); }
		}

		/// <summary>
		/// The sides whose corners stay square, so that the panel meets its neighbour there.
		/// </summary>
		[DefaultValue(CornerReductionType.None)]
		public CornerReductionType CornerHeightReduction
		{
			get { return cornerHeightReduction; }
			set { cornerHeightReduction = value; Invalidate(); }
		}

		[DefaultValue(false)]
		public bool FillClientArea
		{
			get { return fillClientArea; }
			set { fillClientArea = value; Invalidate(); }
		}

		[DefaultValue(false)]
		public bool GradientFill
		{
			get { return gradientFill; }
			set { gradientFill = value; Invalidate(); }
		}

		public LinearGradientMode GradientMode
		{
			get { return gradientMode; }
			set { gradientMode = value; Invalidate(); }
		}

		public Color GradientColor1
		{
			get { return gradientColor1; }
			set { gradientColor1 = value; Invalidate(); }
		}

		public Color GradientColor2
		{
			get { return gradientColor2; }
			set { gradientColor2 = value; Invalidate(); }
		}

		/// <summary>
		/// The corners drawn rounded: those chosen, less the ones on the reduced sides.
		/// </summary>
		protected RectangleCorners EffectiveCorners
		{
			get
			{
				RectangleCorners corners = rectangleCorners;
				if ((cornerHeightReduction & CornerReductionType.Top) != 0)
					corners &= ~(RectangleCorners.TopLeft | RectangleCorners.TopRight);
				if ((cornerHeightReduction & CornerReductionType.Bottom) != 0)
					corners &= ~(RectangleCorners.BottomLeft | RectangleCorners.BottomRight);
				if ((cornerHeightReduction & CornerReductionType.Left) != 0)
					corners &= ~(RectangleCorners.TopLeft | RectangleCorners.BottomLeft);
				if ((cornerHeightReduction & CornerReductionType.Right) != 0)
					corners &= ~(RectangleCorners.TopRight | RectangleCorners.BottomRight);
				return corners;
			}
		}

		protected override void OnBackColorChanged(System.EventArgs e)
		{
			base.OnBackColorChanged(e);
			if (autoBorderColor)
				AutoBorderColor = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rect = ClientRectangle;
			if (rect.Width <= 1 || rect.Height <= 1)
				return;

			RectangleCorners corners = cornerRadius > 0 ? EffectiveCorners : RectangleCorners.None;
			int radius = cornerRadius > 0 ? cornerRadius : 1;
			e.Graphics.SmoothingMode = corners == RectangleCorners.None ? SmoothingMode.Default : SmoothingMode.AntiAlias;

			if (fillClientArea)
			{
				using (GraphicsPath fillPath = RoundedRectangle.Create(rect, radius, corners))
				using (Brush brush = gradientFill
					? (Brush)new LinearGradientBrush(rect, gradientColor1, gradientColor2, gradientMode)
					: new SolidBrush(gradientColor1))
				{
					e.Graphics.FillPath(brush, fillPath);
				}
			}

			if (borderWidth <= 0 || rectangleEdges == RectangleEdges.None)
				return;

			using (Pen pen = new Pen(borderColor, borderWidth))
			{
				if (rectangleEdges == RectangleEdges.All)
				{
					using (GraphicsPath path = RoundedRectangle.Create(rect, radius, corners))
					{
						e.Graphics.DrawPath(pen, path);
					}
					return;
				}

				int half = borderWidth / 2;
				int left = rect.Left + half;
				int top = rect.Top + half;
				int right = rect.Right - 1 - (borderWidth - 1 - half);
				int bottom = rect.Bottom - 1 - (borderWidth - 1 - half);
				if ((rectangleEdges & RectangleEdges.Left) != 0)
					e.Graphics.DrawLine(pen, left, top, left, bottom);
				if ((rectangleEdges & RectangleEdges.Top) != 0)
					e.Graphics.DrawLine(pen, left, top, right, top);
				if ((rectangleEdges & RectangleEdges.Right) != 0)
					e.Graphics.DrawLine(pen, right, top, right, bottom);
				if ((rectangleEdges & RectangleEdges.Bottom) != 0)
					e.Graphics.DrawLine(pen, left, bottom, right, bottom);
			}
		}
	}
}
