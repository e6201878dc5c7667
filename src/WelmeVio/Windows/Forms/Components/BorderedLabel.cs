/*
 * A Label that draws a solid border whose width is set per side. DisplayRectangle is inset by
 * those widths. The border color is either set explicitly or, while AutoBorderColor is on, derived
 * from BackColor scaled to three quarters. A BackColorChanged handler re-applies AutoBorderColor
 * and repaints. The Paint handler draws the border only when it would be visible and at least one
 * width is non-zero.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace WelmeVio.Windows.Forms.Components
{
	public class BorderedLabel : Label
	{
		private Color borderColor;
		private int borderWidth;
		private int topBorderWidth;
		private int bottomBorderWidth;
		private int leftBorderWidth;
		private int rightBorderWidth;

        /// <summary>
        /// Holds the color that is restored when AutoBorderColor is switched off. BorderColor sets
        /// it together with borderColor.
        /// </summary>
        private Color oldBorderColor;
        private bool autoBorderColor;
        
        private System.ComponentModel.IContainer components;
        
		public BorderedLabel()
		{
			InitializeComponent();
		}
		
        public Color BorderColor 
		{
			get { return borderColor; }
			set	
			{
				borderColor = value;
                oldBorderColor = value;
			} 
		}

		/// <summary>
		/// Sets all four sides. Setting a single side afterwards changes only that side, and
		/// BorderWidth keeps reporting its last uniform value.
		/// </summary>
		public int BorderWidth 
		{
			get { return borderWidth; }
			set	
			{
				borderWidth = value;

				topBorderWidth = value;
				bottomBorderWidth = value;
				rightBorderWidth = value;
				leftBorderWidth = value;
			}
		}

		public int TopBorderWidth 
		{
			get { return topBorderWidth; }
			set	{ topBorderWidth = value; }
		}

		public int BottomBorderWidth 
		{
			get { return bottomBorderWidth; }
			set	{ bottomBorderWidth = value; }
		}

		public int LeftBorderWidth 
		{
			get { return leftBorderWidth; }
			set	{ leftBorderWidth = value; }
		}

		public int RightBorderWidth 
		{
			get { return rightBorderWidth; }
			set	{ rightBorderWidth = value; }
		}

		/// <summary>
		/// The rectangle is inset by the side widths. For a 100 by 40 label with left 2, right 3,
		/// top 1 and bottom 1, it is (2, 1, 95, 38).
		/// </summary>
		public override Rectangle DisplayRectangle 
		{
			get 
			{
				return new Rectangle(
					leftBorderWidth,
					topBorderWidth,
					Width - leftBorderWidth - rightBorderWidth,
					Height - topBorderWidth - bottomBorderWidth);
			}
		}

        [DefaultValue(false)]
		public bool AutoBorderColor
		{
			get { return autoBorderColor; }
			set
			{
				autoBorderColor = value;

                if (value) 
				{
					int borderColorRed, borderColorGreen, borderColorBlue;
					Color newBorderColor;

					// Each channel is scaled by 0.75 and truncated. BackColor (200, 100, 10) gives
					// (150, 75, 7), and the three-argument FromArgb makes the result fully opaque.
					borderColorRed = (int)(this.BackColor.R*0.75);
					borderColorGreen = (int)(this.BackColor.G*0.75);
					borderColorBlue = (int)(this.BackColor.B*0.75);
					borderColorRed = (borderColorRed > 0) ? borderColorRed : 0;
					borderColorGreen = (borderColorGreen > 0) ? borderColorGreen : 0;
					borderColorBlue = (borderColorBlue > 0) ? borderColorBlue : 0;
					newBorderColor = Color.FromArgb(borderColorRed, borderColorGreen, borderColorBlue);
					// oldBorderColor is overwritten only when the new color differs from the
					// current one, so recomputing the same color leaves it alone.
					if (borderColor != newBorderColor) 
						oldBorderColor = borderColor;
					borderColor = newBorderColor;
				} 
				else 
					borderColor = oldBorderColor;
			}
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
            this.SuspendLayout();
            this.BackColorChanged += new EventHandler(BorderedLabel_BackColorChanged);
            this.Paint += new PaintEventHandler(BorderedLabel_Paint);
            this.ResumeLayout(false);
		}

		private void BorderedLabel_Paint(object sender, PaintEventArgs e)
		{
			// The border is skipped when it would match BackColor, unless auto color is on, and
			// when every width is zero. It is drawn on ClientRectangle, while the text uses
			// DisplayRectangle.
			if ((borderColor != this.BackColor || autoBorderColor) &&
                (borderWidth != 0 || rightBorderWidth != 0 || leftBorderWidth != 0 || bottomBorderWidth != 0 || topBorderWidth != 0))
				ControlPaint.DrawBorder(
					e.Graphics,
					ClientRectangle,
					borderColor,
					leftBorderWidth,
					ButtonBorderStyle.Solid,
					borderColor,
					topBorderWidth,
					ButtonBorderStyle.Solid,
					borderColor,
					rightBorderWidth,
					ButtonBorderStyle.Solid,
					borderColor,
					bottomBorderWidth,
					ButtonBorderStyle.Solid);
		}

        private void BorderedLabel_BackColorChanged(object sender, EventArgs e)
		{
			// Re-running the setter recomputes the derived color from the new BackColor when auto
			// is on. When auto is off, it sets borderColor back to oldBorderColor.
			AutoBorderColor = autoBorderColor;
			Refresh();
		}
	}
}
