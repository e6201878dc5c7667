/*
 * Edits a list of schedule instances by building one row editor for each instance inside a
 * scrolling panel, under a strip of column headers. Setup, or the two-argument constructor, must
 * run before LoadMe, because LoadMe walks the stored collection and hands the stored scheme to
 * every row. LoadMe clears and rebuilds the rows. SaveMe and CheckFullBackupIsSetUp then walk
 * those same rows, so before the first LoadMe they find none: SaveMe saves no rows and the check
 * returns false. The label column's header switches between media label and backup filename,
 * depending on each instance's linked medium.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.Help;

using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
	/// <summary>Editor for a collection of schedule entries</summary>
	[SettingContext("The column headers on the customize schedule screen", "JS_schd_cust.jpg")]
	public class ScheduleInstanceCollectionEditor : SettingContainer
	{
		[TargetedLocalizedSetting(new string[] { "lblBackupLabel", "Text" })]
		protected static string lsLblBackupLabelText = "Backup";

		[TargetedLocalizedSetting(new string[] { "lblLabel", "Text" })]
		protected static string lsLblLabelText = "Label";

		[TargetedLocalizedSetting(new string[] { "lblMethod", "Text" })]
		protected static string lsLblMethodText = "Method";

		[TargetedLocalizedSetting(new string[] { "lblMode", "Text" })]
		protected static string lsLblModeText = "Mode";

		[TargetedLocalizedSetting(new string[] { "lblPortableOptions", "Text" })]
		protected static string lsLblPortableOptionsText = "Options (portable media only)";

		/// <summary>
		/// These two strings are not tied to a control. LoadMe writes one or the other into
		/// lblLabel as the header of the label column.
		/// </summary>
		[LocalizedSetting]
		private static string lsMediaLabel = "Media label";

		[LocalizedSetting]
		private static string lsBackupPath = "Backup filename";

		/// <summary>
		/// This field and setting stay null until Setup runs, so LoadMe called before Setup throws
		/// when it enumerates setting.
		/// </summary>
		private BackupScheme backupScheme;
		private Panel pnlInstances;
		private PictureBox picHelp;
		private Panel topPanel;
		private ScheduleInstanceCollection setting;

		/// <summary>
		/// Leaves the collection and scheme unset, so Setup must follow before the control is
		/// loaded.
		/// </summary>
		public ScheduleInstanceCollectionEditor()
		{
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(ScheduleInstanceCollectionEditor));
		}

		public ScheduleInstanceCollectionEditor(ScheduleInstanceCollection setting, BackupScheme backupScheme)
			: this()
		{
			Setup(setting, backupScheme);
		}

		/// <summary>
		/// Setup only stores the references and builds no rows. A caller that swaps in another
		/// collection must call LoadMe again before the rows match it.
		/// </summary>
		public void Setup(ScheduleInstanceCollection setting, BackupScheme backupScheme)
		{
			this.setting = setting;
			this.backupScheme = backupScheme;
		}

		public override void LoadMe()
		{
			// Hiding the panel and suspending layout while the rows are rebuilt stops it redrawing
			// once for each row added.
			pnlInstances.Visible = false;
			pnlInstances.SuspendLayout();
			// Clearing first keeps a repeated LoadMe from stacking a second set of rows under the
			// first, which SaveMe would otherwise also save.
			pnlInstances.Controls.Clear();

			Int32 top = 3;

			foreach (ScheduleInstance si in setting)
			{
				// One row editor is made per schedule instance and loaded before it is added, so
				// it already holds its values when it first shows.
				ScheduleInstanceEditor e = new ScheduleInstanceEditor(si, backupScheme);
				e.LoadMe();
				pnlInstances.Controls.Add(e);
				// Rows are 28 pixels high and spaced 32 apart starting at 3, so row n sits at 3 +
				// 32n.
				e.Size = new Size(775, 28);
				e.Location = new Point(0, top);
				top = top + 32;

				// The header text is set once per row, so the last instance decides what the label
				// column is called. One non-portable row hides the portable options header for
				// good, since nothing here shows it again.
				if (si.LinkedGenericMedium is PortableMedium)
				{
					lblLabel.Text = lsMediaLabel;
				}
				else
				{
					lblPortableOptions.Visible = false;
					lblLabel.Text = lsBackupPath;
				}
			}

			pnlInstances.ResumeLayout();
			pnlInstances.Visible = true;
		}

		public override void SaveMe()
		{
			// The cast assumes that pnlInstances contains only ScheduleInstanceEditor controls,
			// which LoadMe ensures. Rows are saved before the base save.
			foreach (ScheduleInstanceEditor e in pnlInstances.Controls)
			{
				e.SaveMe();
			}

			base.SaveMe();
		}

		#region Windows Form Designer generated code

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) { components.Dispose(); }
			base.Dispose(disposing);
		}

		private System.Windows.Forms.Label lblBackupLabel;
		private System.Windows.Forms.Label lblLabel;
		private System.Windows.Forms.Label lblMethod;
		private System.Windows.Forms.Label lblMode;
		private System.Windows.Forms.Label lblPortableOptions;

		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.lblLabel = new System.Windows.Forms.Label();
			this.lblMethod = new System.Windows.Forms.Label();
			this.lblMode = new System.Windows.Forms.Label();
			this.lblPortableOptions = new System.Windows.Forms.Label();
			this.pnlInstances = new System.Windows.Forms.Panel();
			this.topPanel = new System.Windows.Forms.Panel();
			this.lblBackupLabel = new System.Windows.Forms.Label();
			this.picHelp = new System.Windows.Forms.PictureBox();
			this.topPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picHelp)).BeginInit();
			this.SuspendLayout();
			// 
			// lblLabel
			// 
			this.lblLabel.AutoSize = true;
			this.lblLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblLabel.Location = new System.Drawing.Point(134, 6);
			this.lblLabel.Name = "lblLabel";
			this.lblLabel.Size = new System.Drawing.Size(32, 13);
			this.lblLabel.TabIndex = 3;
			this.lblLabel.Text = "Label";
			// 
			// lblMethod
			// 
			this.lblMethod.AutoSize = true;
			this.lblMethod.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblMethod.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblMethod.Location = new System.Drawing.Point(281, 6);
			this.lblMethod.Name = "lblMethod";
			this.lblMethod.Size = new System.Drawing.Size(43, 13);
			this.lblMethod.TabIndex = 4;
			this.lblMethod.Text = "Method";
			// 
			// lblMode
			// 
			this.lblMode.AutoSize = true;
			this.lblMode.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblMode.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblMode.Location = new System.Drawing.Point(384, 6);
			this.lblMode.Name = "lblMode";
			this.lblMode.Size = new System.Drawing.Size(33, 13);
			this.lblMode.TabIndex = 5;
			this.lblMode.Text = "Mode";
			// 
			// lblPortableOptions
			// 
			this.lblPortableOptions.AutoSize = true;
			this.lblPortableOptions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblPortableOptions.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblPortableOptions.Location = new System.Drawing.Point(506, 6);
			this.lblPortableOptions.Name = "lblPortableOptions";
			this.lblPortableOptions.Size = new System.Drawing.Size(149, 13);
			this.lblPortableOptions.TabIndex = 6;
			this.lblPortableOptions.Text = "Options (portable media only)";
			// 
			// pnlInstances
			// 
			this.pnlInstances.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.pnlInstances.AutoScroll = true;
			this.pnlInstances.BackColor = System.Drawing.Color.White;
			this.pnlInstances.Location = new System.Drawing.Point(9, 25);
			this.pnlInstances.Name = "pnlInstances";
			this.pnlInstances.Size = new System.Drawing.Size(767, 414);
			this.pnlInstances.TabIndex = 7;
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.lblBackupLabel);
			this.topPanel.Controls.Add(this.lblMode);
			this.topPanel.Controls.Add(this.lblPortableOptions);
			this.topPanel.Controls.Add(this.lblMethod);
			this.topPanel.Controls.Add(this.lblLabel);
			this.topPanel.Controls.Add(this.picHelp);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(785, 25);
			this.topPanel.TabIndex = 9;
			// 
			// lblBackupLabel
			// 
			this.lblBackupLabel.AutoSize = true;
			this.lblBackupLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblBackupLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblBackupLabel.Location = new System.Drawing.Point(11, 6);
			this.lblBackupLabel.Name = "lblBackupLabel";
			this.lblBackupLabel.Size = new System.Drawing.Size(41, 13);
			this.lblBackupLabel.TabIndex = 9;
			this.lblBackupLabel.Text = "Backup";
			// 
			// picHelp
			// 
			this.picHelp.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.picHelp.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picHelp.Image = global::WelmeVio.BA.Properties.Resources.help2;
			this.picHelp.Location = new System.Drawing.Point(756, 0);
			this.picHelp.Name = "picHelp";
			this.picHelp.Size = new System.Drawing.Size(25, 25);
			this.picHelp.SizeMode = PictureBoxSizeMode.CenterImage;
			this.picHelp.TabIndex = 8;
			this.picHelp.TabStop = false;
			this.picHelp.Click += new System.EventHandler(this.picHelp_Click);
			// 
			// ScheduleInstanceCollectionEditor
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.topPanel);
			this.Controls.Add(this.pnlInstances);
			this.Name = "ScheduleInstanceCollectionEditor";
			this.Size = new System.Drawing.Size(785, 450);
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picHelp)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Opens the help topic for the schedule screen, found through the help dictionary key for
		/// it.
		/// </summary>
		private void picHelp_Click(object sender, EventArgs e)
		{
			HelpFile.DisplayTopic(HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.schedule));
		}

		/// <summary> Is the full backup part of the scheme? </summary>
		public bool CheckFullBackupIsSetUp()
		{
			// Holds true if any row uses Full, Automatic or Copy. It reads the values currently in
			// the editors, not the saved settings, and an empty list gives false.
			bool contains = false;
			foreach (ScheduleInstanceEditor sie in pnlInstances.Controls)
				contains |= (sie.BackupMethod == BackupMethod.Full) || (sie.BackupMethod == BackupMethod.Automatic) || (sie.BackupMethod == BackupMethod.Copy);

			return contains;
		}
	}
}
