/*
 * A user control that shows two icon-and-label rows, one for write-once discs and one for
 * rewritable discs. The constructor builds the designer layout and then applies localisation. Load
 * fetches both icons from MediaImages. Resize pins each label's width to the control so that
 * AutoSize text wraps, then moves the rewritable row below the write-once label. ShowRW shows or
 * hides the whole rewritable row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using WelmeVio.Globalization;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupSchemes.Portable.Optical.Controls
{
	/// <summary>
	/// Legend explaining the write-once and rewritable media icons.
	/// </summary>
	[Settings.SettingContext("Optical media legend, used in the wizard and when editing a job", @"JS_schd_select_optical_dailyweekly.jpg")]
	public class MediaLegend : System.Windows.Forms.UserControl
	{
		#region localisation strings
		/// <summary>
		/// The attribute pairs this string with lblWriteOnce's Text property, so localising the
		/// control can replace the designer text.
		/// </summary>
		[TargetedLocalizedSetting(new string[]{"lblWriteOnce","Text"})]
		protected static string lsLblWriteOnceText = "Write-once media include DVD-R, DVD+R, and CD-R discs.";
		[TargetedLocalizedSetting(new string[]{"lblRewritable","Text"})]
		protected static string lsLblRewritableText = "Rewritable media include DVD+RW, DVD-RW and CD-RW discs. We recommend you use each rewritable disc no more than 8 times.";
		#endregion localisation strings

		private System.Windows.Forms.Label lblRewritable;
		private System.Windows.Forms.Label lblWriteOnce;
		private System.Windows.Forms.PictureBox picWriteOnce;
		private System.Windows.Forms.PictureBox picRewritable;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <inheritdoc />
        public MediaLegend()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// This must follow InitializeComponent, because the labels must exist before their
			// text can be localised.
			LocalizedSettings.LocalizeControl(this, typeof(MediaLegend));
		}

		/// <summary>
		/// The setter toggles the icon and the label together. The getter reads only the icon, so
		/// the two must not be changed separately.
		/// </summary>
		public bool ShowRW
		{
			get{return picRewritable.Visible;}
			set{picRewritable.Visible = lblRewritable.Visible = value;}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblRewritable = new System.Windows.Forms.Label();
			this.lblWriteOnce = new System.Windows.Forms.Label();
			this.picWriteOnce = new System.Windows.Forms.PictureBox();
			this.picRewritable = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.picWriteOnce)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picRewritable)).BeginInit();
			this.SuspendLayout();
			// 
			// lblRewritable
			// 
			this.lblRewritable.AutoSize = true;
			this.lblRewritable.Font = new System.Drawing.Font("Tahoma", 7F);
			this.lblRewritable.Location = new System.Drawing.Point(22, 54);
			this.lblRewritable.Name = "lblRewritable";
			this.lblRewritable.Size = new System.Drawing.Size(595, 12);
			this.lblRewritable.TabIndex = 638;
			this.lblRewritable.Text = "Rewritable media include DVD+RW, DVD-RW and CD-RW discs. We recommend you use each" +
				" rewritable disc no more than 8 times.";
			// 
			// lblWriteOnce
			// 
			this.lblWriteOnce.AutoSize = true;
			this.lblWriteOnce.Font = new System.Drawing.Font("Tahoma", 7F);
			this.lblWriteOnce.Location = new System.Drawing.Point(22, 0);
			this.lblWriteOnce.Name = "lblWriteOnce";
			this.lblWriteOnce.Size = new System.Drawing.Size(268, 12);
			this.lblWriteOnce.TabIndex = 637;
			this.lblWriteOnce.Text = "Write-once media include DVD-R, DVD+R, and CD-R discs.";
			// 
			// picWriteOnce
			// 
			this.picWriteOnce.Location = new System.Drawing.Point(0, 2);
			this.picWriteOnce.Name = "picWriteOnce";
			this.picWriteOnce.Size = new System.Drawing.Size(16, 16);
			this.picWriteOnce.TabIndex = 639;
			this.picWriteOnce.TabStop = false;
			// 
			// picRewritable
			// 
			this.picRewritable.Location = new System.Drawing.Point(0, 54);
			this.picRewritable.Name = "picRewritable";
			this.picRewritable.Size = new System.Drawing.Size(16, 16);
			this.picRewritable.TabIndex = 640;
			this.picRewritable.TabStop = false;
			// 
			// MediaLegend
			// 
			this.Controls.Add(this.picRewritable);
			this.Controls.Add(this.picWriteOnce);
			this.Controls.Add(this.lblRewritable);
			this.Controls.Add(this.lblWriteOnce);
			this.Name = "MediaLegend";
			this.Size = new System.Drawing.Size(249, 183);
			this.Load += new System.EventHandler(this.MediaLegend_Load);
			this.Resize += new System.EventHandler(this.MediaLegend_Resize);
			((System.ComponentModel.ISupportInitialize)(this.picWriteOnce)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picRewritable)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void MediaLegend_Load(object sender, System.EventArgs e)
		{
			picRewritable.Image = MediaImages.GetImage(MediaImagesType.dvdrw);
			picWriteOnce.Image = MediaImages.GetImage(MediaImagesType.dvd);
		}

		private void MediaLegend_Resize(object sender, System.EventArgs e)
		{
			// Setting equal minimum and maximum widths with height 0 fixes the width while
			// AutoSize grows the height to wrap the text. For example, a width of 249 with left 22
			// gives 227 px.
			lblRewritable.MinimumSize = new Size(this.Width - lblRewritable.Left, 0);
			lblRewritable.MaximumSize = new Size(this.Width - lblRewritable.Left, 0);

			// Both labels use lblRewritable's left edge; the designer places both at x 22.
			lblWriteOnce.MinimumSize = new Size(this.Width - lblRewritable.Left, 0);
			lblWriteOnce.MaximumSize = new Size(this.Width - lblRewritable.Left, 0);
			
			// Wrapping changes the write-once label's height, so the rewritable row is re-stacked
			// 5 px below it. The icon keeps the 2 px offset that picWriteOnce has at y 2.
			lblRewritable.Top = lblWriteOnce.Bottom + 5;
			picRewritable.Top = lblRewritable.Top + 2;
		}
	}
}
