using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// A heading band for a panel: TextHeading drawn in bold white on a blue band, vertically
	/// centred with a small indent.
	/// </summary>
	public class Heading : BorderedPanel
	{
		private const int INDENT = 6;
		private string textHeading;

		public Heading()
		{
			this.BackColor = Color.FromArgb(44, 86, 156);
			this.ForeColor = Color.White;
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.RectangleEdges = RectangleEdges.None;
			this.Height = 22;
		}

		[DefaultValue(null)]
		public string TextHeading
		{
			get { return textHeading; }
			set
			{
				textHeading = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle bounds = new Rectangle(INDENT, 0, Width - INDENT, Height);
			TextRenderer.DrawText(e.Graphics, textHeading, Font, bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}
}
