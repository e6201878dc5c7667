using System;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Activities;
using WelmeVio.Globalization;

namespace WelmeVio.BA.Activities.Controls
{
	/// <summary>
	/// One row of the activity tree: the activity's description, its status and, for a
	/// progressive activity, its progress. Clicking the row asks for the activity's details
	/// (DetailViewClicked); the selected row is highlighted.
	/// </summary>
	public class ActivityItemControl : UserControl
	{
		private readonly Label descriptionLabel = new Label();
		private readonly Label statusLabel = new Label();
		private readonly ProgressBar progressBar = new ProgressBar();
		private Activity activity;
		private bool selected;

		public event ActivityChangedEventHandler DetailViewClicked;

		public ActivityItemControl()
		{
			descriptionLabel.Dock = DockStyle.Fill;
			descriptionLabel.AutoEllipsis = true;
			statusLabel.Dock = DockStyle.Right;
			statusLabel.Width = 90;
			progressBar.Dock = DockStyle.Right;
			progressBar.Width = 100;
			progressBar.Visible = false;

			this.Controls.Add(descriptionLabel);
			this.Controls.Add(statusLabel);
			this.Controls.Add(progressBar);

			foreach (Control control in new Control[] { this, descriptionLabel, statusLabel, progressBar })
			{
				control.Click += new EventHandler(Row_Click);
			}
		}

		public bool Selected
		{
			get { return selected; }
			set
			{
				selected = value;
				this.BackColor = selected ? SystemColors.Highlight : SystemColors.Control;
				this.ForeColor = selected ? SystemColors.HighlightText : SystemColors.ControlText;
			}
		}

		public void BindToActivity(Activity activity)
		{
			this.activity = activity;
			descriptionLabel.Text = activity.Description;
		}

		/// <summary>
		/// Shows the activity's current description, status and progress (in percent of its
		/// maximum; a bar that moves on its own where the maximum isn't known).
		/// </summary>
		public void UpdateDisplay(Activity activity)
		{
			descriptionLabel.Text = activity.Description;
			statusLabel.Text = LocalizedEnums.ToString(activity.Status);

			ActivityProgressive progressive = activity as ActivityProgressive;
			progressBar.Visible = progressive != null;
			if (progressive != null)
			{
				if (progressive.IsMaxProgressUnknown || progressive.MaxProgress <= 0)
				{
					progressBar.Style = ProgressBarStyle.Marquee;
				}
				else
				{
					progressBar.Style = ProgressBarStyle.Continuous;
					progressBar.Value = (int)Math.Max(0, Math.Min(100, progressive.CurrentProgress * 100 / progressive.MaxProgress));
				}
			}
		}

		private void Row_Click(object sender, EventArgs e)
		{
			if (this.activity != null && this.DetailViewClicked != null)
			{
				this.DetailViewClicked(this, new ActivityEventArgs(this.activity));
			}
		}
	}
}
