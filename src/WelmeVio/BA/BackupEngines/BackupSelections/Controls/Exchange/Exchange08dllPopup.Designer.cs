using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	partial class Exchange08dllPopup
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel instructionsLinkLabel;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.ComponentModel.IContainer components;

		#region Designer Generated Code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Exchange08dllPopup));
			this.label1 = new System.Windows.Forms.Label();
			this.instructionsLinkLabel = new System.Windows.Forms.LinkLabel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 0);
			this.label1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(371, 78);
			this.label1.TabIndex = 2006;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// instructionsLinkLabel
			// 
			this.instructionsLinkLabel.AutoSize = true;
			this.instructionsLinkLabel.Location = new System.Drawing.Point(3, 88);
			this.instructionsLinkLabel.Name = "instructionsLinkLabel";
			this.instructionsLinkLabel.Size = new System.Drawing.Size(165, 13);
			this.instructionsLinkLabel.TabIndex = 2007;
			this.instructionsLinkLabel.TabStop = true;
			this.instructionsLinkLabel.Text = "Click here for further instructions";
			this.instructionsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.instructionsLinkLabel_LinkClicked);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.label1);
			this.flowLayoutPanel1.Controls.Add(this.instructionsLinkLabel);
			this.flowLayoutPanel1.Location = new System.Drawing.Point(15, 70);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(385, 150);
			this.flowLayoutPanel1.TabIndex = 2008;
			// 
			// Exchange08dllPopup
			// 
			this.ButtonSelection = BannerFormType.OK;
			this.ClientSize = new System.Drawing.Size(410, 261);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Description = "The file available to PrineRex is innappropriate.";
			this.Name = "Exchange08dllPopup";
			this.Text = "PrineRex - Exchange";
			this.Title = "Esebcli2.dll install failed";
			this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
