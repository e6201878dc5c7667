/*
 * View control for the manual scheme, used in the wizard and when editing a job. It adds one label
 * stating that nothing is scheduled automatically. The control is localized right after
 * InitializeComponent, so label1 exists when its text is replaced.
 */
using System.Windows.Forms;
using System.ComponentModel;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls {
	/// <summary>
	/// Manual optical scheme, used in the wizard and when editing a job
	/// </summary>
	[SettingContext("Manual optical scheme, used in the wizard and when editing a job", "JS_schd_select_fixed_manual.jpg")]
	public class ViewManualBackupScheme : ViewGenericBackupScheme2 {
		private Label label1;
		private System.ComponentModel.IContainer components;

		public ViewManualBackupScheme() {
			InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewManualBackupScheme));
		}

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
			this.Location = new System.Drawing.Point(0, 140);
			this.Size = new System.Drawing.Size(409, 265);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(86, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(202, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "No backups are automatically scheduled.";
			// 
			// ViewManualBackupScheme
			// 
			this.Controls.Add(this.label1);
			this.Name = "ViewManualBackupScheme";
			this.Controls.SetChildIndex(this.label1, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Localization

		/// <summary>
		/// LocalizeControl applies this default to label1's Text.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSetting("label1", "Text")]
		protected static string lsLabel1Text = "No backups are automatically scheduled.";
		#endregion
	}
}
