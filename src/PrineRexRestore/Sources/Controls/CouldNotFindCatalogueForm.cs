/*
 * A modal banner dialog shown when the backup location was reached but the backup itself was not
 * found. It lets the user retry, skip, abort or browse for the backup. The caller passes in a
 * SourceInfo through SetSourceInfo or Info, which also hands its catalogue to the details control.
 * The caller then shows the form through ISourceRetrieverForm.ShowDialog and reads ResultResponse
 * and GetSourceInfo afterwards. Banner button clicks set the response, while Browse copies both
 * response and dialog result from PleaseInsertHardDiskForm. The static localized fields hold
 * English text that LocalizedSettings applies after the designer layout.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

using WelmeVio.Globalization;
using WelmeVio.FileCatalogue;

using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Restore.Sources.Controls;

namespace PrineRexRestore.Sources.Controls
{
	public class CouldNotFindCatalogueForm : BannerForm, ISourceRetrieverForm
	{
		private System.Windows.Forms.Label label1;
		private WelmeVio.Windows.Forms.Components.CortexButton removeButton;
        private WelmeVio.Windows.Forms.Components.CortexButton browseButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private PrineRexRestore.Controls.BackupSelection.BackupDetailsControl backupDetailsControl1;
		/// <summary>
		/// Written only by the Info setter, and read by browseButton_Click to seed the browse form.
		/// </summary>
		private SourceInfo info;
		private System.ComponentModel.IContainer components = null;

		public CouldNotFindCatalogueForm()
		{
			InitializeComponent();
            // Localization runs after InitializeComponent so that it replaces the designer's text.
            LocalizedSettings.LocalizeControl(this, typeof(CouldNotFindCatalogueForm));
		}

        public SourceInfo Info
		{
			get
			{				
				return info;
			}
			set
			{
                // value.Catalogue is read before info is assigned, so a null value throws and
                // leaves info unchanged.
                backupDetailsControl1.Catalogue = value.Catalogue;
				info = value;
				
			}
		}


		#region XPPanel

		/// <summary>
		/// Only managed components are released, and only when disposing is true.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		/// <summary>
		/// Designer layout: the banner's OK, Cancel and Custom buttons are relabelled Retry, Skip
		/// and Abort restore, and OnButtonClicked is wired to the handler that maps them to
		/// responses.
		/// </summary>
		private void InitializeComponent()
		{
			label1 = new System.Windows.Forms.Label();
            removeButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            browseButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			label2 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			backupDetailsControl1 = new PrineRexRestore.Controls.BackupSelection.BackupDetailsControl();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(25, 70);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(380, 55);
			this.label1.TabIndex = 2007;
			this.label1.Text = "PrineRex has successfully connected to your backup location, but is unable to" +
    " find the backup.  It is likely that either the wrong media is inserted or the b" +
    "ackup has been deleted.";
			// 
			// removeButton
			// 
			this.removeButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.removeButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.removeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.removeButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.removeButton.Location = new System.Drawing.Point(25, 305);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(100, 23);
			this.removeButton.TabIndex = 2008;
			this.removeButton.Text = "Remove";
            this.removeButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.removeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.removeButton.UseVisualStyleBackColor = true;
			// 
			// browseButton
			// 
			this.browseButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.browseButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.browseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.browseButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.browseButton.Location = new System.Drawing.Point(25, 255);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(100, 23);
			this.browseButton.TabIndex = 2008;
			this.browseButton.Text = "Browse";
            this.browseButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.browseButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.DimGray;
			this.label2.Location = new System.Drawing.Point(30, 280);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(220, 13);
			this.label2.TabIndex = 2009;
			this.label2.Text = "Click \'Browse\' to manually locate the backup.";
			// 
			// label3
			// 
			this.label3.ForeColor = System.Drawing.Color.DimGray;
			this.label3.Location = new System.Drawing.Point(30, 330);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(383, 50);
			this.label3.TabIndex = 2009;
			this.label3.Text = "Click \'Remove\' to remove all records of this backup from PrineRex Restore.";
			// 
			// backupDetailsControl1
			// 
			this.backupDetailsControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.backupDetailsControl1.Location = new System.Drawing.Point(25, 125);
			this.backupDetailsControl1.Name = "backupDetailsControl1";
			this.backupDetailsControl1.Size = new System.Drawing.Size(380, 125);
			this.backupDetailsControl1.TabIndex = 2010;
			// 
			// CouldNotFindCatalogueForm
			// 
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OK | WelmeVio.Windows.Forms.Components.BannerFormType.Cancel | WelmeVio.Windows.Forms.Components.BannerFormType.Custom;
            this.CancelButtonText = "&Skip";
			this.ClientSize = new System.Drawing.Size(419, 423);
			this.Controls.Add(this.backupDetailsControl1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.label1);
			this.CustomButtonText = "&Abort restore";
			this.Description = "Backup not found on destination";
			this.Name = "CouldNotFindCatalogueForm";
            this.OKButtonText = "&Retry";
			this.Text = "PrineRex - Restore";
			this.Title = "Looking for backup...";
			this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.CouldNotFindCatalogueForm_OnButtonClicked);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.removeButton, 0);
			this.Controls.SetChildIndex(this.browseButton, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this.backupDetailsControl1, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region SourceRetrieverForm Members
		/// <summary>
		/// Returns the info given to SetSourceInfo, or to Info. The destination argument is not
		/// used.
		/// </summary>
		public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
		{
			return this.Info;			
		}

		/// <summary>
		/// Goes through the Info setter so the details control shows the same catalogue, so a null
		/// info throws here.
		/// </summary>
		public void SetSourceInfo(SourceInfo info)
		{
			this.Info = info;
		} 
		#endregion

		/// <summary>
		/// Holds the default ResponseType value until a banner button handler or the browse form
		/// sets it.
		/// </summary>
		public ResponseType ResultResponse 
		{ 
			get { return resultResponse; } 
		}
		private ResponseType resultResponse;


		#region welmeVio.localization

		// localized setting ...
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[1]{"Title"})]
		private static string lsTitle = "Looking for backup...";
		/// <summary>
		/// A one-element path names a property of the form itself, such as Title or OKButtonText. A
		/// two-element path names a child control and its property.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[1]{"Text"})]
		private static string lsText = "PrineRex - Restore";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[1]{"OKButtonText"})]
		private static string lsOKButtonText = "&Retry";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[1]{"Description"})]
		private static string lsDescription = "Backup not found on destination";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[1]{"CustomButtonText"})]
		private static string lsCustomButtonText = "&Abort restore";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[1] { "CancelButtonText" })]
		private static string lsCancelButtonText = "&Skip";
        /// <summary>
        /// Each attribute's path names a control and property on this form. A renamed control must
        /// be renamed here as well, or its text stays in English.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "label3", "Text" })]
        private static string lsLabel3Text = "Click 'Remove' to remove all records of this backup from PrineRex Restore.";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "label2", "Text" })]
        private static string lsLabel2Text = "Click 'Browse' to manually locate the backup.";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "browseButton", "Text" })]
        private static string lsBrowseButtonText = "Browse";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "removeButton", "Text" })]
        private static string lsRemoveButtonText = "Remove";
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[2]{"label1", "Text"})]
		private static string lsLabel1Text = "PrineRex has successfully connected to your backup location, but is unable to find the backup.  It is likely that either the wrong media is inserted or the backup has been deleted.";
		#endregion

		#region ISourceRetrieverForm Members

		/// <summary>
		/// Explicit interface implementation that forwards to the normal Form.ShowDialog.
		/// </summary>
		DialogResult ISourceRetrieverForm.ShowDialog(IWin32Window owner)
		{
			return ShowDialog(owner);
		}

		#endregion

		/// <summary>
		/// Browse hands off to the hard-disk form. Copying its DialogResult onto this modal form
		/// closes this form too, so the browse outcome becomes this dialog's outcome.
		/// </summary>
		private void browseButton_Click(object sender, System.EventArgs e)
		{
			using(PleaseInsertHardDiskForm form = new PleaseInsertHardDiskForm())
			{
				form.SetSourceInfo(this.info);
				// Blocks until the browse form closes, with this form as its owner.
				form.ShowDialog(this);
				// Take the response from the browse form, not from this form's buttons.
				this.resultResponse = form.ResultResponse;

				this.DialogResult = form.DialogResult;
			}
		}
		/// <summary>
		/// Maps the banner buttons to responses: OK is Retry, Custom is Abort, Cancel is Skip.
		/// </summary>
		private void CouldNotFindCatalogueForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			if (e.buttonClicked == BannerFormType.OK)
			{
				// If validation fails, the form stays open and resultResponse keeps its earlier
				// value.
				if (ValidateMe() == false)
				{
					e.OkToClose = false;
					return;
				}

				resultResponse = ResponseType.Retry; 
			}
			// Each check compares the same clicked button, so at most one response is chosen. Any
			// other button leaves resultResponse unchanged.
			if (e.buttonClicked == BannerFormType.Custom)
				resultResponse = ResponseType.Abort; 

			if (e.buttonClicked == BannerFormType.Cancel)
				resultResponse = ResponseType.Skip; 
		}

	}
}
