/*
 * Placeholder view for a scheme with no real view, holding a single label saying it has not been
 * implemented. In InitializeComponent the size is set twice; the later value of 410 by 390 is the
 * one that stays.
 */
using System.Windows.Forms;
using System.ComponentModel;
using WelmeVio.Globalization;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls {
    [IgnoreLocalizedSettings()]
	public class ViewUnimplementedBackupScheme : ViewGenericBackupScheme2 {
		private Label label1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// LocalizeControl runs after InitializeComponent so label1 already exists.
		/// </summary>
		public ViewUnimplementedBackupScheme() {
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ViewUnimplementedBackupScheme));
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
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
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.SuspendLayout();
			this.Controls.Add(this.label1);
			this.Size = new System.Drawing.Size(410, 250);
			this.TabIndex = 1;
			this.Controls.SetChildIndex(this.label1, 0);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(36, 50);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(174, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "This has not been implemented yet.";
			// 
			// ViewUnimplementedBackupScheme
			// 
			this.Name = "ViewUnimplementedBackupScheme";
			this.Size = new System.Drawing.Size(410, 390);
			this.ResumeLayout(false);
			this.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Localization

		/// <summary>
		/// LocalizeControl uses this as label1's default Text.
		/// </summary>
		[TargetedLocalizedSetting("label1", "Text")]
		protected static string lsLabel1Text = "This has not been implemented yet.";
		#endregion
	}
}
