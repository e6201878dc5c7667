using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// An etched horizontal line: a dark line with a light one below it, inset by LeftSpacing
	/// and RightSpacing.
	/// </summary>
	public class Separator : Control
	{
		private Color darkColor = SystemColors.ControlDark;
		private Color lightColor = SystemColors.ControlLightLight;
		private int leftSpacing;
		private int rightSpacing;

		public Separator()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			this.TabStop = false;
			this.Size = new Size(100, 2);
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
		public int LeftSpacing
		{
			get { return leftSpacing; }
			set { leftSpacing = value; Invalidate(); }
		}

		[DefaultValue(0)]
		public int RightSpacing
		{
			get { return rightSpacing; }
			set { rightSpacing = value; Invalidate(); }
		}

		/// <summary>
		/// The separator's width.
		/// </summary>
		public int SWidth
		{
			get { return Width; }
			set { Width = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int right = Width - 1 - rightSpacing;
			if (right < leftSpacing)
				return;
			using (Pen dark = new Pen(darkColor))
			{
				e.Graphics.DrawLine(dark, leftSpacing, 0, right, 0);
			}
			if (Height > 1)
			{
				using (Pen light = new Pen(lightColor))
				{
					e.Graphics.DrawLine(light, leftSpacing, 1, right, 1);
				}
			}
		}
	}
}
