/*
 * Shows a dialog that asks the user to load a named tape into a given drive before a restore goes
 * on, and reports the button pressed as a ResponseType. SetSourceInfo needs a SourceInfo whose
 * Location is a DirectTapeDrive and builds the prompt from it. After ShowDialog the caller reads
 * ResultResponse and calls GetSourceInfo, which points the stored info back at the destination it
 * is given.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.Restore.Sources.Controls
{
	public class PleaseInsertTapeForm : BannerForm, ISourceRetrieverForm
	{
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsInsertTapeMessage = "Please insert the tape labelled '{0}' into tape drive '{1}'.";

		private SourceInfo info;

		private ResponseType resultResponse;
        public ResponseType ResultResponse { get { return resultResponse; } }

		private System.ComponentModel.IContainer components = null;
		private Label label_InsertTape;

		/// <summary>
		/// Loads this type's localized settings once, before any instance is built.
		/// </summary>
		static PleaseInsertTapeForm()
		{
			LocalizedSettings.Load(typeof(PleaseInsertTapeForm));
		}

		public PleaseInsertTapeForm()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(PleaseInsertTapeForm));

            // The button set and texts come from PleaseInsertNasForm's shared strings and replace
            // whatever InitializeComponent and localization set before.
            this.ButtonSelection = BannerFormType.OK | BannerFormType.Cancel | BannerFormType.Custom;
            this.CustomButtonText = PleaseInsertNasForm.lsCustomButtonText;
            this.Description = PleaseInsertNasForm.lsDescription;
            this.OKButtonText = PleaseInsertNasForm.lsOKButtonText;
            this.Text = PleaseInsertNasForm.lsText;
            this.Title = PleaseInsertNasForm.lsTitle;
		}

        public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
        {
            // Location is overwritten on the shared SourceInfo object itself, so any other holder
            // of it sees the new destination; if SetSourceInfo was never called, this returns
            // null.
            if (info != null)
            {
                info.Location = originalDestination;
            }
            return info;
        }

		public void SetSourceInfo(SourceInfo info)
		{
			this.info = info;
			DirectTapeDrive new_tape = info.Location as DirectTapeDrive;
			if(new_tape != null)
			{

				// For label A and drive B, the text reads: Please insert the tape labelled 'A'
				// into tape drive 'B'.
				this.label_InsertTape.Text = string.Format(lsInsertTapeMessage, info.Label, new_tape.DriveName);
				this.Refresh();
			}
			else
			{
				throw new ApplicationException("Attempted to load a non tape destination into the PleaseInsertTapeForm");
			}
		}

		

		/// <summary>
		/// This uses the same mapping as the NAS form: when OK fails ValidateMe, the dialog stays
		/// open and resultResponse is left unchanged.
		/// </summary>
		private void PleaseInsertTapeForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			if(e.buttonClicked == BannerFormType.OK)
			{
				if(base.ValidateMe())
				{
					resultResponse = ResponseType.Retry;
				}
				else
				{
					e.OkToClose = false;
				}
	
			}
			if(e.buttonClicked == BannerFormType.Custom)
			{
				resultResponse = ResponseType.Abort;
			}
			if(e.buttonClicked == BannerFormType.Cancel)
			{
				resultResponse = ResponseType.Skip;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label_InsertTape = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_InsertTape
            // 
            this.label_InsertTape.AutoSize = true;
            this.label_InsertTape.Location = new System.Drawing.Point(26, 80);
            this.label_InsertTape.Name = "label_InsertTape";
            this.label_InsertTape.Size = new System.Drawing.Size(59, 53);
            this.label_InsertTape.TabIndex = 0;
            // 
            // PleaseInsertTapeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(481, 294);
            this.Name = "PleaseInsertTapeForm";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.PleaseInsertTapeForm_OnButtonClicked);
            this.Controls.Add(this.label_InsertTape);
            this.Controls.SetChildIndex(this.label_InsertTape, 0);
            this.ResumeLayout(false);

		}
		#endregion

		System.Windows.Forms.DialogResult ISourceRetrieverForm.ShowDialog(System.Windows.Forms.IWin32Window owner)
		{
			return base.ShowDialog(owner);
		}
	}
}
