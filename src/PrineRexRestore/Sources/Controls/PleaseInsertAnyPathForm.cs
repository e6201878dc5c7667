/*
 * This code is a dialog that asks the user where to find a backup, either in a disk folder or on a
 * tape drive, and then reports their choice. The caller first passes the backup's details to
 * SetSourceInfo, which fills in the fields and, for tape, locks the dialog to the tape option. The
 * banner form's button handler then validates the input and records Retry, Abort or Skip in a
 * field. After Retry, GetSourceInfo turns whichever input is selected into a new location on the
 * same SourceInfo object. Two CheckedChanged handlers show the label and input for the selected
 * medium and hide the others.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

#region Designer Required

using Globalization = WelmeVio.Globalization;

#endregion

#region Core

using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Core;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Restore.Sources.Controls;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Portable;
using PrineRexRestore.Controls.BackupSelection;

#endregion


namespace PrineRexRestore.Sources.Controls
{
	/// <summary>
	/// Dialog shown when a backup on disk or tape cannot be found. The caller passes the missing
	/// source in through SetSourceInfo, reads ResultResponse after the dialog closes, and on Retry
	/// gets the new location from GetSourceInfo.
	/// </summary>
	public class PleaseInsertAnyPathForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm, ISourceRetrieverForm
	{
		#region Globalization

		/// <summary>
		/// Each attribute names either a form property, or a control name and one of its
		/// properties, that the string below is meant for. The constructor passes this type to
		/// LocalizeControl once InitializeComponent has run.
		/// </summary>
		[Globalization.TargetedLocalizedSetting("Title")]
		private static string lsTitle = "Looking for backup...";
		[Globalization.TargetedLocalizedSetting("Text")]
		private static string lsText = "PrineRex - Restore";
		[Globalization.TargetedLocalizedSetting("OKButtonText")]
		private static string lsOKButtonText = "&Retry";
		[Globalization.TargetedLocalizedSetting("Description")]
		private static string lsDescription = "PrineRex cannot find the required backup";
		[Globalization.TargetedLocalizedSetting("CustomButtonText")]
		private static string lsCustomButtonText = "&Abort restore";
		[Globalization.TargetedLocalizedSetting("CancelButtonText")]
		private static string lsCancelButtonText = "&Skip";
		[Globalization.TargetedLocalizedSetting("resultLabel", "Text")]
		private static string lsResultLabelText = "<result>";
		[Globalization.TargetedLocalizedSetting("removeButton", "Text")]
		private static string lsRemoveButtonText = "Remove";
		[Globalization.TargetedLocalizedSetting("label3", "Text")]
		private static string lsLabel3Text = "If this backup is permanently unavailable click 'Remove' to remove it from PrineRex Restore.\r\nRemoving the record will not delete the backup.";
		[Globalization.TargetedLocalizedSetting("tapeLabel", "Text")]
		private static string lsTapeLabelText = "Device name:";
		[Globalization.TargetedLocalizedSetting("fileLabel", "Text")]
		private static string lsFileLabelText = "Folder path:";
		[Globalization.TargetedLocalizedSetting("tapeRadioButton", "Text")]
		private static string lsTapeRadioButtonText = "Tape drive";
		[Globalization.TargetedLocalizedSetting("fileRadioButton", "Text")]
		private static string lsFileRadioButtonText = "Local or remote disk";
		[Globalization.TargetedLocalizedSetting("fileBrowserTextBox", "BrowserMessage")]
		private static string lsFileBrowserTextBoxBrowserMessage = "Please locate your backup";
		[Globalization.TargetedLocalizedSetting("label1", "Text")]
		private static string lsLabel1Text = "Please locate the following backup:";

		#endregion

		#region Designer Required

		private System.Windows.Forms.RadioButton fileRadioButton;
		private System.Windows.Forms.RadioButton tapeRadioButton;
		private WelmeVio.Windows.Forms.Components.FolderBrowserTextBox fileBrowserTextBox;
		private System.Windows.Forms.Label fileLabel;
		private System.Windows.Forms.Label resultLabel;
		private DirectTapeSelectControl tapeDriveSelector;
		private System.Windows.Forms.Label tapeLabel;
		private Label label1;
		private BackupDetailsControl backupDetailsControl1;
		private Label label3;
		private WelmeVio.Windows.Forms.Components.CortexButton removeButton;
		private FlowLayoutPanel flowLayoutPanel1;
		private System.ComponentModel.IContainer components;

		#endregion

		#region Interface

		/// <summary>
		/// This is null until SetSourceInfo runs. GetSourceInfo dereferences it whenever either
		/// radio button is checked, and the disk button starts checked, so SetSourceInfo must come
		/// first.
		/// </summary>
		private SourceInfo info;
		/// <summary>
		/// This keeps the enum's default value until the button handler assigns Retry, Abort or
		/// Skip.
		/// </summary>
		private ResponseType resultResponse;
		public ResponseType ResultResponse { get { return resultResponse; } }

		/// <summary>
		/// Only the checked radio button's input replaces info.Location. The same info instance
		/// passed to SetSourceInfo is changed in place and returned, so the caller's object sees
		/// the new location too.
		/// </summary>
		public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
		{
			// Both buttons sit directly on the form, so they form one radio group and at most one
			// of them is checked. That means at most one of the two assignments runs. If neither
			// is checked, info comes back with its old Location.
			if (fileRadioButton.Checked)
			{
				// The original destination goes in as well, so the path-based destination can be
				// built from it rather than from the typed path alone.
				info.Location = SourceHelper.GetDestinationFromPath(fileBrowserTextBox.Text, FileCatalogue.MediumType.Local, originalDestination);
			}

			if (tapeRadioButton.Checked)
			{
				// Unlike the disk branch, this builds the location from the selector's two names
				// alone, and originalDestination is not used.
				info.Location = SourceHelper.GetDestinationFromTapeDevice(tapeDriveSelector.DriveName, tapeDriveSelector.SymbolicName);
			}

			return info;
		}

		/// <summary>
		/// Must be called before the dialog is shown. info.Location is cast with "as" and
		/// dereferenced without a check, so a location that does not implement
		/// IBackupDestinationWithDestinationPath throws here.
		/// </summary>
		public void SetSourceInfo(SourceInfo info)
		{
			this.info = info;
			// The catalogue is shown in the details panel so the user can tell which backup is
			// being asked for.
			backupDetailsControl1.Catalogue = info.Catalogue;

			var dest = info.Location as IBackupDestinationWithDestinationPath;

			// A tape backup locks the dialog to tape. The disk option is disabled so the user
			// cannot switch the medium away from tape.
			if (dest.InnerDestination is DirectTapeDrive)
			{
				var tape = dest.InnerDestination as DirectTapeDrive;

				// The stored names are copied in, so a Retry with no change gives GetSourceInfo
				// the same tape device back.
				tapeDriveSelector.DriveName = tape.DriveName;
				tapeDriveSelector.SymbolicName = tape.SymbolicName;
				fileRadioButton.Checked = false;
				fileRadioButton.Enabled = false;
				// Setting Checked raises tapeRadioButton_CheckedChanged, which shows the tape
				// selector. The radio group clears the file option and hides the folder box.
				tapeRadioButton.Checked = true;
			}
			else
			{
				// In the disk case the file radio button stays checked from its designer default.
				// The folder box stays visible and is prefilled, so Retry with no edit resubmits
				// the old path.
				fileBrowserTextBox.Text = dest.DisplayPath;
			}
		}

		#endregion

		#region Form Events

		public PleaseInsertAnyPathForm()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// This runs after InitializeComponent, so every control the settings target already
			// exists.
			Globalization.LocalizedSettings.LocalizeControl(this, typeof(PleaseInsertAnyPathForm));
		}

		#endregion

		#region Private Descendants

		/// <summary>
		/// Retry, Abort and Skip each record their own ResultResponse. Only Retry can keep the
		/// dialog open, by setting OkToClose to false when validation fails.
		/// </summary>
		private void PleaseInsertAnyPathForm_OnButtonClicked(object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e)
		{
			// For example, say tape is selected, ValidateMe passes and SymbolicName is empty. The
			// error label appears, OkToClose becomes false and resultResponse keeps whatever value
			// it had before.
			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.BtnOk)
			{
				if (ValidateMe())
				{
					if (fileRadioButton.Checked)
					{
						string path = fileBrowserTextBox.Text;
						// Writing the text back to the box has no visible effect. The disk branch
						// leaves OkToClose untouched, so ValidateMe's outcome alone decides
						// whether the dialog closes.
						fileBrowserTextBox.Text = path;

						// Retry is recorded only after ValidateMe has returned true.
						resultResponse = ResponseType.Retry;
					}
					else if (tapeRadioButton.Checked)
					{
						// The tape selector can pass validation with no drive chosen. An empty
						// symbolic name is therefore rejected here, with a message, instead of
						// letting the dialog close.
						if (!String.IsNullOrEmpty(tapeDriveSelector.SymbolicName))
						{
							// Only the tape branch sets OkToClose to true explicitly.
							e.OkToClose = true;
							resultResponse = ResponseType.Retry;
						}
						else
						{
							// This error text is not one of the localized settings, so it always
							// appears in English.
							resultLabel.Text = "Error: No tape drive selected.";
							resultLabel.Visible = true;
							e.OkToClose = false;
						}
					}
				}
				else
				{
					// A failed validation keeps the dialog open and leaves resultResponse
					// untouched. After a later click, the field holds only that button's choice.
					e.OkToClose = false;
				}
			}

			// These are separate if statements, but buttonClicked holds a single value, so only
			// one of them matches.
			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.BtnCustom)
			{
				resultResponse = ResponseType.Abort;
			}

			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.BtnCancel)
			{

				resultResponse = ResponseType.Skip;
			}
		}

		/// <summary>
		/// Toggling the group raises CheckedChanged on both the newly checked and the newly cleared
		/// button. This handler and the file handler together swap which input is visible.
		/// </summary>
		private void tapeRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			tapeLabel.Visible = tapeRadioButton.Checked;
			tapeDriveSelector.Visible = tapeRadioButton.Checked;
		}

		private void fileRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			fileLabel.Visible = fileRadioButton.Checked;
			fileBrowserTextBox.Visible = fileRadioButton.Checked;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// This sets the starting state. The disk radio button starts checked with its folder label
		/// and box visible. The tape label, tape selector and result label start hidden until a
		/// handler or SetSourceInfo shows them.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.backupDetailsControl1 = new PrineRexRestore.Controls.BackupSelection.BackupDetailsControl();
			this.label3 = new System.Windows.Forms.Label();
			this.removeButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.fileRadioButton = new System.Windows.Forms.RadioButton();
			this.tapeRadioButton = new System.Windows.Forms.RadioButton();
			this.fileBrowserTextBox = new WelmeVio.Windows.Forms.Components.FolderBrowserTextBox();
			this.fileLabel = new System.Windows.Forms.Label();
			this.resultLabel = new System.Windows.Forms.Label();
			this.tapeDriveSelector = new WelmeVio.BA.BackupDestinations.Portable.Controls.DirectTapeSelectControl();
			this.tapeLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.label1.Location = new System.Drawing.Point(15, 65);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 14);
			this.label1.TabIndex = 2009;
			this.label1.Text = "Please locate the following backup:";
			// 
			// backupDetailsControl1
			// 
			this.backupDetailsControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.backupDetailsControl1.BackColor = System.Drawing.Color.White;
			this.backupDetailsControl1.Location = new System.Drawing.Point(15, 85);
			this.backupDetailsControl1.Name = "backupDetailsControl1";
			this.backupDetailsControl1.Size = new System.Drawing.Size(330, 101);
			this.backupDetailsControl1.TabIndex = 2010;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.ForeColor = System.Drawing.Color.DimGray;
			this.label3.Location = new System.Drawing.Point(3, 15);
			this.label3.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(354, 39);
			this.label3.TabIndex = 2012;
			this.label3.Text = "If this backup is permanently unavailable click \'Remove\' to remove it from BackupA" +
    "ssist Restore.\r\nRemoving the record will not delete the backup.";
			this.label3.Visible = false;
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.removeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.removeButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.removeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.removeButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.removeButton.Location = new System.Drawing.Point(282, 57);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(75, 23);
			this.removeButton.TabIndex = 2011;
			this.removeButton.Text = "Remove";
			this.removeButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.removeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Visible = false;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.label3);
			this.flowLayoutPanel1.Controls.Add(this.removeButton);
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(40, 420);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(365, 83);
			this.flowLayoutPanel1.TabIndex = 2013;
			this.flowLayoutPanel1.Visible = false;
			// 
			// fileRadioButton
			// 
			this.fileRadioButton.AutoSize = true;
			this.fileRadioButton.Checked = true;
			this.fileRadioButton.ForeColor = System.Drawing.Color.Navy;
			this.fileRadioButton.Location = new System.Drawing.Point(16, 210);
			this.fileRadioButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
			this.fileRadioButton.Name = "fileRadioButton";
			this.fileRadioButton.Size = new System.Drawing.Size(120, 17);
			this.fileRadioButton.TabIndex = 2017;
			this.fileRadioButton.TabStop = true;
			this.fileRadioButton.Text = "Local or remote disk";
			this.fileRadioButton.UseVisualStyleBackColor = true;
			this.fileRadioButton.CheckedChanged += new System.EventHandler(this.fileRadioButton_CheckedChanged);
			// 
			// tapeRadioButton
			// 
			this.tapeRadioButton.AutoSize = true;
			this.tapeRadioButton.ForeColor = System.Drawing.Color.Navy;
			this.tapeRadioButton.Location = new System.Drawing.Point(16, 263);
			this.tapeRadioButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
			this.tapeRadioButton.Name = "tapeRadioButton";
			this.tapeRadioButton.Size = new System.Drawing.Size(76, 17);
			this.tapeRadioButton.TabIndex = 2018;
			this.tapeRadioButton.Text = "Tape drive";
			this.tapeRadioButton.UseVisualStyleBackColor = true;
			this.tapeRadioButton.CheckedChanged += new System.EventHandler(this.tapeRadioButton_CheckedChanged);
			// 
			// fileBrowserTextBox
			// 
			this.fileBrowserTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.fileBrowserTextBox.BrowserMessage = "Please locate your backup";
			this.fileBrowserTextBox.Location = new System.Drawing.Point(133, 231);
			this.fileBrowserTextBox.Name = "fileBrowserTextBox";
			this.fileBrowserTextBox.SetButtonVisible = false;
			this.fileBrowserTextBox.Size = new System.Drawing.Size(344, 24);
			this.fileBrowserTextBox.StartFolder = WelmeVio.IO.SpecialFolderType.Desktop;
			this.fileBrowserTextBox.TabIndex = 2019;
			this.fileBrowserTextBox.UseShortButtonName = false;
			// 
			// fileLabel
			// 
			this.fileLabel.AutoSize = true;
			this.fileLabel.Location = new System.Drawing.Point(32, 234);
			this.fileLabel.Margin = new System.Windows.Forms.Padding(19, 7, 0, 0);
			this.fileLabel.Name = "fileLabel";
			this.fileLabel.Size = new System.Drawing.Size(66, 13);
			this.fileLabel.TabIndex = 2022;
			this.fileLabel.Text = "Folder path:";
			// 
			// resultLabel
			// 
			this.resultLabel.AutoSize = true;
			this.resultLabel.ForeColor = System.Drawing.Color.Brown;
			this.resultLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.resultLabel.Location = new System.Drawing.Point(18, 316);
			this.resultLabel.Margin = new System.Windows.Forms.Padding(5, 5, 3, 0);
			this.resultLabel.Name = "resultLabel";
			this.resultLabel.Size = new System.Drawing.Size(50, 13);
			this.resultLabel.TabIndex = 2020;
			this.resultLabel.Text = "<result>";
			this.resultLabel.Visible = false;
			// 
			// tapeDriveSelector
			// 
			this.tapeDriveSelector.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tapeDriveSelector.DriveName = null;
			this.tapeDriveSelector.Location = new System.Drawing.Point(133, 283);
			this.tapeDriveSelector.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
			this.tapeDriveSelector.Name = "tapeDriveSelector";
			this.tapeDriveSelector.ShowLabel = false;
			this.tapeDriveSelector.Size = new System.Drawing.Size(344, 25);
			this.tapeDriveSelector.SymbolicName = null;
			this.tapeDriveSelector.TabIndex = 2023;
			this.tapeDriveSelector.Visible = false;
			// 
			// tapeLabel
			// 
			this.tapeLabel.AutoSize = true;
			this.tapeLabel.Location = new System.Drawing.Point(32, 287);
			this.tapeLabel.Margin = new System.Windows.Forms.Padding(19, 7, 0, 0);
			this.tapeLabel.Name = "tapeLabel";
			this.tapeLabel.Size = new System.Drawing.Size(72, 13);
			this.tapeLabel.TabIndex = 2021;
			this.tapeLabel.Text = "Device name:";
			this.tapeLabel.Visible = false;
			// 
			// PleaseInsertAnyPathForm
			// 
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.BtnOkCancelCustom;
			this.CancelButtonText = "&Skip";
			this.ClientSize = new System.Drawing.Size(496, 393);
			this.Controls.Add(this.fileRadioButton);
			this.Controls.Add(this.tapeRadioButton);
			this.Controls.Add(this.fileBrowserTextBox);
			this.Controls.Add(this.fileLabel);
			this.Controls.Add(this.resultLabel);
			this.Controls.Add(this.tapeDriveSelector);
			this.Controls.Add(this.tapeLabel);
			this.Controls.Add(this.backupDetailsControl1);
			this.Controls.Add(this.label1);
			this.CustomButtonText = "&Abort restore";
			this.Description = "PrineRex cannot find the required backup";
			this.Name = "PleaseInsertAnyPathForm";
			this.OKButtonText = "&Retry";
			this.Text = "PrineRex - Restore";
			this.Title = "Looking for backup...";
			this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.PleaseInsertAnyPathForm_OnButtonClicked);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.backupDetailsControl1, 0);
			this.Controls.SetChildIndex(this.tapeLabel, 0);
			this.Controls.SetChildIndex(this.tapeDriveSelector, 0);
			this.Controls.SetChildIndex(this.resultLabel, 0);
			this.Controls.SetChildIndex(this.fileLabel, 0);
			this.Controls.SetChildIndex(this.fileBrowserTextBox, 0);
			this.Controls.SetChildIndex(this.tapeRadioButton, 0);
			this.Controls.SetChildIndex(this.fileRadioButton, 0);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
