/*
 * Draws a solid one-color border around the client area, with a separate width for each side, and
 * narrows DisplayRectangle by those widths so child layout stays inside the border. A color set by
 * hand is remembered, so automatic mode can restore it when switched off. In automatic mode the
 * color is derived from BackColor and is derived again on each BackColor change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace WelmeVio.Windows.Forms.Components
{
	public class BorderedPanel : UserControl
	{
	#region Private Fields
		private Color borderColor;
		private int  borderWidth; 
		private int  topBorderWidth;
		private int  bottomBorderWidth;
		private int  leftBorderWidth;
		private int  rightBorderWidth;
		private Color oldBorderColor;
		private bool autoBorderColor;
	#endregion

	#region Designer Code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public BorderedPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BorderedPanel
			// 
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Name = "BorderedPanel";
			this.BackColorChanged += this.BorderedPanel_BackColorChanged;
			this.Paint += this.BorderedPanel_Paint;
			this.ResumeLayout(false);

		}
	#endregion

	#endregion

	#region Public Properties
		public Color BorderColor 
		{
			get { return borderColor; }
			set 
			{ 
				borderColor = value; 
				// Also saved as the color to restore when AutoBorderColor is turned off.
				oldBorderColor = value;
			}		
		}

		public int  BorderWidth 
		{
			 get {return borderWidth;}
			 set 
			 { 
				borderWidth = value;	
				// Sets all four sides at once; the per-side properties can then override single
				// sides, while this getter keeps returning the uniform value.
				topBorderWidth = value;
				bottomBorderWidth = value;
				rightBorderWidth = value;
				leftBorderWidth = value;
			 }		
		}
		public int TopBorderWidth
		{
			get { return topBorderWidth; }
			set { topBorderWidth = value; }		
		}
		public int BottomBorderWidth
		{
			get { return bottomBorderWidth; }
			set { bottomBorderWidth = value; }		
		}
		public int LeftBorderWidth
		{
			get { return leftBorderWidth; }
			set { leftBorderWidth = value; }		
		}
		public int RightBorderWidth
		{
			get { return rightBorderWidth; }
			set { rightBorderWidth = value; }		
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				// Example: a 100x50 control with left 2, right 3, top 1 and bottom 1 gives (2, 1,
				// 95, 48).
				return new Rectangle(leftBorderWidth, topBorderWidth, Width-leftBorderWidth-rightBorderWidth, Height-topBorderWidth-bottomBorderWidth);
			}
		}
			

		[DefaultValue(false)]
		public bool AutoBorderColor
		{
			get { return autoBorderColor; }
			set
			{
				autoBorderColor = value;
				if(value)
				{
					// Each channel is scaled to 75% and truncated, with an opaque alpha; for
					// example, BackColor (200, 101, 0) gives (150, 75, 0).
					int r = (int) (BackColor.R * 0.75);
					int g = (int) (BackColor.G * 0.75);
					int b = (int) (BackColor.B * 0.75);
					Color c = Color.FromArgb((r>0)?r:0, (g>0)?g:0, (b>0)?b:0);
					// The replaced color is saved only when it differs, so deriving the same color
					// again keeps the saved one.
					if(borderColor != c)
					{
						oldBorderColor = borderColor;
					}
					borderColor = c;
				}
				else
				{
					borderColor = oldBorderColor;
				}
			}			
		}

		#endregion
			
	#region	Render Methods



		private void BorderedPanel_Paint(object sender, PaintEventArgs e)
		{
			
			// A border that matches the background would be invisible, so painting is skipped
			// unless automatic mode is on.
			if(borderColor == BackColor && autoBorderColor == false)
				return;
			if(borderWidth == 0 && rightBorderWidth ==0 && leftBorderWidth ==0 && bottomBorderWidth == 0 && topBorderWidth == 0)
				return;
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, borderColor, leftBorderWidth, ButtonBorderStyle.Solid, borderColor, topBorderWidth, ButtonBorderStyle.Solid, borderColor, rightBorderWidth, ButtonBorderStyle.Solid, borderColor, bottomBorderWidth, ButtonBorderStyle.Solid);
		}

		private void BorderedPanel_BackColorChanged(System.Object sender, System.EventArgs e)
		{
			// Assigning the current mode runs the setter again, which computes the border color
			// from the new BackColor before the repaint.
			AutoBorderColor = autoBorderColor;
			Refresh();
		}

		#endregion
	}
}
