using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A warning: the warning sign followed by the text, wrapped to the width.
	/// </summary>
	public class WarningLabel : UserControl
	{
		private readonly PictureBox icon;
		private readonly Label label;

		public WarningLabel()
		{
			this.icon = new PictureBox();
			this.label = new Label();
			this.SuspendLayout();
			this.icon.Image = SystemIcons.Warning.ToBitmap();
			this.icon.SizeMode = PictureBoxSizeMode.Zoom;
			this.icon.Size = new Size(16, 16);
			this.icon.Dock = DockStyle.Left;
			this.label.Dock = DockStyle.Fill;
			this.label.AutoSize = false;
			this.label.Padding = new Padding(3, 1, 0, 0);
			this.Controls.Add(this.label);
			this.Controls.Add(this.icon);
			this.ResumeLayout(false);
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			get { return label.Text; }
			set
			{
				label.Text = value;
				if (AutoSize)
					PerformLayout();
			}
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			label.ForeColor = ForeColor;
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			int maxTextWidth = proposedSize.Width > icon.Width + Padding.Horizontal ? proposedSize.Width - icon.Width - Padding.Horizontal : int.MaxValue;
			Size textSize = TextRenderer.MeasureText(label.Text ?? string.Empty, Font, new Size(maxTextWidth, int.MaxValue), TextFormatFlags.WordBreak);
			textSize.Width += label.Padding.Horizontal;
			textSize.Height += label.Padding.Vertical;
			return new Size(icon.Width + textSize.Width + Padding.Horizontal, Math.Max(icon.Height, textSize.Height) + Padding.Vertical);
		}
	}
}
