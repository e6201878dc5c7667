/*
 * Edits a direct-attached tape drive destination as a WinForms settings panel. Detected drive
 * names fill a combo box, and each drive's device path is built from its position in that list.
 * The panel binds the drive, eject and block-size options to the DirectTapeDrive setting, and
 * stores the block size in per-drive TapeSettings keyed by the same position. The usual sequence
 * is: the constructor receives the setting, LoadMe detects drives and restores choices, edits
 * raise HasChanged, ValidateMe requires a selection, and SaveMe writes back. LoadMe, SaveMe and
 * the auto-detect handler dereference setting, which only the second constructor assigns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Helpers;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
	/// <summary>
	/// The IRunInDestinationUIContext member is SetDestinationUIContextKind, which switches option
	/// visibility between backup and restore contexts.
	/// </summary>
	[WelmeVio.Settings.SettingContext("Tape options, used in the wizard", "JS_desttape.jpg")]
	public class DirectTapeOptionsControl : WelmeVio.Windows.Forms.Components.SettingContainer, IRunInDestinationUIContext
	{
		/// <summary>
		/// Each targeted string pairs with a control name and its Text property, matching the names
		/// given to the controls in InitializeComponent; the literal is the default text.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"label_kb",
			"Text"
		})]
		private static string lsLabel_kbText = "kb";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"label_TypicalBlockSizes",
			"Text"
		})]
		private static string lsLabel_TypicalBlockSizesText = "Typically 64, 128, 256, 512, ...";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"checkBox_blockSizeAutoDetect",
			"Text"
		})]
		private static string lsCheckBox_blockSizeAutoDetectText = "Auto detect";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"label_BlockSize",
			"Text"
		})]
		private static string lsLabel1Text = "Block size :";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"chkEject",
			"Text"
		})]
		private static string lsChkEjectText = "Allow eject of media after backup";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"lblSymbolicName",
			"Text"
		})]
		private static string lsLblSymbolicNameText = "Connected as \\\\.\\tape0";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"lblDeviceName",
			"Text"
		})]
		private static string lsLblDeviceNameText = "Device name:";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[]
		{
			"btnDetect",
			"Text"
		})]
		private static string lsBtnDetectText = "Detect";
		/// <summary>
		/// These untargeted strings are used directly in code: in message boxes, the symbolic-name
		/// label and the validation error.
		/// </summary>
		[WelmeVio.Globalization.LocalizedSetting]
		private static string lsNoTapeDrivesDetected = "No tape drives detected";
		/// <summary>
		/// The {0} receives the saved drive name when the Load handler reports a missing drive.
		/// </summary>
		[WelmeVio.Globalization.LocalizedSetting, WelmeVio.Globalization.LocalizedSettingVerification(1, new string[]
		{

		})]
		private static string lsTapeDriveNotFound = "Your selected tape drive {0} could not be detected. Please make sure it is connected and operational.";
		/// <summary>
		/// The {0} receives the path produced by BuildSymbolicName, such as \\.\tape1.
		/// </summary>
		[WelmeVio.Globalization.LocalizedSetting, WelmeVio.Globalization.LocalizedSettingVerification(1, new string[]
		{

		})]
		private static string lsConnectedAs = "Connected as {0}";
		[WelmeVio.Globalization.LocalizedSetting]
		private static string vsNoTapeDriveSelected = "Please select a tape drive";
		private CheckBox chkEject;
		private WelmeVio.BA.BackupDestinations.Portable.Controls.TapeAppendControl tapeAppendControl1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Label label_BlockSize;
		private System.Windows.Forms.NumericUpDown numericUpDown_BlockSize;
		private System.Windows.Forms.CheckBox checkBox_blockSizeAutoDetect;
		private Label label_TypicalBlockSizes;
		private Label label_kb;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		/// <summary>
		/// Starts true, agreeing with the DefaultValue attribute on EjectOptionAvailable.
		/// </summary>
		private bool ejectOptionAvailable = true;
		/// <summary>
		/// This is the destination being edited. The same instance is handed to tapeAppendControl1,
		/// so both controls work on one object.
		/// </summary>
		private DirectTapeDrive setting;
		private System.Windows.Forms.ComboBox cboDeviceName;
		private WelmeVio.Windows.Forms.Components.CortexButton btnDetect;
		private System.Windows.Forms.Label lblDeviceName;
		private System.Windows.Forms.Label lblSymbolicName;
		/// <summary>
		/// LoadMe sets this when the saved drive is not among those detected. It is read only by
		/// the Load handler and is never cleared.
		/// </summary>
		private bool noMatch;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Leaves setting and tapeAppendControl1.Setting unassigned.
		/// </summary>
		public DirectTapeOptionsControl()
		{
			this.InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeOptionsControl));
		}
		/// <summary>
		/// Localization runs after InitializeComponent so that the named controls exist when their
		/// text is applied.
		/// </summary>
		public DirectTapeOptionsControl(DirectTapeDrive setting)
		{
			this.InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeOptionsControl));
			this.setting = setting;
			this.tapeAppendControl1.Setting = setting;
		}
		[System.ComponentModel.DefaultValue(true)]
		public bool EjectOptionAvailable
		{
			get
			{
				return this.ejectOptionAvailable;
			}
			set
			{
				// Visibility follows the flag right away, but SetDestinationUIContextKind can hide
				// the box again in restore and recovery regardless of this value.
				this.chkEject.Visible = value;
				this.ejectOptionAvailable = value;
			}
		}
		/// <summary>
		/// Detection runs silently first so the combo has items to match against. The saved drive,
		/// label, eject flag and block size are then restored before the base LoadMe runs.
		/// </summary>
		public override void LoadMe()
		{
			this.DetectTapeDrives(false);
			// A blank setting keeps whatever DetectTapeDrives selected, which is the first drive
			// when any exist.
			if (!this.setting.IsBlank)
			{
				bool savedDriveFound = false;
				for (int i = 0; i < this.cboDeviceName.Items.Count; i++)
				{
					// First pass wants both the name and the device number to match, so with two
					// identical drive models the one saved earlier is preferred.
					if ((string)this.cboDeviceName.Items[i] == this.setting.DriveName && this.BuildSymbolicName(i) == this.setting.SymbolicName)
					{
						this.cboDeviceName.SelectedIndex = i;
						savedDriveFound = true;
						break;
					}
				}
				if (!savedDriveFound)
				{
					// Fallback matches on name only, for when the drive has moved to a different
					// device number since the setting was saved.
					for (int j = 0; j < this.cboDeviceName.Items.Count; j++)
					{
						if ((string)this.cboDeviceName.Items[j] == this.setting.DriveName)
						{
							this.cboDeviceName.SelectedIndex = j;
							savedDriveFound = true;
							break;
						}
					}
				}
				// Neither pass found the saved drive. The warning is deferred to the Load event,
				// since a message box needs the control to be shown.
				if (!savedDriveFound)
				{
					this.noMatch = true;
					base.HasChanged = true;
				}
			}
			// Called explicitly so the label is right even when no selection event fired, and
			// blank when the list is empty.
			this.SetSymbolicNameLabel();
			this.chkEject.Checked = this.setting.EjectAfterBackup;
			this.checkBox_blockSizeAutoDetect.Checked = this.setting.AutoDetectBlockSize;
			this.numericUpDown_BlockSize.Enabled = !this.setting.AutoDetectBlockSize;
			// The per-drive tape settings are keyed by the combo index as text, the same number
			// used in the symbolic name, so reordered detection results point at another drive's
			// settings.
			WelmeVio.Tape.TapeSettings tapeSettings = new WelmeVio.Tape.TapeSettings(this.cboDeviceName.SelectedIndex.ToString());
			if (this.setting.AutoDetectBlockSize)
			{
				this.numericUpDown_BlockSize.Value = 0m;
			}
			else
			{
				// The stored override is in bytes and the spinner shows kilobytes; 131072 bytes
				// shows as 128. Integer division drops any remainder below 1024.
				this.numericUpDown_BlockSize.Value = (decimal)(tapeSettings.OverrideTapeBlockSize / 1024u);
			}
			// The typical-sizes hint is shown only while the spinner can be edited.
			this.label_TypicalBlockSizes.Visible = this.numericUpDown_BlockSize.Enabled;
			base.LoadMe();
		}
		public override void SaveMe()
		{
			// With nothing selected only the names are cleared; the block size is not saved, since
			// there is no index to key it by.
			if (this.cboDeviceName.SelectedIndex == -1)
			{
				this.setting.DriveName = string.Empty;
				this.setting.SymbolicName = string.Empty;
			}
			else
			{
				// For a DropDownList combo, Text is the selected item's string, which is the same
				// value LoadMe compares with DriveName.
				this.setting.DriveName = this.cboDeviceName.Text;
				this.setting.SymbolicName = this.BuildSymbolicName(this.cboDeviceName.SelectedIndex);
				WelmeVio.Tape.TapeSettings tapeSettings = new WelmeVio.Tape.TapeSettings(this.cboDeviceName.SelectedIndex.ToString());
				if (this.checkBox_blockSizeAutoDetect.Checked)
				{
					// Zero is the stored marker for auto-detect, matching the zero the spinner
					// shows while auto-detect is checked.
					tapeSettings.OverrideTapeBlockSize = 0u;
				}
				else
				{
					// Kilobytes back to bytes for storage: 256 becomes 262144. The spinner's
					// maximum of 16384 gives 16777216, well inside uint.
					tapeSettings.OverrideTapeBlockSize = (uint)(this.numericUpDown_BlockSize.Value * 1024m);
				}
				tapeSettings.Save();
			}
			// Eject is saved whether or not a drive is selected.
			this.setting.EjectAfterBackup = this.chkEject.Checked;
			base.SaveMe();
		}
		/// <summary>
		/// The missing-selection error is added, but the return value is still left to the base
		/// class.
		/// </summary>
		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			// -1 means nothing is selected, which also happens when no tape drives were detected.
			if (this.cboDeviceName.SelectedIndex == -1)
			{
				errorStringList.Add(WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeOptionsControl.vsNoTapeDriveSelected);
			}
			return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
		}
		/// <summary>
		/// The device number is the drive's position in the detected list, e.g. index 2 gives
		/// \\.\tape2.
		/// </summary>
		private string BuildSymbolicName(int tapeDeviceNumber)
		{
			return "\\\\.\\tape" + tapeDeviceNumber.ToString();
		}
		/// <summary>
		/// showPopup is true only from the Detect button. LoadMe passes false, so loading a panel
		/// with no drives shows no message.
		/// </summary>
		private void DetectTapeDrives(bool showPopup)
		{
			// Captured before the list is cleared, because clearing resets SelectedIndex to -1.
			int selectedIndex = this.cboDeviceName.SelectedIndex;
			string[] tapeDriveNames = WelmeVio.IO.Devcon.FindTapeDrives();
			// With no drives found the old list is left as it was, so a Detect click that finds
			// nothing keeps the previous entries and selection.
			if (tapeDriveNames.Length == 0)
			{
				if (showPopup)
				{
					MessageBox.Show(this, WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeOptionsControl.lsNoTapeDrivesDetected, "PrineRex - Destination", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			else
			{
				this.cboDeviceName.Items.Clear();
				foreach (string name in tapeDriveNames)
				{
					this.cboDeviceName.Items.Add(name);
				}
			}
			// Suppose index 3 was selected and detection now returns two drives: the selection
			// falls back to 0. With no drives at all, nothing is selected.
			if (selectedIndex == -1)
			{
				if (this.cboDeviceName.Items.Count > 0)
				{
					this.cboDeviceName.SelectedIndex = 0;
				}
			}
			else
			{
				// Keeps the same position rather than the same name, so after a re-detect the
				// selection can land on a different drive if the order changed.
				if (this.cboDeviceName.Items.Count > selectedIndex)
				{
					this.cboDeviceName.SelectedIndex = selectedIndex;
				}
				else
				{
					if (this.cboDeviceName.Items.Count > 0)
					{
						this.cboDeviceName.SelectedIndex = 0;
					}
				}
			}
			this.SetSymbolicNameLabel();
		}
		/// <summary>
		/// Shows "Connected as" with the path for the selected position, or clears the label when
		/// the index is -1.
		/// </summary>
		private void SetSymbolicNameLabel()
		{
			if (this.cboDeviceName.SelectedIndex >= 0)
			{
				this.lblSymbolicName.Text = string.Format(WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeOptionsControl.lsConnectedAs, this.BuildSymbolicName(this.cboDeviceName.SelectedIndex));
				return;
			}
			this.lblSymbolicName.Text = string.Empty;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The outer table holds the drive row, the symbolic label, the eject box and a nested
		/// one-row block-size table, and the append control is docked below. The spinner starts
		/// disabled with auto-detect checked. It steps by 2 from the default minimum of 0 up to
		/// 16384 kb.
		/// </summary>
		private void InitializeComponent()
		{
			this.cboDeviceName = new System.Windows.Forms.ComboBox();
			this.btnDetect = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.lblDeviceName = new System.Windows.Forms.Label();
			this.lblSymbolicName = new System.Windows.Forms.Label();
			this.chkEject = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.label_BlockSize = new System.Windows.Forms.Label();
			this.label_TypicalBlockSizes = new System.Windows.Forms.Label();
			this.label_kb = new System.Windows.Forms.Label();
			this.numericUpDown_BlockSize = new System.Windows.Forms.NumericUpDown();
			this.checkBox_blockSizeAutoDetect = new System.Windows.Forms.CheckBox();
			this.tapeAppendControl1 = new WelmeVio.BA.BackupDestinations.Portable.Controls.TapeAppendControl();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_BlockSize)).BeginInit();
			base.SuspendLayout();
			this.cboDeviceName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cboDeviceName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDeviceName.FormattingEnabled = true;
			this.cboDeviceName.Location = new System.Drawing.Point(81, 3);
			this.cboDeviceName.Name = "cboDeviceName";
			this.cboDeviceName.Size = new System.Drawing.Size(402, 21);
			this.cboDeviceName.TabIndex = 0;
			this.cboDeviceName.SelectedIndexChanged += new System.EventHandler(this.cboDeviceName_SelectedIndexChanged);
			this.btnDetect.AutoSize = true;
			this.btnDetect.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
			this.btnDetect.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDetect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDetect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btnDetect.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnDetect.Location = new System.Drawing.Point(489, 2);
			this.btnDetect.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
			this.btnDetect.MinimumSize = new System.Drawing.Size(75, 0 );
			this.btnDetect.Name = "btnDetect";
			this.btnDetect.Size = new System.Drawing.Size(75, 23);
			this.btnDetect.TabIndex = 3;
			this.btnDetect.Text = "Detect";
			this.btnDetect.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnDetect.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
			this.btnDetect.UseVisualStyleBackColor = true;
			this.btnDetect.Click += new System.EventHandler(this.btnDetect_Click);
			this.lblDeviceName.AutoSize = true;
			this.lblDeviceName.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.lblDeviceName.Location = new System.Drawing.Point(3, 6);
			this.lblDeviceName.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblDeviceName.Name = "lblDeviceName";
			this.lblDeviceName.Size = new System.Drawing.Size(72, 13);
			this.lblDeviceName.TabIndex = 4;
			this.lblDeviceName.Text = "Device name:";
			this.lblSymbolicName.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.lblSymbolicName.AutoSize = true;
			this.lblSymbolicName.ForeColor = System.Drawing.Color.DimGray;
			this.lblSymbolicName.Location = new System.Drawing.Point(363, 30);
			this.lblSymbolicName.Name = "lblSymbolicName";
			this.lblSymbolicName.Size = new System.Drawing.Size(120, 13);
			this.lblSymbolicName.TabIndex = 5;
			this.lblSymbolicName.Text = "Connected as \\\\.\\tape0";
			this.chkEject.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.chkEject, 2);
			this.chkEject.Location = new System.Drawing.Point(4, 45);
			this.chkEject.Margin = new System.Windows.Forms.Padding(4, 0, 3, 3);
			this.chkEject.Name = "chkEject";
			this.chkEject.Size = new System.Drawing.Size(186, 17);
			this.chkEject.TabIndex = 7;
			this.chkEject.Text = "Allow eject of media after backup";
			this.chkEject.UseVisualStyleBackColor = true;
			this.chkEject.CheckedChanged += new System.EventHandler(this.chkEject_CheckedChanged);
			this.tableLayoutPanel1.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.lblDeviceName, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.lblSymbolicName, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.cboDeviceName, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.btnDetect, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.chkEject, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 3);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0 );
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.MaximumSize = new System.Drawing.Size(600, 100 );
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22f));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(567, 95 );
			this.tableLayoutPanel1.TabIndex = 8;
			this.tableLayoutPanel2.ColumnCount = 5;
			this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel2, 3);
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.Controls.Add(this.label_BlockSize, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.label_TypicalBlockSizes, 4, 0);
			this.tableLayoutPanel2.Controls.Add(this.label_kb, 3, 0);
			this.tableLayoutPanel2.Controls.Add(this.numericUpDown_BlockSize, 2, 0);
			this.tableLayoutPanel2.Controls.Add(this.checkBox_blockSizeAutoDetect, 1, 0);
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 65 );
			this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.Size = new System.Drawing.Size(567, 22 );
			this.tableLayoutPanel2.TabIndex = 9;
			this.label_BlockSize.AutoSize = true;
			this.label_BlockSize.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.label_BlockSize.Location = new System.Drawing.Point(3, 4);
			this.label_BlockSize.Margin = new System.Windows.Forms.Padding(3, 4, 0, 0);
			this.label_BlockSize.Name = "label_BlockSize";
			this.label_BlockSize.Size = new System.Drawing.Size(59, 13);
			this.label_BlockSize.TabIndex = 8;
			this.label_BlockSize.Text = "Block size :";
			this.label_TypicalBlockSizes.AutoSize = true;
			this.label_TypicalBlockSizes.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.label_TypicalBlockSizes.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label_TypicalBlockSizes.Location = new System.Drawing.Point(250, 2);
			this.label_TypicalBlockSizes.Margin = new System.Windows.Forms.Padding(10, 2, 0, 0);
			this.label_TypicalBlockSizes.Name = "label_TypicalBlockSizes";
			this.label_TypicalBlockSizes.Size = new System.Drawing.Size(157, 13);
			this.label_TypicalBlockSizes.TabIndex = 11;
			this.label_TypicalBlockSizes.Text = "Typically 64, 128, 256, 512, ...";
			this.label_TypicalBlockSizes.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.label_TypicalBlockSizes.Visible = false;
			this.label_kb.AutoSize = true;
			this.label_kb.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.label_kb.Location = new System.Drawing.Point(222, 4);
			this.label_kb.Margin = new System.Windows.Forms.Padding(1, 4, 0, 0);
			this.label_kb.Name = "label_kb";
			this.label_kb.Size = new System.Drawing.Size(18, 13);
			this.label_kb.TabIndex = 12;
			this.label_kb.Text = "kb";
			this.numericUpDown_BlockSize.Enabled = false;
			this.numericUpDown_BlockSize.Increment = new decimal(new int[]
			{
				2,
				0,
				0,
				0
			});
			this.numericUpDown_BlockSize.Location = new System.Drawing.Point(165, 0);
			this.numericUpDown_BlockSize.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
			this.numericUpDown_BlockSize.Maximum = new decimal(new int[]
			{
				16384,
				0,
				0,
				0
			});
			this.numericUpDown_BlockSize.Name = "numericUpDown_BlockSize";
			this.numericUpDown_BlockSize.Size = new System.Drawing.Size(56, 21);
			this.numericUpDown_BlockSize.TabIndex = 9;
			this.numericUpDown_BlockSize.ValueChanged += new System.EventHandler(this.numericUpDown_BlockSize_ValueChanged);
			this.checkBox_blockSizeAutoDetect.AutoSize = true;
			this.checkBox_blockSizeAutoDetect.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBox_blockSizeAutoDetect.Checked = true;
			this.checkBox_blockSizeAutoDetect.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox_blockSizeAutoDetect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.checkBox_blockSizeAutoDetect.Location = new System.Drawing.Point(72, 3);
			this.checkBox_blockSizeAutoDetect.Margin = new System.Windows.Forms.Padding(10, 3, 0, 0);
			this.checkBox_blockSizeAutoDetect.Name = "checkBox_blockSizeAutoDetect";
			this.checkBox_blockSizeAutoDetect.Size = new System.Drawing.Size(83, 17);
			this.checkBox_blockSizeAutoDetect.TabIndex = 8;
			this.checkBox_blockSizeAutoDetect.Text = "Auto detect";
			this.checkBox_blockSizeAutoDetect.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBox_blockSizeAutoDetect.UseVisualStyleBackColor = true;
			this.checkBox_blockSizeAutoDetect.CheckedChanged += new System.EventHandler(this.checkBox_blockSizeAutoDetect_CheckedChanged);
			this.tapeAppendControl1.AutoSize = true;
			this.tapeAppendControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tapeAppendControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tapeAppendControl1.Enabled = false;
			this.tapeAppendControl1.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.tapeAppendControl1.Location = new System.Drawing.Point(0, 95 );
			this.tapeAppendControl1.MaximumSize = new System.Drawing.Size(690, 70 );
			this.tapeAppendControl1.Name = "tapeAppendControl1";
			this.tapeAppendControl1.ScrollLocked = false;
			this.tapeAppendControl1.Size = new System.Drawing.Size(582, 61 );
			this.tapeAppendControl1.TabIndex = 9;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			base.Controls.Add(this.tapeAppendControl1);
			base.Controls.Add(this.tableLayoutPanel1);
			base.Name = "DirectTapeOptionsControl";
			base.Size = new System.Drawing.Size(582, 156);
			base.Load += new System.EventHandler(this.DirectTapeOptionsControl_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_BlockSize)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
		/// <summary>
		/// The selection is kept by position, as DetectTapeDrives describes, and a popup is shown
		/// only if no drives are found.
		/// </summary>
		private void btnDetect_Click(object sender, System.EventArgs e)
		{
			this.DetectTapeDrives(true);
		}
		/// <summary>
		/// Fires on user picks and also when code changes SelectedIndex, as in LoadMe and
		/// DetectTapeDrives, so those paths mark the panel changed too.
		/// </summary>
		private void cboDeviceName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			base.HasChanged = true;
			this.SetSymbolicNameLabel();
		}
		private void chkEject_CheckedChanged(object sender, System.EventArgs e)
		{
			base.HasChanged = true;
		}
		/// <summary>
		/// WinForms raises Load once, when the control is first shown, so the missing-drive warning
		/// appears at most once per panel instance.
		/// </summary>
		private void DirectTapeOptionsControl_Load(object sender, System.EventArgs e)
		{
			if (this.noMatch)
			{
				MessageBox.Show(this, string.Format(WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeOptionsControl.lsTapeDriveNotFound, this.setting.DriveName), "PrineRex - Destination", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				// HasChanged is raised again only when a substitute drive was selected, so saving
				// replaces the missing drive with it.
				if (this.cboDeviceName.SelectedIndex > -1)
				{
					base.HasChanged = true;
				}
			}
		}
		private void checkBox_blockSizeAutoDetect_CheckedChanged(object sender, System.EventArgs e)
		{
			// This writes to the setting immediately, not in SaveMe, so it persists even if the
			// rest of the panel is not saved.
			this.setting.AutoDetectBlockSize = this.checkBox_blockSizeAutoDetect.Checked;
			if (this.checkBox_blockSizeAutoDetect.Checked)
			{
				// Setting the value raises ValueChanged, which also marks the panel changed.
				this.numericUpDown_BlockSize.Value = 0m;
			}
			// Unchecking leaves the spinner at 0 until it is edited. If saved that way, SaveMe
			// stores 0 with AutoDetectBlockSize false, and LoadMe later shows 0 in an enabled
			// spinner.
			this.numericUpDown_BlockSize.Enabled = !this.checkBox_blockSizeAutoDetect.Checked;
			this.label_TypicalBlockSizes.Visible = this.numericUpDown_BlockSize.Enabled;
			base.HasChanged = true;
		}
		private void numericUpDown_BlockSize_ValueChanged(object sender, System.EventArgs e)
		{
			base.HasChanged = true;
		}
		/// <summary>
		/// Backup contexts show the eject, block size and append options. Restore and recovery hide
		/// them, and other kinds leave visibility unchanged.
		/// </summary>
		public void SetDestinationUIContextKind(WelmeVio.BA.BackupDestinations.DestinationUIContextKind destinationUIContextKind)
		{
			switch (destinationUIContextKind)
			{
				case WelmeVio.BA.BackupDestinations.DestinationUIContextKind.Backup:
				case WelmeVio.BA.BackupDestinations.DestinationUIContextKind.BackupSimplified:
					// Reading EjectOptionAvailable means a panel configured without eject keeps
					// the box hidden in backup contexts as well.
					this.chkEject.Visible = this.EjectOptionAvailable;
					// tableLayoutPanel2 has a single row holding the label, checkbox, spinner and
					// hint, so this shows or hides every block-size control at once.
					tableLayoutPanel2.RowVisible(tableLayoutPanel2.GetRow(label_BlockSize), true );
					tapeAppendControl1.Visible = true;
					return;
				case WelmeVio.BA.BackupDestinations.DestinationUIContextKind.Restore:
				case WelmeVio.BA.BackupDestinations.DestinationUIContextKind.Recovery:
					this.tapeAppendControl1.Visible = false;
					tableLayoutPanel2.RowVisible(tableLayoutPanel2.GetRow(label_BlockSize), false);
					this.chkEject.Visible = false;
					return;
				default:
					return;
			}
		}
	}
}
