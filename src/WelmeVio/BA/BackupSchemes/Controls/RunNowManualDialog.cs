/*
 * Shows the settings for a single manual run: a backup instance control for the scheme, plus
 * description and notes boxes filled in from the caller's values. After the dialog closes, the
 * caller reads the edits back through the properties. Reading BackupInstance first pushes the
 * control's edits into the instance with SaveMe. The form's height follows the settings panel
 * through its AutoResize event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls {
	/// <summary>
	/// Form containing the manual scheme run now options, allowing the user to customise this specific run of the job
	/// </summary>
	[SettingContext("Form containing the manual scheme run now options, allowing the user to customise this specific run of the job", "JS_schd_runnowmanual.jpg")]
	public class RunNowManualDialog : BannerForm {
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		private WelmeVio.Windows.Forms.Components.AutosizingSettingContainer panel1;
		private BackupInstanceControl backupInstanceControl1;
		private TextBox txtNotes;
		private TextBox txtDescription;
		private Label lblDescription;
		private Label lblNotes;
	
		private System.ComponentModel.IContainer components = null;

		#region Constructor/Destructor
		/// <summary>
		/// InitializeComponent must run before LocalizeControl, because localization writes into
		/// the named controls it creates. Both the instance and the scheme are assigned before
		/// LoadMe, so the control loads with both in place.
		/// </summary>
		public RunNowManualDialog(ManualBackupScheme scheme, BackupInstance backupInstance, string description, string notes)
			: base() {
			InitializeComponent();

			// Localization Settings
			LocalizedSettings.LocalizeControl(this, typeof(RunNowManualDialog));

			this.backupInstanceControl1.BackupInstance = backupInstance;
			this.backupInstanceControl1.BackupScheme = scheme;
			this.backupInstanceControl1.LoadMe();
			this.txtDescription.Text = description;
			this.txtNotes.Text = notes;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Every read calls SaveMe, so reading this commits the control's current edits into the
		/// returned instance; read it only once the user has confirmed.
		/// </summary>
		public BackupInstance BackupInstance {
			get {
				this.backupInstanceControl1.SaveMe();
				return this.backupInstanceControl1.BackupInstance;
			}
		}

		public string OverrideDescription {
			get {
				return this.txtDescription.Text;
			}
		}

		public string OverrideNotes {
			get {
				return this.txtNotes.Text;
			}
		}
		#endregion

		#region IDisposable Members
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region InitializeComponent
		private void InitializeComponent() {
			this.txtNotes = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.lblNotes = new System.Windows.Forms.Label();
			this.panel1 = new WelmeVio.Windows.Forms.Components.AutosizingSettingContainer();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.backupInstanceControl1 = new WelmeVio.BA.BackupSchemes.Controls.BackupInstanceControl();
			this.panel1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtNotes
			// 
			this.txtNotes.Location = new System.Drawing.Point(88, 30);
			this.txtNotes.Multiline = true;
			this.txtNotes.Name = "txtNotes";
			this.txtNotes.Size = new System.Drawing.Size(287, 75);
			this.txtNotes.TabIndex = 4;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(88, 3);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(287, 21);
			this.txtDescription.TabIndex = 2;
			// 
			// lblDescription
			// 
			this.lblDescription.AutoSize = true;
			this.lblDescription.Location = new System.Drawing.Point(3, 6);
			this.lblDescription.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(60, 13);
			this.lblDescription.TabIndex = 1;
			this.lblDescription.Text = "Description";
			// 
			// lblNotes
			// 
			this.lblNotes.AutoSize = true;
			this.lblNotes.Location = new System.Drawing.Point(3, 33);
			this.lblNotes.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblNotes.Name = "lblNotes";
			this.lblNotes.Size = new System.Drawing.Size(35, 13);
			this.lblNotes.TabIndex = 3;
			this.lblNotes.Text = "Notes";
			// 
			// panel1
			// 
			this.panel1.AllowAutoResize = true;
			this.panel1.Controls.Add(this.tableLayoutPanel1);
			this.panel1.Controls.Add(this.backupInstanceControl1);
			this.panel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panel1.Location = new System.Drawing.Point(20, 65);
			this.panel1.MinSize = 31;
			this.panel1.Name = "panel1";
			this.panel1.ResizeMargin = 0;
			this.panel1.ScrollLocked = false;
			this.panel1.Size = new System.Drawing.Size(395, 244);
			this.panel1.TabIndex = 2006;
			this.panel1.AutoResize += new System.EventHandler(this.panel1_AutoResize);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 85F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.lblDescription, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.txtNotes, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.lblNotes, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.txtDescription, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 134);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(395, 110);
			this.tableLayoutPanel1.TabIndex = 1;
			// 
			// backupInstanceControl1
			// 
			this.backupInstanceControl1.AllowAutoResize = true;
			this.backupInstanceControl1.AutoSize = true;
			this.backupInstanceControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.backupInstanceControl1.BackupInstance = null;
			this.backupInstanceControl1.Dock = DockStyle.Top;
			this.backupInstanceControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.backupInstanceControl1.Location = new System.Drawing.Point(0, 0);
			this.backupInstanceControl1.MinSize = 31;
			this.backupInstanceControl1.Name = "backupInstanceControl1";
			this.backupInstanceControl1.ResizeMargin = 0;
			this.backupInstanceControl1.ScrollLocked = false;
			this.backupInstanceControl1.Size = new System.Drawing.Size(395, 134);
			this.backupInstanceControl1.TabIndex = 0;
			// 
			// RunNowManualDialog
			// 
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Blank;
			this.ClientSize = new System.Drawing.Size(422, 358);
			this.Controls.Add(this.panel1);
			this.Description = "Confirm the settings for your backup";
			this.Name = "RunNowManualDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PrineRex - Run now";
			this.Title = "Run backup now";
			this.Controls.SetChildIndex(this.panel1, 0);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The form's height is the panel's height plus 140; for example, the designer's panel
		/// height of 244 gives a form height of 384.
		/// </summary>
		private void panel1_AutoResize(object sender, EventArgs e) {
			this.Height = 140 + this.panel1.Height;
		}

		#region Localization

		/// <summary>
		/// These defaults are applied by LocalizeControl to the named control's property, or to the
		/// form's own property when only one name is given.
		/// </summary>
		[TargetedLocalizedSetting("lblDescription", "Text")]
		protected static string lsLblDescriptionText = "Description";
		[TargetedLocalizedSetting("lblNotes", "Text")]
		protected static string lsLblNotesText = "Notes";
		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "Confirm the settings for your backup";
		[TargetedLocalizedSetting("Text")]
		protected static string lsText = "PrineRex - Run now";
		[TargetedLocalizedSetting("Title")]
		protected static string lsTitle = "Run backup now";
		#endregion
	}
}
