/*
 * One row in the restore wizard's database list. Each row has a checkbox with the database name, a
 * status icon, the chosen restore time and a button for picking another time.
 * SetRestoreOptionsNavigator searches for backup sets near the preferred restore point and sets
 * the row to one of three states: no backup, exact match or nearest other time. The checkbox state
 * is copied into selected and reported through CheckChanged. The SQLRestorePair property then
 * builds the restore job for a checked row.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.DB;
using WelmeVio.Settings;
using Images = SQLRestore.Images;

namespace SQLRestore
{
	[SettingContextAttribute( "Content and date format used for each database in the " +
		"list on step 3 of the sql restore wizard", "SQLrw_restset.jpg" ) ]
	public class SingleDatabaseOptionsControl : System.Windows.Forms.UserControl
	{
		ISqlDb								sqlDb;
		PointInTimeRestore					pointInTimeRestore;
		RestoreOptionsNavigator				navigator;
		RestoreOption						restoreOption;

		string								server;
		string								databaseName;
		DateTime							selectedDateTime;
		/// <summary>
		/// Defaults to the time the control was created, unless the PreferredRestorePoint property
		/// is set first.
		/// </summary>
		DateTime							preferredRestorePoint = WelmeVio.DateTimeEx.Now;
		bool								selected;

		ServerSelectionContainer			container;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Leaves the database, server and restore fields unset, so SetRestoreOptionsNavigator
		/// needs the other constructor.
		/// </summary>
		public SingleDatabaseOptionsControl()
		{
			InitializeComponent();

			WelmeVio.Globalization.LocalizedSettings.LocalizeControl( this, typeof( SingleDatabaseOptionsControl ) );
		}

		public SingleDatabaseOptionsControl(ISqlDb sqlDb, string server, string database,
			ServerSelectionContainer container, PointInTimeRestore pointInTimeRestore )
		{
			this.sqlDb = sqlDb;

			InitializeComponent();

			WelmeVio.Globalization.LocalizedSettings.LocalizeControl( this, typeof( SingleDatabaseOptionsControl ) );

			this.databaseName = database;
			this.server = server;
			this.pointInTimeRestore = pointInTimeRestore;

			databaseNameLabel.Text = database;
			this.container = container;
		}

		public DateTime PreferredRestorePoint
		{
			set
			{
				preferredRestorePoint = value;
			}
		}

		public SQLRestorePair SQLRestorePair
		{
			get
			{
				// Returns a new pair on every read, or null when the row is not checked.
				if (selected)
				{
					return new SQLRestorePair( sqlDb, restoreOption, selectedDateTime );
				}

				return null;
			}
		}

		public bool Checked
		{
			set
			{
				databaseNameLabel.Checked = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		[WelmeVio.Globalization.TargetedLocalizedSetting( "databaseNameLabel", "Text" )]
		protected static string lsDatabaseNameLabelText = "databaseCheckBox";

		[WelmeVio.Globalization.TargetedLocalizedSetting( "dateTimePicker1", "CustomFormat" )]
		protected static string lsDateTimePicker1CustomFormat = "dd/MM/yyyy HH:mm:ss tt";

		[WelmeVio.Globalization.TargetedLocalizedSetting( "selectDateTimeButton", "Text" )]
		protected static string lsSelectDateTimeButtonText = "Set restore time...";

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.databaseNameLabel = new System.Windows.Forms.CheckBox();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.selectDateTimeButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.dateTimeLabel = new System.Windows.Forms.Label();
			this.resultPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// databaseNameLabel
			// 
			this.databaseNameLabel.AutoSize = true;
			this.databaseNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.databaseNameLabel.Location = new System.Drawing.Point(3, 7);
			this.databaseNameLabel.Name = "databaseNameLabel";
			this.databaseNameLabel.Size = new System.Drawing.Size(118, 17);
			this.databaseNameLabel.TabIndex = 0;
			this.databaseNameLabel.Text = "databaseCheckBox";
			this.databaseNameLabel.CheckedChanged += new System.EventHandler(this.databaseNameLabel_CheckedChanged);
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.CustomFormat = "dd/MM/yyyy HH:mm:ss tt";
			this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePicker1.Location = new System.Drawing.Point(445, 5);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.ShowUpDown = true;
			this.dateTimePicker1.Size = new System.Drawing.Size(153, 20);
			this.dateTimePicker1.TabIndex = 3;
			this.dateTimePicker1.Visible = false;
			// 
			// selectDateTimeButton
			// 
			this.selectDateTimeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.selectDateTimeButton.AutoSize = true;
			this.selectDateTimeButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
			this.selectDateTimeButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.selectDateTimeButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.selectDateTimeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.selectDateTimeButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.selectDateTimeButton.Location = new System.Drawing.Point(351, 3);
			this.selectDateTimeButton.Name = "selectDateTimeButton";
			this.selectDateTimeButton.Size = new System.Drawing.Size(114, 23);
			this.selectDateTimeButton.TabIndex = 5;
			this.selectDateTimeButton.Text = "Set restore time...";
			this.selectDateTimeButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.selectDateTimeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.selectDateTimeButton.UseVisualStyleBackColor = true;
			this.selectDateTimeButton.Click += new System.EventHandler(this.selectDateTimeButton_Click);
			// 
			// dateTimeLabel
			// 
			this.dateTimeLabel.AutoSize = true;
			this.dateTimeLabel.Location = new System.Drawing.Point(210, 8);
			this.dateTimeLabel.Name = "dateTimeLabel";
			this.dateTimeLabel.Size = new System.Drawing.Size(0, 13);
			this.dateTimeLabel.TabIndex = 6;
			// 
			// resultPictureBox
			// 
			this.resultPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.resultPictureBox.Location = new System.Drawing.Point(180, 4);
			this.resultPictureBox.Name = "resultPictureBox";
			this.resultPictureBox.Size = new System.Drawing.Size(20, 20);
			this.resultPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.resultPictureBox.TabIndex = 4;
			this.resultPictureBox.TabStop = false;
			// 
			// SingleDatabaseOptionsControl
			// 
			this.Controls.Add(this.dateTimeLabel);
			this.Controls.Add(this.selectDateTimeButton);
			this.Controls.Add(this.resultPictureBox);
			this.Controls.Add(this.dateTimePicker1);
			this.Controls.Add(this.databaseNameLabel);
			this.Name = "SingleDatabaseOptionsControl";
			this.Size = new System.Drawing.Size(468, 28);
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private static readonly string lsNoBackupFound = "No backup set found";

		private System.Windows.Forms.CheckBox databaseNameLabel;
		private System.Windows.Forms.DateTimePicker dateTimePicker1;
		private System.Windows.Forms.PictureBox resultPictureBox;
		private System.Windows.Forms.Label dateTimeLabel;
		private WelmeVio.Windows.Forms.Components.CortexButton selectDateTimeButton;

		public void Reset()
		{
			// A blank 16x16 bitmap clears the icon but keeps space for it.
			resultPictureBox.Image = new Bitmap( 16, 16 );
			dateTimeLabel.Text = string.Empty;
			selectDateTimeButton.Visible = false;
		}

		public void SetRestoreOptionsNavigator()
		{
			// Needs container.Auth to be set already, because the search uses it to reach the
			// server.
			navigator = pointInTimeRestore.Search(server, databaseName, container.Auth,
				container, preferredRestorePoint);
        
			// With no backup sets, or none for the preferred time, the row is unchecked and
			// disabled. Unchecking it fires CheckedChanged, which clears selected.
			if (navigator.Count == 0)
			{
				resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Forbidden);
				databaseNameLabel.Checked = false;
				databaseNameLabel.Enabled = false;
				dateTimeLabel.Text = lsNoBackupFound;
				return;
			}

			restoreOption = navigator.GetOptionForTime(preferredRestorePoint, false);
			if (restoreOption == null)
			{
				resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Forbidden);
				databaseNameLabel.Checked = false;
				databaseNameLabel.Enabled = false;
				dateTimeLabel.Text = lsNoBackupFound;
				return;
			}

			navigator.CurrentOption = restoreOption;

			// If the backups cover the exact preferred time, the row is checked. Otherwise the
			// nearest time is shown, the row is left unchecked and the time button appears, so the
			// user must confirm.
			DateTime closestTime = restoreOption.GetClosestAvailableTime(preferredRestorePoint);
			if (closestTime == preferredRestorePoint)
			{
				resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Success);
				databaseNameLabel.Checked = true;
				databaseNameLabel.Enabled = true;
				SetDate(closestTime);
			}
			else
			{
				resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.MinorWarning);
				databaseNameLabel.Checked = false;
				databaseNameLabel.Enabled = true;
				SetDate(closestTime);
				selectDateTimeButton.Visible = true;
			}
		}

		private void SetDate(DateTime date)
		{
			// Uses the same pattern as the picker's default custom format.
			dateTimeLabel.Text = date.ToString("dd/MM/yyyy HH:mm:ss tt");
			selectedDateTime = date;
		}

		public event EventHandler CheckChanged;

		public void OnCheckChanged()
		{
			if (CheckChanged != null)
			{
				CheckChanged( this, new EventArgs() );
			}
		}

		private void selectDateTimeButton_Click(object sender, System.EventArgs e)
		{
			using (RestorePointPicker rp = new RestorePointPicker(navigator))
			{
				// The choice is accepted only if the dialog returns OK with a real time and an
				// option. Cancel leaves the earlier choice as it was.
				if ((rp.ShowDialog() == DialogResult.OK) && (rp.DateTime != DateTime.MinValue) && (rp.RestoreOption != null))
				{
					restoreOption = rp.RestoreOption;
					resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Success);
					databaseNameLabel.Checked = true;
					SetDate(rp.DateTime);
				}
			}
		}

		private void databaseNameLabel_CheckedChanged(object sender, System.EventArgs e)
		{
			// selected changes only here, so SQLRestorePair follows the checkbox, including
			// changes made in code.
			selected = databaseNameLabel.Checked;
			OnCheckChanged();
		}
	}
}
