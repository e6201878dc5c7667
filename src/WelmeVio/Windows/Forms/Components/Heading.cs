using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// Creates a heading for displaying text within a Panel container
	/// </summary>
	public class Heading : BorderedPanel
	{
		private const int INDENT = 6;
		private string text;
		private PointF labelLocation;
		private Brush brush;
		private	Graphics	g;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Creates a Heading control using default settings
		/// </summary>
		public Heading()
		{
			// The surface is taken before the size is set and is created again on every resize;
			// the paint handler draws on the one the paint event supplies.
			g = this.CreateGraphics ();
			InitializeComponent();

			// The text is centred vertically with a left indent; for example, a 24-pixel-high
			// strip and a 13-pixel font line give a top of 5.5.
			labelLocation = new PointF (INDENT, (this.Height - this.Font.GetHeight ()) / 2);
			brush = new SolidBrush(ForeColor);
		}
		/// <summary>
		/// Gets or sets the string being displayed.
		/// </summary>
		public string TextHeading
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				// Setting the text repaints the heading at once.
				Refresh();
			}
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

			if (g != null) 
			{
				g.Dispose ();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.BackColor = Color.FromArgb (44, 86, 156);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.ForeColor = Color.White;
			this.Name = "Heading";
			this.Resize += new System.EventHandler(this.Heading2_Resize);
			this.ForeColorChanged += new System.EventHandler(this.Heading_ForeColorChanged);
			this.Paint += new PaintEventHandler (this.Heading2_Paint);
			this.ResumeLayout(false);
		}

		private void Heading2_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawString (text, Font, brush, labelLocation);
		}

		private void Heading2_Resize(object sender, System.EventArgs e)
		{
			if (g != null) 
			{
				g.Dispose ();
			}
			g = CreateGraphics ();
			labelLocation = new PointF (INDENT, (this.Height - this.Font.GetHeight()) / 2);
			Refresh ();
		}

		private void Heading_ForeColorChanged(object sender, System.EventArgs e)
		{
			// Text drawn after a colour change uses the new brush; the previous brush is not
			// disposed here.
			brush = new SolidBrush(ForeColor);
		}
	}
}
