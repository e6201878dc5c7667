using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.WinImage.Controls
{
	/// <summary>
	/// Asks whether the image jobs listed should take bare metal recovery in: each job, its
	/// destination, the critical volumes it misses and how much bigger its backups would get.
	/// Yes and No close the dialog with that result.
	/// </summary>
	public class BareMetalUpgradePopup : Form
	{
		[LocalizedSetting]
		private static string lsTitle = "Enable bare metal recovery";

		[LocalizedSetting]
		private static string lsQuestion = "These image backups do not hold every volume needed for bare metal recovery. Add the missing volumes to them?";

		[LocalizedSetting]
		private static string lsJob = "Job";

		[LocalizedSetting]
		private static string lsDestination = "Destination";

		[LocalizedSetting]
		private static string lsVolumes = "Missing volumes";

		[LocalizedSetting]
		private static string lsSizeIncrease = "Size increase (MB)";

		static BareMetalUpgradePopup()
		{
			LocalizedSettings.Load(typeof(BareMetalUpgradePopup));
		}

		public BareMetalUpgradePopup(IBareMetalUpgradeDetails[] details)
		{
			this.Text = lsTitle;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ClientSize = new Size(560, 300);

			Label question = new Label();
			question.Text = lsQuestion;
			question.Dock = DockStyle.Top;
			question.Height = 40;
			question.Padding = new Padding(8);

			ListView jobs = new ListView();
			jobs.View = View.Details;
			jobs.FullRowSelect = true;
			jobs.Dock = DockStyle.Fill;
			jobs.Columns.Add(lsJob, 140);
			jobs.Columns.Add(lsDestination, 140);
			jobs.Columns.Add(lsVolumes, 140);
			jobs.Columns.Add(lsSizeIncrease, 120);
			foreach (IBareMetalUpgradeDetails detail in details)
			{
				ListViewItem item = new ListViewItem(detail.JobName);
				item.SubItems.Add(detail.BackupDestination);
				item.SubItems.Add(detail.Volumes == null ? string.Empty : string.Join(", ", detail.Volumes));
				item.SubItems.Add(detail.EstimatedBackupSizeIncreaseInMegaBytes.ToString());
				jobs.Items.Add(item);
			}

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 40;
			Button no = new Button();
			no.Text = "&No";
			no.DialogResult = DialogResult.No;
			Button yes = new Button();
			yes.Text = "&Yes";
			yes.DialogResult = DialogResult.Yes;
			buttons.Controls.Add(no);
			buttons.Controls.Add(yes);

			this.Controls.Add(jobs);
			this.Controls.Add(question);
			this.Controls.Add(buttons);
			this.AcceptButton = yes;
			this.CancelButton = no;
		}
	}
}
