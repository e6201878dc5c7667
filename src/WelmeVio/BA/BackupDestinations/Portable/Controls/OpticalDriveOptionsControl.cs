/*
 * Edits an OpticalDrive setting: which burner drive and write speed to use, whether to verify and
 * eject after burning, and which of two burn components to use. LoadMe fills the drive and speed
 * lists from the stored setting. If no drive is stored, it first runs DetectDrives, which calls
 * DriveDetails.GetDrives behind a progress popup. PopulateDrives and PopulateSpeeds rebuild the
 * combo boxes and reselect stored values where they still exist. SaveMe writes the drive and speed
 * back only when the selected row maps into the detected array. Every user edit sets HasChanged,
 * and SetDestinationUIContextKind hides the burn-only options for restore and recovery.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceModel.Description;
using System.Security;

using WelmeVio.Burner;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Security;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Helpers;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.BA.Help;
using WelmeVio.Help;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    [SettingContext("Optical drive options, used in the wizard and when editing a DVD job", "Optic_detect.jpg")]
    public sealed class OpticalDriveOptionsControl : SettingContainer, ISaveLoadableEndPoint, IRunInDestinationUIContext
    {
        #region Localized Variables
        /// <summary>
        /// The first array entry matches a designer control name and the second names the property,
        /// Text, that receives the localized string.
        /// </summary>
        [TargetedLocalizedSetting(new string[]{"lblDVDDrive", "Text"})]
        private static string lsLblDVDDriveText = "Burner drive:";

        [TargetedLocalizedSetting(new string[]{"lblMaxBurnSpeed", "Text"})]
        private static string lsLblMaxBurnSpeedText = "Maximum burn speed:";
		
        [TargetedLocalizedSetting(new string[]{"chkVerify", "Text"})]
        private static string lsChkVerifyText = "Verify the burned file (byte level comparison)";
		
        [TargetedLocalizedSetting(new string[]{"chkEject", "Text"})]
        private static string lsChkEjectText = "Eject after burn";
		
        [TargetedLocalizedSetting(new string[]{"helpLink1", "Text"})]
        private static string lsHelpLink1Text = "Slower speeds can give more stable burning.";
        
        [TargetedLocalizedSetting(new string[]{"refreshButton", "Text"})]
        private static string lsRefreshButtonText = "Detect";
        
        [TargetedLocalizedSetting(new string[]{"chkUseAlternateBurnMethod", "Text"})]
        private static string lsChkUseAlternateBurnMethodText = "Use alternate burn engine (select this only if the default engine fails)";
        
        [LocalizedSetting]
        private static string lsOptionsTitle = "Burner drive options";
        
        [LocalizedSetting]
        private static string lsAutodetectPopup = "Detecting your DVD/CD burning devices";
        
        /// <summary>
        /// The single {0} is filled by DetectDrives, either with the exception message or with
        /// lsZeroDetectResults.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsAutodetectFail = "Unable to detect any DVD/CD burning devices.\n\n{0}";
        
        [LocalizedSetting]
        private static string lsZeroDetectResults = "Make sure your DVD/CD burner is enabled and functioning correctly.";
        
        [LocalizedSetting]
        private static string vsBurnerDrive = "Please select a burner drive";
        
        [LocalizedSetting]
        private static string vsBurnSpeed	= "Please select the burn speed";		
        #endregion Localized Variables

        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
		
        /// <summary>
        /// Stays null until a detection call returns, and keeps its old value if GetDrives throws.
        /// Its order matches cboDrives, so cboDrives.SelectedIndex indexes it. The exception is the
        /// placeholder row PopulateDrives adds when the array is empty.
        /// </summary>
        private DriveDetails[] driveDetails;
        private CortexButton refreshButton;
        private CheckBox chkUseAlternateBurnMethod;
		
        /// <summary>
        /// Assigned only by the parameterized constructor; LoadMe, SaveMe and both populate methods
        /// read it, so it must be set before they run.
        /// </summary>
        OpticalDrive setting;
        private Label lblDVDDrive;
        private Label lblMaxBurnSpeed;
        private ComboBox cboDrives;
        private ComboBox cboBurnSpeeds;
        private CheckBox chkVerify;
        private CheckBox chkEject;
        private HelpLink helpLink1;
        private System.ComponentModel.IContainer components;
        
        static OpticalDriveOptionsControl()
        {
            // Loads the localized strings once for the type, before any instance calls
            // LocalizeControl.
            LocalizedSettings.Load(typeof(OpticalDriveOptionsControl));
        }

        public OpticalDriveOptionsControl()
		{
			InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(OpticalDriveOptionsControl));
            
            // On 64-bit Windows the alternate engine box is cleared and disabled here, so the user
            // cannot toggle it.
            if (WindowsInfo.Instance.Is64Bit)
            {
                chkUseAlternateBurnMethod.Checked = false;
                chkUseAlternateBurnMethod.Enabled = false;
            }
		}
        		
        /// <summary>
        /// this() builds and localizes the child controls before the setting is stored.
        /// </summary>
        public OpticalDriveOptionsControl(OpticalDrive setting)
            : this()
		{
			this.setting = setting;
		}

		/// <summary>
		/// returns a drive box control that can be bound with a source setting.
		/// </summary>
        public ExpandableSettingControl ToExpandableControl()
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.MID, HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removable));
        }
        
        public override void LoadMe()
        {
            // InitializeComponent leaves the control disabled, so it only becomes usable once it
            // is loaded.
            this.Enabled = true;
            base.LoadMe();

            // A '\0' letter means no drive is stored. If a drive is stored but nothing has been
            // detected yet, the stored drive and speed are shown as single entries without
            // querying hardware. For example, letter E with description "DVD-RW" shows "E:
            // DVD-RW".
            if (setting.DriveLetter != '\0')
            {
                if (driveDetails == null)
                {
                    cboDrives.Items.Add(setting.DriveLetter.ToString() + ": " + setting.DriveDescription);
                    // Setting SelectedIndex raises cboDrives_SelectedIndexChanged, which marks
                    // HasChanged and refills cboBurnSpeeds through PopulateSpeeds before the next
                    // line runs.
                    cboDrives.SelectedIndex = 0;
                    cboBurnSpeeds.Items.Add(setting.WriteSpeedDescription);
                    cboBurnSpeeds.SelectedIndex = 0;
                }
                else
                {
                    PopulateDrives();
                }
            }
            else
            {
                // With no stored drive, detection runs at once, with a shorter popup delay than
                // the 1000 ms used for user-triggered detection.
                DetectDrives(500);
                PopulateDrives();
            }
            // A checked alternate engine maps to MagicBurner; any other value leaves the box
            // unchecked.
            this.chkUseAlternateBurnMethod.Checked = setting.BurnComponent == BurnComponentType.MagicBurner;
            this.chkEject.Checked = setting.EjectAfterBackup;
            this.chkVerify.Checked = setting.Verify;
        }
        
        public override void SaveMe()
        {
            // don't save the new location from the UI if this is a reload

            if (driveDetails != null && this.cboDrives.SelectedIndex < driveDetails.Length)
            {
                // The bounds check above skips the placeholder row: with zero detected drives,
                // Length is 0 and index 0 fails 0 < 0, so the stored drive is kept. The speed
                // index maps into drive.BurnSpeeds because PopulateSpeeds filled cboBurnSpeeds in
                // that same order.
                DriveDetails drive = driveDetails[this.cboDrives.SelectedIndex];
                setting.WriteSpeedDescription = cboBurnSpeeds.Text;
                setting.DriveDescription = drive.Description;
                setting.DriveLetter = drive.Letter;
                setting.WriteSpeed = drive.BurnSpeeds[this.cboBurnSpeeds.SelectedIndex].KBperSec;
            }
            
            setting.EjectAfterBackup = this.chkEject.Checked;
            setting.Verify = this.chkVerify.Checked;
            // Unchecked always saves PrimoBurner, so any other stored component value is
            // replaced on save.
            if (chkUseAlternateBurnMethod.Checked)
                setting.BurnComponent = BurnComponentType.MagicBurner;
            else
                setting.BurnComponent = BurnComponentType.PrimoBurner;
            base.SaveMe();
        }
		
		/// <summary>
		/// perform validation
		/// </summary>
		/// <param name="errorStringList">the validation messages, if any, will be added to this list</param>
		/// <param name="abortValidation">if true will indicate the validation must stop</param>
		/// <param name="disableBypass">if true will indicate that the user is forced to correct the errors, no bypass is possible</param>
		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{			
			// A SelectedIndex of -1 means nothing is chosen. Both checks can add a message, and
			// the base class decides the returned result.
			if (this.cboDrives.SelectedIndex == -1)
            {
                errorStringList.Add(vsBurnerDrive);
            }

			if (this.cboBurnSpeeds.SelectedIndex == -1)
			{
				errorStringList.Add(vsBurnSpeed);
			}

			return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
		}

        #region Helper Methods
		private void DetectDrives(int wait)
		{
			// In support mode detection is skipped and driveDetails is left unchanged, so
			// PopulateDrives falls back to the stored drive.
			if (BasicPreferences.SupportMode)
				return;

            Exception exception = null;
            using (ProgressPopup popup = new ProgressPopup(lsAutodetectPopup))
            {
                popup.TopMost = true;   // dvd burner software can hide windows so make this one on top always
                popup.WaitInMilliseconds = wait; // for this fast action don't show the popup for at least xx ms
                popup.Display(this);
                try
                {
                    // If this throws, driveDetails keeps its previous value, which is null on the
                    // first attempt.
                    this.driveDetails = DriveDetails.GetDrives();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                finally
                {
                    // Runs whether or not detection threw, so the progress popup is gone before
                    // any error dialog below is shown.
                    popup.UnDisplay();
                    popup.Close();
                }
            }
			
            if (exception != null)
            {
                // The failure is logged with a fixed source name and code before the user sees the
                // formatted message.
                EventLog.LogUnhandledException("Optical Detect", "9866", exception);
                using (ErrorPopup popup = new ErrorPopup(string.Format(lsAutodetectFail, exception.Message)))
                    popup.ShowDialog();
            }
            else if (this.driveDetails.Length == 0)
            {
                // This is the case where detection succeeded but returned an empty array. It
                // reuses the failure text with the generic advice in place of an exception
                // message.
                using (ErrorPopup popup = new ErrorPopup(string.Format(lsAutodetectFail, lsZeroDetectResults)))
                    popup.ShowDialog();
            }	
		}
		
		/// <summary>
		/// Rebuilds the drive list from driveDetails, treating null as empty. It selects the entry
		/// whose letter matches the stored one. For example, detected D and E with stored E selects
		/// index 1, and that selection change refreshes the speeds.
		/// </summary>
		private void PopulateDrives()
		{
			// clear any previous entries
			this.cboDrives.Items.Clear();

			// go thru the list and see which drives are supported, if any
			foreach (DriveDetails d in this.driveDetails ?? new DriveDetails[0])
			{
                this.cboDrives.Items.Add(d.ToString());

				// If several drives share the stored letter, the last match wins because each
				// match overwrites SelectedIndex.
				if (d.Letter == setting.DriveLetter)
				{
					cboDrives.SelectedIndex = cboDrives.Items.Count - 1;
				}
			}

			// cover the case where the old drive letter doesn't exist
			if (cboDrives.SelectedIndex == -1)
			{
				// select the first item if any, else preserve the existing values
				if (cboDrives.Items.Count > 0)
				{
					// The stored drive is gone, so the first detected drive is chosen and the
					// control is flagged as changed, even without user input.
					this.HasChanged = true;					
					cboDrives.SelectedIndex = 0;
                    PopulateSpeeds();
				}
                else
                {
                    // No drives are available, so a row built from the stored letter and
                    // description is shown. SaveMe's bounds check then leaves the stored drive
                    // untouched.
                    this.cboDrives.Items.Add(new DriveDetails(this.setting.DriveLetter, this.setting.DriveDescription).ToString());
                    cboDrives.SelectedIndex = 0;
                }
			}
		}

        /// <summary>
        /// Fills cboBurnSpeeds for the currently selected drive and tries to reselect the stored
        /// write speed.
        /// </summary>
        private void PopulateSpeeds()
        {
            // clear any previous entries
            this.cboBurnSpeeds.Items.Clear();

            // Falls back to the stored speed when nothing was detected or the selection is the
            // placeholder row. For example, Length 0 with index 0 gives 0 <= 0, so the stored
            // speed is shown.
            if (driveDetails == null || driveDetails.Length <= this.cboDrives.SelectedIndex)
            {
                cboBurnSpeeds.Items.Add(new BurnSpeed(setting.WriteSpeed).ToString());
                cboBurnSpeeds.SelectedIndex = 0;
            }
            else
            {
                DriveDetails drive = driveDetails[this.cboDrives.SelectedIndex];
                foreach (BurnSpeed bs in drive.BurnSpeeds)
                {
                    this.cboBurnSpeeds.Items.Add(bs.ToString());
                    // Matching is by exact KBperSec value; if several speeds match, the last one
                    // stays selected.
                    if (setting.WriteSpeed == bs.KBperSec)
                    {
                        this.cboBurnSpeeds.SelectedIndex = cboBurnSpeeds.Items.Count - 1;
                    }
                }
                // If the stored speed is not offered by this drive, the last entry in the drive's
                // list is chosen and the change is flagged.
                if (this.cboBurnSpeeds.SelectedIndex == -1 && this.cboBurnSpeeds.Items.Count > 0)
                {
                    // select the last item and mark as changed
                    this.HasChanged = true;
                    this.cboBurnSpeeds.SelectedIndex = this.cboBurnSpeeds.Items.Count - 1;
                }
            }
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds designer-created components; it is disposed only on explicit
			// disposal, never from a finalizer.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Places the drive label and the combo-plus-Detect flow panel in row 0, the speed controls
        /// in row 1 and the help link in row 2, with the check boxes below. The alternate engine
        /// box shares chkEject_CheckedChanged, which only sets HasChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDVDDrive = new System.Windows.Forms.Label();
            this.lblMaxBurnSpeed = new System.Windows.Forms.Label();
            this.cboDrives = new System.Windows.Forms.ComboBox();
            this.cboBurnSpeeds = new System.Windows.Forms.ComboBox();
            this.chkVerify = new System.Windows.Forms.CheckBox();
            this.chkEject = new System.Windows.Forms.CheckBox();
            this.helpLink1 = new WelmeVio.Windows.Forms.Components.HelpLink();
            this.refreshButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.chkUseAlternateBurnMethod = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDVDDrive
            // 
            this.lblDVDDrive.AutoSize = true;
            this.lblDVDDrive.Location = new System.Drawing.Point(3, 6);
            this.lblDVDDrive.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblDVDDrive.Name = "lblDVDDrive";
            this.lblDVDDrive.Size = new System.Drawing.Size(70, 13);
            this.lblDVDDrive.TabIndex = 0;
            this.lblDVDDrive.Text = "Burner drive:";
            // 
            // lblMaxBurnSpeed
            // 
            this.lblMaxBurnSpeed.AutoSize = true;
            this.lblMaxBurnSpeed.Location = new System.Drawing.Point(3, 36);
            this.lblMaxBurnSpeed.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblMaxBurnSpeed.Name = "lblMaxBurnSpeed";
            this.lblMaxBurnSpeed.Size = new System.Drawing.Size(112, 13);
            this.lblMaxBurnSpeed.TabIndex = 3;
            this.lblMaxBurnSpeed.Text = "Maximum burn speed:";
            // 
            // cboDrives
            // 
            this.cboDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDrives.FormattingEnabled = true;
            this.cboDrives.Location = new System.Drawing.Point(3, 3);
            this.cboDrives.Name = "cboDrives";
            this.cboDrives.Size = new System.Drawing.Size(250, 21);
            this.cboDrives.TabIndex = 1;
            this.cboDrives.DropDown += new System.EventHandler(this.cboDrives_DropDown);
            this.cboDrives.SelectedIndexChanged += new System.EventHandler(this.cboDrives_SelectedIndexChanged);
            // 
            // cboBurnSpeeds
            // 
            this.cboBurnSpeeds.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBurnSpeeds.FormattingEnabled = true;
            this.cboBurnSpeeds.Location = new System.Drawing.Point(121, 33);
            this.cboBurnSpeeds.Name = "cboBurnSpeeds";
            this.cboBurnSpeeds.Size = new System.Drawing.Size(250, 21);
            this.cboBurnSpeeds.TabIndex = 4;
            this.cboBurnSpeeds.DropDown += new System.EventHandler(this.cboBurnSpeeds_DropDown);
            this.cboBurnSpeeds.SelectedIndexChanged += new System.EventHandler(this.cboBurnSpeeds_SelectedIndexChanged);
            // 
            // chkVerify
            // 
            this.chkVerify.AutoSize = true;
            this.chkVerify.Location = new System.Drawing.Point(5, 85);
            this.chkVerify.Name = "chkVerify";
            this.chkVerify.Size = new System.Drawing.Size(242, 17);
            this.chkVerify.TabIndex = 6;
            this.chkVerify.Text = "Verify the burned file (byte level comparison)";
            this.chkVerify.UseVisualStyleBackColor = true;
            this.chkVerify.CheckedChanged += new System.EventHandler(this.chkVerify_CheckedChanged);
            // 
            // chkEject
            // 
            this.chkEject.AutoSize = true;
            this.chkEject.Location = new System.Drawing.Point(5, 105);
            this.chkEject.Name = "chkEject";
            this.chkEject.Size = new System.Drawing.Size(102, 17);
            this.chkEject.TabIndex = 7;
            this.chkEject.Text = "Eject after burn";
            this.chkEject.UseVisualStyleBackColor = true;
            this.chkEject.CheckedChanged += new System.EventHandler(this.chkEject_CheckedChanged);
            // 
            // helpLink1
            // 
            this.helpLink1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpLink1.Location = new System.Drawing.Point(121, 60);
            this.helpLink1.Name = "helpLink1";
            this.helpLink1.Size = new System.Drawing.Size(238, 15);
            this.helpLink1.TabIndex = 5;
            this.helpLink1.Text = "Slower speeds can give more stable burning.";
            // 
            // refreshButton
            // 
            this.refreshButton.AutoSize = true;
            this.refreshButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.refreshButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.refreshButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.refreshButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.refreshButton.Location = new System.Drawing.Point(259, 2);
            this.refreshButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.refreshButton.MinimumSize = new System.Drawing.Size(75, 0);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(75, 23);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.Text = "Detect";
            this.refreshButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.refreshButton.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // chkUseAlternateBurnMethod
            // 
            this.chkUseAlternateBurnMethod.AutoSize = true;
            this.chkUseAlternateBurnMethod.Location = new System.Drawing.Point(5, 125);
            this.chkUseAlternateBurnMethod.Name = "chkUseAlternateBurnMethod";
            this.chkUseAlternateBurnMethod.Size = new System.Drawing.Size(355, 17);
            this.chkUseAlternateBurnMethod.TabIndex = 7;
            this.chkUseAlternateBurnMethod.Text = "Use alternate burn engine (select this only if the default engine fails)";
            this.chkUseAlternateBurnMethod.UseVisualStyleBackColor = true;
            this.chkUseAlternateBurnMethod.CheckedChanged += new System.EventHandler(this.chkEject_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblDVDDrive, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.helpLink1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblMaxBurnSpeed, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cboBurnSpeeds, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(515, 78);
            this.tableLayoutPanel1.TabIndex = 8;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.Controls.Add(this.cboDrives);
            this.flowLayoutPanel1.Controls.Add(this.refreshButton);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(118, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(397, 30);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // OpticalDriveOptionsControl
            // 
            this.Controls.Add(this.chkUseAlternateBurnMethod);
            this.Controls.Add(this.chkEject);
            this.Controls.Add(this.chkVerify);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.Name = "OpticalDriveOptionsControl";
            this.Size = new System.Drawing.Size(520, 149);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code

        /// <summary>
        /// This also fires on programmatic selection in LoadMe and PopulateDrives, so filling the
        /// lists marks the control as changed.
        /// </summary>
        private void cboDrives_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
            this.PopulateSpeeds();
        }

        private void chkVerify_CheckedChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
        }

        /// <summary>
        /// Also handles chkUseAlternateBurnMethod, so toggling the engine choice marks the control
        /// as changed.
        /// </summary>
        private void chkEject_CheckedChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
        }

        private void cboBurnSpeeds_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.HasChanged = true;
        }
		
		private void refreshButton_Click(object sender, EventArgs e)
		{
			// The Detect button always runs detection again, even if it already ran, replacing
			// driveDetails on success.
			this.DetectDrives(1000);
			this.PopulateDrives();
		}

        private void cboDrives_DropDown(object sender, EventArgs e)
        {
            // The first opening of the list triggers detection lazily. After a successful call
            // driveDetails is non-null, so later openings do nothing.
            if (this.driveDetails == null)
            {
                // no need to detect if this was previously done
                this.DetectDrives(1000);
                this.PopulateDrives();
            }
        }

        private void cboBurnSpeeds_DropDown(object sender, EventArgs e)
        {
            if (this.driveDetails == null)
            {
                // no need to detect if this was previously done
                this.DetectDrives(1000);
                this.PopulateDrives();
                // Unlike the drive list handler, this also refreshes the speeds so the list being
                // opened reflects the detected drive.
                this.PopulateSpeeds();
            }
        }

        #region IRunInDestinationUIContext Members

        /// <summary>
        /// Backup contexts show every option and switch to grow-only sizing. Restore and Recovery
        /// hide the speed and help rows and the three check boxes, then grow and shrink so the
        /// control collapses to the drive row. Any other kind leaves the layout unchanged.
        /// </summary>
        public void SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            switch (destinationUIContextKind)
            {
                case DestinationUIContextKind.Backup:
                case DestinationUIContextKind.BackupSimplified:
                    {
                        this.AutoSizeMode = AutoSizeMode.GrowOnly;
                        this.AutoSize = false;
                        this.chkUseAlternateBurnMethod.Visible = true;
                        this.chkEject.Visible = true;
                        this.chkVerify.Visible = true;
                        this.tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(lblMaxBurnSpeed), true);
                        this.tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(helpLink1), true);
                    }
                    break;

                case DestinationUIContextKind.Restore:
                case DestinationUIContextKind.Recovery:
                    {
                        this.tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(helpLink1), false);
                        this.tableLayoutPanel1.RowVisible(tableLayoutPanel1.GetRow(lblMaxBurnSpeed), false);
                        this.chkVerify.Visible = false;
                        this.chkEject.Visible = false;
                        this.chkUseAlternateBurnMethod.Visible = false;
                        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        this.AutoSize = true;
                    }
                    break;
            }
        }

        #endregion
    }
}
