using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A one-line label whose text, when too long for the label, is shortened in the middle
	/// with an ellipsis, keeping the start and the end (such as the server in a long name);
	/// the whole text shows as the tooltip.
	/// </summary>
	public class LabelWithShortening : Label
	{
		private readonly ToolTip toolTip;

		public LabelWithShortening()
		{
			this.toolTip = new ToolTip();
		}

		public LabelWithShortening(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			toolTip.SetToolTip(this, Text);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
			using (Brush background = new SolidBrush(BackColor))
			{
				e.Graphics.FillRectangle(background, ClientRectangle);
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, bounds, Enabled ? ForeColor : SystemColors.GrayText,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.PathEllipsis);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
