using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// An etched vertical line: a dark line with a light one to its right, inset by TopSpacing
	/// and BottomSpacing.
	/// </summary>
	public class SeparatorVertical : Control
	{
		private Color darkColor = SystemColors.ControlDark;
		private Color lightColor = SystemColors.ControlLightLight;
		private int topSpacing;
		private int bottomSpacing;

		public SeparatorVertical()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			this.TabStop = false;
			this.Size = new Size(2, 100);
		}

		public Color DarkColor
		{
			get { return darkColor; }
			set { darkColor = value; Invalidate(); }
		}

		public Color LightColor
		{
			get { return lightColor; }
			set { lightColor = value; Invalidate(); }
		}

		[DefaultValue(0)]
		public int TopSpacing
		{
			get { return topSpacing; }
			set { topSpacing = value; Invalidate(); }
		}

		[DefaultValue(0)]
		public int BottomSpacing
		{
			get { return bottomSpacing; }
			set { bottomSpacing = value; Invalidate(); }
		}

		/// <summary>
		/// The separator's thickness.
		/// </summary>
		public int SWidth
		{
			get { return Width; }
			set { Width = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int bottom = Height - 1 - bottomSpacing;
			if (bottom < topSpacing)
				return;
			using (Pen dark = new Pen(darkColor))
			{
				e.Graphics.DrawLine(dark, 0, topSpacing, 0, bottom);
			}
			if (Width > 1)
			{
				using (Pen light = new Pen(lightColor))
				{
					e.Graphics.DrawLine(light, 1, topSpacing, 1, bottom);
				}
			}
		}
	}
}
