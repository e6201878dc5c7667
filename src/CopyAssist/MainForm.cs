/*
 * Stand-alone window: a plain form with the shared copy control docked to fill it, wired by
 * Initialize to the control's Close and Copy buttons and titled with the application name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CopyAssist
{
	/// <summary>
	/// This is the UI that is used when CopyAssist is run stand-alone.
	/// </summary>
	internal class MainForm : Form
	{
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
		}

		public void Initialize(CopyAssistMainFormController controller)
		{
			// Sets default
			this.CancelButton = this.controlCopyAssist.buttonClose;
			this.AcceptButton = this.controlCopyAssist.buttonCopy;

			this.controlCopyAssist.Initialize(controller);
			// Each Initialize call adds another handler, so call it once.
			this.controlCopyAssist.OnCloseButtonPressed += new EventHandler(this.buttonClose_Click);

			// The caption is set only here, from the application resources; InitializeComponent
			// leaves it unset.
			this.Text = Properties.Resources.AppName;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.controlCopyAssist = new CopyAssist.Controls.CopyAssistMainForm();
			this.SuspendLayout();
			// 
			// controlCopyAssist
			// 
			this.controlCopyAssist.Dock = System.Windows.Forms.DockStyle.Fill;
			this.controlCopyAssist.Location = new System.Drawing.Point(0, 0);
			this.controlCopyAssist.Name = "controlCopyAssist";
			this.controlCopyAssist.Size = new System.Drawing.Size(784, 562);
			this.controlCopyAssist.TabIndex = 0;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 562);
			this.Controls.Add(this.controlCopyAssist);
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(800, 500);
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.ResumeLayout(false);

		}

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
