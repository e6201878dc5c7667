using System;
using System.Windows.Forms;

using WelmeVio.DB;
using WelmeVio.Globalization;

namespace SQLRestore
{
	/// <summary>
	/// Lets the user pick the moment a database is restored to, among the restore options the
	/// backup search found. On OK, RestoreOption is the option covering the chosen moment and
	/// DateTime the moment itself; a moment no option covers leaves them null and MinValue.
	/// </summary>
	public class RestorePointPicker : Form
	{
		[LocalizedSetting]
		static string lsCaption = "Select a restore point";
		[LocalizedSetting]
		static string lsOptionsLabelText = "Backups available (a line covers the times from its start to its end):";
		[LocalizedSetting]
		static string lsDateTimeLabelText = "Restore to:";
		[LocalizedSetting]
		static string lsOkButtonText = "OK";
		[LocalizedSetting]
		static string lsCancelButtonText = "Cancel";

		RestoreOptionsNavigator navigator;
		Label optionsLabel = new Label();
		ListBox optionsListBox = new ListBox();
		Label dateTimeLabel = new Label();
		DateTimePicker dateTimePicker = new DateTimePicker();
		Button okButton = new Button();
		Button cancelButton = new Button();
		DateTime dateTime = DateTime.MinValue;
		RestoreOption restoreOption;

		public RestorePointPicker(RestoreOptionsNavigator navigator)
		{
			this.navigator = navigator;

			SuspendLayout();
			Text = lsCaption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new System.Drawing.Size(460, 300);
			optionsLabel.AutoSize = true;
			optionsLabel.Location = new System.Drawing.Point(10, 10);
			optionsLabel.Text = lsOptionsLabelText;
			optionsListBox.Location = new System.Drawing.Point(10, 30);
			optionsListBox.Size = new System.Drawing.Size(440, 170);
			optionsListBox.DisplayMember = "Text";
			optionsListBox.SelectedIndexChanged += optionsListBox_SelectedIndexChanged;
			dateTimeLabel.AutoSize = true;
			dateTimeLabel.Location = new System.Drawing.Point(10, 215);
			dateTimeLabel.Text = lsDateTimeLabelText;
			dateTimePicker.Format = DateTimePickerFormat.Custom;
			dateTimePicker.CustomFormat = "dd MMM yyyy HH:mm:ss";
			dateTimePicker.Location = new System.Drawing.Point(100, 212);
			dateTimePicker.Size = new System.Drawing.Size(200, 20);
			okButton.Text = lsOkButtonText;
			okButton.Location = new System.Drawing.Point(290, 260);
			okButton.DialogResult = DialogResult.OK;
			okButton.Click += okButton_Click;
			cancelButton.Text = lsCancelButtonText;
			cancelButton.Location = new System.Drawing.Point(375, 260);
			cancelButton.DialogResult = DialogResult.Cancel;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { optionsLabel, optionsListBox, dateTimeLabel, dateTimePicker, okButton, cancelButton });
			ResumeLayout(false);
			PerformLayout();

			LocalizedSettings.LocalizeControl(this, typeof(RestorePointPicker));

			foreach (RestoreOption option in navigator)
				optionsListBox.Items.Add(option);
			// Starts on the navigator's current option, else on the most recent one.
			if (navigator.CurrentOption != null)
				optionsListBox.SelectedItem = navigator.CurrentOption;
			else if (optionsListBox.Items.Count > 0)
				optionsListBox.SelectedIndex = optionsListBox.Items.Count - 1;
		}

		/// <summary>
		/// DateTime.MinValue until OK is pressed on a moment a restore option covers.
		/// </summary>
		public DateTime DateTime
		{
			get { return dateTime; }
		}

		public RestoreOption RestoreOption
		{
			get { return restoreOption; }
		}

		private void optionsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			RestoreOption option = optionsListBox.SelectedItem as RestoreOption;
			if (option != null)
				dateTimePicker.Value = option.ProtectionToTime;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			restoreOption = navigator.GetOptionForTime(dateTimePicker.Value, true);
			dateTime = restoreOption == null ? DateTime.MinValue : restoreOption.GetClosestAvailableTime(dateTimePicker.Value);
			if (restoreOption != null)
				navigator.CurrentOption = restoreOption;
		}
	}
}
