/*
 * Wizard step that lists the databases that point-in-time restore reports for the chosen server,
 * one row each, so the user can tick rows, give them restore times, and pass the chosen restore
 * pairs on. Each visit rebuilds the rows, gives every row the picker's time and re-checks Next.
 * OnCheckChanged keeps the switchToNextIsAllowed flag and the Next button in step with whether any
 * row yields a restore pair. QueryMoveNext then copies those pairs into the
 * serverSelectionContainer shared with the other steps. Losing focus detaches the wizard handler,
 * clears the flag and calls Cleanup on that container.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Wizard;

using WelmeVio.BA.Help;
using WelmeVio.Settings;
using WelmeVio.Help;

namespace SQLRestore
{
	[SettingContext("Step 3 of the SQL restore wizard, used for selecting which databases to restore,"
		 + " and to what point in time the restore should be performed to", "SQLrw_restset.jpg")]
	public class SQLStep6SelectBackup : WizardStep
	{
		/// <summary>
		/// Each ls field is tied by its attribute to a control name and property, or to a step
		/// property, for LocalizeControl in the constructor to apply; the two Ignore-marked fields
		/// hold the same help link and picker format that InitializeComponent assigns.
		/// </summary>
		[IgnoreTargetedLocalizedSetting(new string[] { "HelpLink" })]
		protected static string lsHelpLink = "/content/html/basics/restore/basics_restore_sql_1individual.html";

		[TargetedLocalizedSetting(new string[] { "selectAllDatabasesCheckBox", "Text" })]
		protected static string lsSelectAllDatabasesCheckBoxText = "Select all";
		[TargetedLocalizedSetting(new string[] { "label6", "Text" })]
		protected static string lsLabel6Text = "Restore time:";
		[TargetedLocalizedSetting(new string[] { "restoreTimeButton", "Text" })]
		protected static string lsRestoreTimeButtonText = "Search";
		[IgnoreTargetedLocalizedSetting(new string[] { "restoreTimeDateTimePicker", "CustomFormat" })]
		protected static string lsRestoreTimeDateTimePickerCustomFormat = "dd/MM/yyyy HH:mm:ss tt";
		[TargetedLocalizedSetting(new string[] { "restoreTimeLabel", "Text" })]
		protected static string lsRestoreTimeLabelText = "Select a restore time for all databases:";
		[TargetedLocalizedSetting(new string[] { "label5", "Text" })]
		protected static string lsLabel5Text = "Nearest available time:";
		[TargetedLocalizedSetting(new string[] { "label4", "Text" })]
		protected static string lsLabel4Text = "Select databases to restore:";
		[TargetedLocalizedSetting(new string[] { "label3", "Text" })]
		protected static string lsLabel3Text = "Select a date and time in the box below and " +
			"click 'Search' to restore all databases to the same point in time, or click on " +
			"the 'Set restore time' buttons next to each database to set the restore points " +
			"manually.";
		[TargetedLocalizedSetting(new string[] { "label2", "Text" })]
		protected static string lsLabel2Text = "Exact match found for Restore time";
		[TargetedLocalizedSetting(new string[] { "label1", "Text" })]
		protected static string lsLabel1Text = "Could not find an exact match for Restore time";

		[TargetedLocalizedSetting(new string[] { "Description" })]
		protected static string lsDescription = "Add the directories containing your backups and select a restore point";
		[TargetedLocalizedSetting(new string[] { "Heading" })]
		protected static string lsHeading = "Set up restore";
		[TargetedLocalizedSetting(new string[] { "StepName" })]
		protected static string lsStepName = "Restore setup";

		/// <summary>
		/// Shared state passed in by the wizard: it supplies the server, database access and
		/// point-in-time restore object used to build rows, and receives the selected
		/// SQLRestorePairs when the user moves on.
		/// </summary>
		private ServerSelectionContainer serverSelectionContainer;
		private WelmeVio.Windows.Forms.Components.FlowSettingContainer singleDatabaseFlowSettingContainer;
		private WelmeVio.Windows.Forms.Components.CortexButton restoreTimeButton;
		private System.Windows.Forms.DateTimePicker restoreTimeDateTimePicker;
		private System.Windows.Forms.Label restoreTimeLabel;
		private System.Windows.Forms.Panel restoreTimePanel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox successPictureBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox warningPictureBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox selectAllDatabasesCheckBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// True only after OnCheckChanged has found a row with a restore pair; QueryMoveNext and
		/// the wizard button handler both read it.
		/// </summary>
		private bool switchToNextIsAllowed = false;
		/// <summary>
		/// Disposed in Dispose when set; InitializeComponent here does not assign it, so it stays
		/// null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public SQLStep6SelectBackup(ServerSelectionContainer serverSelectionContainer)
		{
			InitializeComponent();

			// Localization runs after InitializeComponent, so the translated texts replace the
			// designer defaults.
			LocalizedSettings.LocalizeControl(this, typeof(SQLStep6SelectBackup));

			// Runs after InitializeComponent, so this dictionary entry replaces the help link the
			// designer code set.
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);

			this.serverSelectionContainer = serverSelectionContainer;

			this.warningPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.MinorWarning);
			this.successPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Success);

			SetDatePickerLeft();
		}

		public override void WizardGotFocus(WelmeVio.Windows.Forms.Wizard.WizardAction action)
		{
			// With any other kind of parent no handler is attached, and the step still populates
			// and re-checks Next.
			if (this.Parent is WizardControl)
			{
				WizardControl wc = this.Parent as WizardControl;

				// Subscribed on every gain of focus and removed again on loss of focus, so the
				// handler is attached once while this step is shown.
				wc.WizardButtonChangingEnabledState += this.OnWizardButtonChangingEnabledState;
			}

			// Populate runs before the restore time is pushed to the rows, because that push only
			// reaches controls already in the container.
			Populate();

			base.WizardGotFocus(action);

			// Applies the picker's current time to every row just built, so each database starts
			// with a restore point without the user pressing Search.
			SetRestoreOptionsNavigatorForAll();

			// Re-evaluates the Next button after the rows are rebuilt and given a restore point,
			// so its state matches the new rows rather than the ones from an earlier visit.
			OnCheckChanged(this, EventArgs.Empty);
		}

		public override void WizardLostFocus(WelmeVio.Windows.Forms.Wizard.WizardAction action)
		{
			if (this.Parent is WizardControl)
			{
				WizardControl wc = this.Parent as WizardControl;

				wc.WizardButtonChangingEnabledState -= this.OnWizardButtonChangingEnabledState;
			}

			// Cleared so that a stale true cannot let the user move on before OnCheckChanged runs
			// again on the next visit.
			this.switchToNextIsAllowed = false;

			// Runs on every loss of focus, whatever the wizard action, after the selected pairs
			// have been handed over by QueryMoveNext when moving forward.
			this.serverSelectionContainer.Cleanup();

			base.WizardLostFocus(action);
		}

		public override bool QueryMoveNext()
		{
			// Next is refused until at least one row yields a restore pair; the flag is set only
			// by OnCheckChanged.
			if (this.singleDatabaseFlowSettingContainer == null || this.switchToNextIsAllowed == false)
				return false;

			ArrayList activeRestores = new ArrayList();

			foreach (SingleDatabaseOptionsControl sdoc in this.singleDatabaseFlowSettingContainer.Controls)
			{
				SQLRestorePair restore = sdoc.SQLRestorePair;

				// Rows with no restore pair are left out, so the array handed to the container
				// holds only the chosen databases and is never empty when this passes.
				if (restore != null) activeRestores.Add(restore);
			}

			// The typed ToArray is needed because the ArrayList holds objects; the container
			// receives a SQLRestorePair[].
			this.serverSelectionContainer.SQLRestorePairs = (SQLRestorePair[]) activeRestores.ToArray(typeof(SQLRestorePair));

			// The pairs are stored before the base check, so they are in place whatever the base
			// returns.
			return base.QueryMoveNext();
		}

		private void Populate()
		{
			// Rows from an earlier visit are removed first, so going back and forth never lists a
			// database twice.
			this.singleDatabaseFlowSettingContainer.Clear();

			// Toggles each pass, so the first, third, fifth and later rows get the light blue
			// background and the others keep the default.
			bool highlightRow = true;

			// An empty list leaves the container empty, and OnCheckChanged then keeps Next
			// disabled.
			var databases = serverSelectionContainer.PointInTimeRestore.GetAvailableDatabaseNames(serverSelectionContainer.ServerToRestore);

			foreach (string database in databases)
			{
				// Every row gets the same container and restore object, so each row builds its
				// pair from the shared state rather than from this step.
				SingleDatabaseOptionsControl sdoc = new SingleDatabaseOptionsControl(
						serverSelectionContainer.SqlDb, 
						serverSelectionContainer.ServerToRestore, 
						database, 
						serverSelectionContainer, 
						serverSelectionContainer.PointInTimeRestore);

				// Any row's tick change reruns the Next check for the whole list.
				sdoc.CheckChanged += new EventHandler(this.OnCheckChanged);

				singleDatabaseFlowSettingContainer.Add(sdoc);

				if (highlightRow)
					sdoc.BackColor = WelmeVio.Windows.Design.StandardColors.LightLightBlue;

				highlightRow = !highlightRow;
			}
		}

		#region other methods

		public override bool SkipOver
		{
			// The wizard skips this step when the container says no point-in-time recovery is
			// needed.
			get { return serverSelectionContainer.SkipPITRecovery; }
		}
		#endregion
		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Designer layout: the picker and Search button sit together in panel1, which
		/// SetDatePickerLeft moves as a unit, and the row container is anchored on all four sides
		/// so it grows with the step.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLStep6SelectBackup));
			this.singleDatabaseFlowSettingContainer = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
			this.restoreTimeButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.restoreTimeDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.restoreTimeLabel = new System.Windows.Forms.Label();
			this.restoreTimePanel = new System.Windows.Forms.Panel();
			this.label6 = new System.Windows.Forms.Label();
			this.selectAllDatabasesCheckBox = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.successPictureBox = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.warningPictureBox = new System.Windows.Forms.PictureBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.restoreTimePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.successPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// singleDatabaseFlowSettingContainer
			// 
			this.singleDatabaseFlowSettingContainer.AllowAutoResize = false;
			this.singleDatabaseFlowSettingContainer.AlternateBackColor = System.Drawing.Color.Lavender;
			this.singleDatabaseFlowSettingContainer.AlternateBackColorActive = true;
			this.singleDatabaseFlowSettingContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.singleDatabaseFlowSettingContainer.AutoScroll = true;
			this.singleDatabaseFlowSettingContainer.BackColor = System.Drawing.Color.White;
			this.singleDatabaseFlowSettingContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.singleDatabaseFlowSettingContainer.Comparer = null;
			this.singleDatabaseFlowSettingContainer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.singleDatabaseFlowSettingContainer.Location = new System.Drawing.Point(30, 168);
			this.singleDatabaseFlowSettingContainer.Margin = new System.Windows.Forms.Padding(0);
			this.singleDatabaseFlowSettingContainer.MinSize = 31;
			this.singleDatabaseFlowSettingContainer.Name = "singleDatabaseFlowSettingContainer";
			this.singleDatabaseFlowSettingContainer.NormalBackColor = System.Drawing.Color.White;
			this.singleDatabaseFlowSettingContainer.ResizeMargin = 0;
			this.singleDatabaseFlowSettingContainer.ScrollLocked = false;
			this.singleDatabaseFlowSettingContainer.Size = new System.Drawing.Size(513, 160);
			this.singleDatabaseFlowSettingContainer.TabIndex = 3;
			// 
			// restoreTimeButton
			// 
			this.restoreTimeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.restoreTimeButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.restoreTimeButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.restoreTimeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.restoreTimeButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.restoreTimeButton.Location = new System.Drawing.Point(178, 0);
			this.restoreTimeButton.Name = "restoreTimeButton";
			this.restoreTimeButton.Size = new System.Drawing.Size(75, 23);
			this.restoreTimeButton.TabIndex = 7;
			this.restoreTimeButton.Text = "Search";
			this.restoreTimeButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.restoreTimeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.restoreTimeButton.UseVisualStyleBackColor = true;
			this.restoreTimeButton.Click += new System.EventHandler(this.restoreTimeButton_Click);
			// 
			// restoreTimeDateTimePicker
			// 
			this.restoreTimeDateTimePicker.CustomFormat = "dd/MM/yyyy HH:mm:ss tt";
			this.restoreTimeDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.restoreTimeDateTimePicker.Location = new System.Drawing.Point(5, 2);
			this.restoreTimeDateTimePicker.Name = "restoreTimeDateTimePicker";
			this.restoreTimeDateTimePicker.Size = new System.Drawing.Size(167, 21);
			this.restoreTimeDateTimePicker.TabIndex = 6;
			this.restoreTimeDateTimePicker.ValueChanged += new System.EventHandler(this.restoreTimeDateTimePicker_ValueChanged);
			// 
			// restoreTimeLabel
			// 
			this.restoreTimeLabel.AutoSize = true;
			this.restoreTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.restoreTimeLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.restoreTimeLabel.Location = new System.Drawing.Point(20, 71);
			this.restoreTimeLabel.Name = "restoreTimeLabel";
			this.restoreTimeLabel.Size = new System.Drawing.Size(186, 13);
			this.restoreTimeLabel.TabIndex = 8;
			this.restoreTimeLabel.Text = "Select a restore time for all databases:";
			// 
			// restoreTimePanel
			// 
			this.restoreTimePanel.Controls.Add(this.label6);
			this.restoreTimePanel.Controls.Add(this.selectAllDatabasesCheckBox);
			this.restoreTimePanel.Controls.Add(this.label5);
			this.restoreTimePanel.Controls.Add(this.label4);
			this.restoreTimePanel.Controls.Add(this.label3);
			this.restoreTimePanel.Controls.Add(this.label2);
			this.restoreTimePanel.Controls.Add(this.successPictureBox);
			this.restoreTimePanel.Controls.Add(this.label1);
			this.restoreTimePanel.Controls.Add(this.warningPictureBox);
			this.restoreTimePanel.Controls.Add(this.restoreTimeLabel);
			this.restoreTimePanel.Controls.Add(this.singleDatabaseFlowSettingContainer);
			this.restoreTimePanel.Controls.Add(this.panel1);
			this.restoreTimePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.restoreTimePanel.ForeColor = System.Drawing.Color.DimGray;
			this.restoreTimePanel.Location = new System.Drawing.Point(0, 0);
			this.restoreTimePanel.Name = "restoreTimePanel";
			this.restoreTimePanel.Size = new System.Drawing.Size(560, 372);
			this.restoreTimePanel.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label6.Location = new System.Drawing.Point(30, 96);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(69, 13);
			this.label6.TabIndex = 8;
			this.label6.Text = "Restore time:";
			this.label6.TextChanged += new System.EventHandler(this.label6_TextChanged);
			// 
			// selectAllDatabasesCheckBox
			// 
			this.selectAllDatabasesCheckBox.AutoSize = true;
			this.selectAllDatabasesCheckBox.ForeColor = System.Drawing.Color.Black;
			this.selectAllDatabasesCheckBox.Location = new System.Drawing.Point(35, 146);
			this.selectAllDatabasesCheckBox.Name = "selectAllDatabasesCheckBox";
			this.selectAllDatabasesCheckBox.Size = new System.Drawing.Size(68, 17);
			this.selectAllDatabasesCheckBox.TabIndex = 13;
			this.selectAllDatabasesCheckBox.Text = "Select all";
			this.selectAllDatabasesCheckBox.UseVisualStyleBackColor = true;
			this.selectAllDatabasesCheckBox.CheckedChanged += new System.EventHandler(this.selectAllDatabasesCheckBox_CheckedChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label5.Location = new System.Drawing.Point(240, 148);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(117, 13);
			this.label5.TabIndex = 12;
			this.label5.Text = "Nearest available time:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.ForeColor = System.Drawing.Color.DarkBlue;
			this.label4.Location = new System.Drawing.Point(20, 123);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(144, 13);
			this.label4.TabIndex = 12;
			this.label4.Text = "Select databases to restore:";
			// 
			// label3
			// 
			this.label3.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label3.Location = new System.Drawing.Point(17, 10);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(535, 59);
			this.label3.TabIndex = 11;
			this.label3.Text = resources.GetString("label3.Text");
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label2.Location = new System.Drawing.Point(55, 351);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(178, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "Exact match found for Restore time";
			// 
			// successPictureBox
			// 
			this.successPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.successPictureBox.Location = new System.Drawing.Point(35, 349);
			this.successPictureBox.Name = "successPictureBox";
			this.successPictureBox.Size = new System.Drawing.Size(16, 16);
			this.successPictureBox.TabIndex = 9;
			this.successPictureBox.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.AutoSize = true;
			this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label1.Location = new System.Drawing.Point(55, 333);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 13);
			this.label1.TabIndex = 10;
			this.label1.Text = "Could not find an exact match for Restore time";
			// 
			// warningPictureBox
			// 
			this.warningPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.warningPictureBox.Location = new System.Drawing.Point(35, 331);
			this.warningPictureBox.Name = "warningPictureBox";
			this.warningPictureBox.Size = new System.Drawing.Size(16, 16);
			this.warningPictureBox.TabIndex = 9;
			this.warningPictureBox.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.restoreTimeDateTimePicker);
			this.panel1.Controls.Add(this.restoreTimeButton);
			this.panel1.Location = new System.Drawing.Point(110, 90);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(256, 25);
			this.panel1.TabIndex = 14;
			// 
			// SQLStep6SelectBackup
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.restoreTimePanel);
			this.Description = "Add the directories containing your backups and select a restore point";
			this.Heading = "Set up restore";
			this.HelpLink = "/content/html/basics/restore/basics_restore_sql_1individual.html";
			this.Name = "SQLStep6SelectBackup";
			this.Size = new System.Drawing.Size(560, 372);
			this.StepName = "Restore setup";
			this.restoreTimePanel.ResumeLayout(false);
			this.restoreTimePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.successPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Pressing Search gives every row the picker's time, replacing the preferred point each
		/// row had before.
		/// </summary>
		private void restoreTimeButton_Click(object sender, System.EventArgs e)
		{
			SetRestoreOptionsNavigatorForAll();
		}

		private void SetRestoreOptionsNavigatorForAll()
		{
			foreach (SingleDatabaseOptionsControl sdoc in singleDatabaseFlowSettingContainer.Controls)
			{
				// Each row gets the same picker value as its preferred point; the row itself then
				// finds the nearest available backup time.
				sdoc.PreferredRestorePoint = restoreTimeDateTimePicker.Value;
				sdoc.SetRestoreOptionsNavigator();
			}
		}

		private void restoreTimeDateTimePicker_ValueChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Also runs when the box is unticked, clearing every row; with no rows the loop does
		/// nothing.
		/// </summary>
		private void selectAllDatabasesCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			foreach (SingleDatabaseOptionsControl sdoc in singleDatabaseFlowSettingContainer.Controls)
			{
				// Sets every row to match the box; each change raises CheckChanged, so the Next
				// check reruns once per row.
				sdoc.Checked = this.selectAllDatabasesCheckBox.Checked;
			}
		}


		/// <summary>
		/// Localization changes this label's text after InitializeComponent, so the picker panel is
		/// moved again whenever the text changes.
		/// </summary>
		private void label6_TextChanged(object sender, System.EventArgs e)
		{
			SetDatePickerLeft();
		}

		/// <summary>
		/// Called both as each row's CheckChanged handler and directly from WizardGotFocus with
		/// this step as sender; the sender and arguments are not read.
		/// </summary>
		private void OnCheckChanged(object sender, System.EventArgs e)
		{
			bool isAllowed = false;

			// Stops at the first row with a restore pair; one is enough to allow Next, and with no
			// rows Next stays disabled.
			foreach (SingleDatabaseOptionsControl sdoc in singleDatabaseFlowSettingContainer.Controls)
			{
				SQLRestorePair restore = sdoc.SQLRestorePair;

				if (restore != null)
				{
					isAllowed = true;
					break;
				}
			}

			// The flag is stored before the button request, so QueryMoveNext and the enabled-state
			// handler see the same answer the button reflects.
			this.switchToNextIsAllowed = isAllowed;

			if (this.switchToNextIsAllowed)
			{
				base.OnRequestButtonsEnable(WizardAction.Next);
			}
			else
			{
				base.OnRequestButtonsDisable(WizardAction.Next);
			}

		}

		/// <summary>
		/// Handler attached on focus and removed on focus loss; it acts only when the wizard is
		/// about to enable Next while no row yields a restore pair, and leaves every other button
		/// change untouched.
		/// </summary>
		private void OnWizardButtonChangingEnabledState(
			object sender, WizardButtonChangingEnabledStateEventArgs args)
		{
			if (args.Button == WizardAction.Next && !this.switchToNextIsAllowed && args.NewEnabledValue)
			{
				args.Cancel = false;
			}
		}

		private void SetDatePickerLeft()
		{
			// Keeps the picker panel 5 pixels right of the "Restore time:" label, so a longer
			// translated label never overlaps it. Also called from the constructor after
			// localization has set the label text.
			panel1.Left = label6.Right + 5;
		}
	}
}
