using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Menus
{
	/// <summary>
	/// A menu entry of two lines: a bold heading and a grey description under it, shown
	/// highlighted while selected.
	/// </summary>
	public class HeadingDescriptionMenuItem : UserControl, IMenuItem
	{
		private readonly Label headingLabel;
		private readonly Label descriptionLabel;
		private readonly string key;
		private bool selected;

		public HeadingDescriptionMenuItem(string heading, string description, string key)
		{
			this.key = key;
			this.headingLabel = new Label();
			this.descriptionLabel = new Label();
			this.SuspendLayout();
			this.headingLabel.Text = heading;
			this.headingLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.headingLabel.Dock = DockStyle.Top;
			this.headingLabel.Height = 16;
			this.descriptionLabel.Text = description;
			this.descriptionLabel.ForeColor = Color.DimGray;
			this.descriptionLabel.Dock = DockStyle.Top;
			this.descriptionLabel.AutoSize = false;
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.headingLabel);
			this.Padding = new Padding(4, 3, 4, 3);
			this.Cursor = Cursors.Hand;
			this.headingLabel.Click += new EventHandler(this.Part_Click);
			this.descriptionLabel.Click += new EventHandler(this.Part_Click);
			this.ResumeLayout(false);
			this.FitHeight();
			this.UpdateLook();
		}

		public string Key
		{
			get { return key; }
		}

		public bool Selected
		{
			get { return selected; }
			set
			{
				selected = value;
				UpdateLook();
			}
		}

		private void FitHeight()
		{
			int width = Math.Max(1, Width - Padding.Horizontal);
			int textHeight = TextRenderer.MeasureText(descriptionLabel.Text ?? string.Empty, descriptionLabel.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak).Height;
			descriptionLabel.Height = textHeight;
			Height = Padding.Vertical + headingLabel.Height + textHeight;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (descriptionLabel != null)
				FitHeight();
		}

		private void UpdateLook()
		{
			BackColor = selected ? Color.FromArgb(214, 227, 245) : SystemColors.Window;
			headingLabel.ForeColor = selected ? Color.FromArgb(36, 108, 185) : SystemColors.ControlText;
		}

		private void Part_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}
	}
}
