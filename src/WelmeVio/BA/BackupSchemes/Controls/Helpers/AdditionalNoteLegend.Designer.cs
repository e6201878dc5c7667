namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
	partial class AdditionalNoteLegend
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblNote = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
			this.SuspendLayout();
			// 
			// lblNote
			// 
            this.lblNote.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblNote.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNote.Autoresize = true;
            this.lblNote.ForeColor = System.Drawing.Color.Black;
            this.lblNote.Marginh = 0;
            this.lblNote.MinimumHeight = 0;
            this.lblNote.Name = "lblNote";
            this.lblNote.Padding = new System.Windows.Forms.Padding(5);
			// 
			// AdditionalNoteLegend
			// 
			this.Controls.Add(this.lblNote);
			this.BackColor = System.Drawing.Color.FromArgb(0xff, 0xd9, 0xff);
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Name = "AdditionalNoteLegend";
			this.ResumeLayout(false);
		}

		#endregion

		private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize lblNote;
	}
}
