/*
 * Window shown in PrineRex mode: a banner form around the shared copy control, with localized
 * title, caption and description. Initialize wires the form's Cancel and Accept keys and its
 * closing to the control's buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Globalization;

namespace CopyAssist
{
	/// <summary>
	/// This is the UI that is used when CopyAssist is launched from PrineRex.
	/// </summary>
	public class MainBAForm : BannerForm
	{
		public MainBAForm()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();

			// Runs after InitializeComponent so the designer-set controls and strings exist before
			// localization overwrites them.
			LocalizedSettings.LocalizeControl(this, typeof(MainBAForm));
		}

		/// <summary>
		/// Call once before showing; each call adds another close handler.
		/// </summary>
		public void Initialize(CopyAssistMainFormController controller)
		{
			// Sets default
			this.CancelButton = this.controlCopyAssist.buttonClose;
			this.AcceptButton = this.controlCopyAssist.buttonCopy;

			this.controlCopyAssist.Initialize(controller);

			// Redirects the close button so that this form can be shut down.
			this.controlCopyAssist.OnCloseButtonPressed += new EventHandler(this.buttonClose_Click);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainBAForm));
			this.controlCopyAssist = new CopyAssist.Controls.CopyAssistMainForm();
			this.SuspendLayout();
			// 
			// controlCopyAssist
			// 
			this.controlCopyAssist.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			            | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.controlCopyAssist.BackColor = System.Drawing.Color.Transparent;
			this.controlCopyAssist.Location = new System.Drawing.Point(1, 61);
			this.controlCopyAssist.Name = "controlCopyAssist";
			this.controlCopyAssist.Size = new System.Drawing.Size(792, 512);
			this.controlCopyAssist.TabIndex = 0;
			// 
			// MainBAForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ButtonsEnabled = false;
			this.ButtonsVisible = false;
			this.CancelButtonEnabled = false;
			this.ClientSize = new System.Drawing.Size(794, 572);
			this.ControlBox = true;
			this.Controls.Add(this.controlCopyAssist);
			this.CustomButtonEnabled = false;
			this.Description = "Copy Files from the mounted VHD";
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(800, 500);
			this.Name = "MainBAForm";
			this.OKButtonEnabled = false;
			this.ShowInTaskbar = true;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "PrineRex - File Copy";
			this.Title = "VHD File Copy";
			this.Controls.SetChildIndex(this.controlCopyAssist, 0);
			this.ResumeLayout(false);

		}

		#region Localization

		[TargetedLocalizedSetting("Title")]
		static string lsTitle = "VHD File Copy";

		[TargetedLocalizedSetting("Text")]
		static string lsText = "PrineRex - File Copy";

		[TargetedLocalizedSetting("Description")]
		static string lsDescription = "Copy Files from the mounted VHD";

		/// <summary>
		/// Loads the localized values into the static ls fields once, before any instance is
		/// created.
		/// </summary>
		static MainBAForm()
		{
			LocalizedSettings.Load(typeof(MainBAForm));
		}

		#endregion

		/// <summary>
		/// Closes the form; also invoked through the control's close event.
		/// </summary>
		public void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		#region Member Variables

		private Controls.CopyAssistMainForm controlCopyAssist;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion
	}
}
