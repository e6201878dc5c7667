/*
 * One row in a list of databases, showing the name, the status description and an image chosen by
 * whether the status is operational. All three are set once in the constructor; the row is not
 * refreshed later.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.DB;
using SQLRestore.Images;
using WelmeVio.Globalization;

namespace SQLRestore
{
	public class DatabaseListItemControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.PictureBox isOperationalPictureBox;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DatabaseListItemControl(SqlDatabase database)
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(DatabaseListItemControl));
			// database and its Status are read immediately, so both must be non-null.
			this.databaseLabel.Text = database.Name;
			this.statusLabel.Text = database.Status.Description;
			this.isOperationalPictureBox.Image = ResultImages.GetImage(database.Status.IsOperational ? ResultType.Success : ResultType.Failure);
		}

		///<summary>Clean up any resources being used.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.databaseLabel = new System.Windows.Forms.Label();
			this.statusLabel = new System.Windows.Forms.Label();
			this.isOperationalPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.isOperationalPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// databaseLabel
			// 
			this.databaseLabel.Anchor = (AnchorStyles.Left);
			this.databaseLabel.AutoSize = true;
			this.databaseLabel.Location = new System.Drawing.Point(20, 13);
			this.databaseLabel.Name = "databaseLabel";
			this.databaseLabel.Size = new System.Drawing.Size(63, 13);
			this.databaseLabel.TabIndex = 0;
			this.databaseLabel.Text = lsDatabaseLabelText;
			// 
			// statusLabel
			// 
			this.statusLabel.Anchor = (AnchorStyles.Right);
			this.statusLabel.AutoSize = true;
			this.statusLabel.Location = new System.Drawing.Point(211, 13);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(47, 13);
			this.statusLabel.TabIndex = 1;
			this.statusLabel.Text = lsStatusLabelText;
			// 
			// isOperationalPictureBox
			// 
			this.isOperationalPictureBox.Anchor = (AnchorStyles.Right);
			this.isOperationalPictureBox.Location = new System.Drawing.Point(184, 9);
			this.isOperationalPictureBox.Name = "isOperationalPictureBox";
			this.isOperationalPictureBox.Size = new System.Drawing.Size(20, 20);
			this.isOperationalPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.isOperationalPictureBox.TabIndex = 2;
			this.isOperationalPictureBox.TabStop = false;
			// 
			// DatabaseListItemControl
			// 
			this.Controls.Add(this.isOperationalPictureBox);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.databaseLabel);
			this.Name = "DatabaseListItemControl";
			this.Size = new System.Drawing.Size(304, 38);
			((System.ComponentModel.ISupportInitialize)(this.isOperationalPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		//localizable strings
		[IgnoreTargetedLocalizedSetting("databaseLabel", "Text")]
		protected static string lsDatabaseLabelText = "<database>";
		/// <summary>
		/// The constructor overwrites both placeholder texts. The attributes keep targeted
		/// localization from replacing these two label texts.
		/// </summary>
		[IgnoreTargetedLocalizedSetting("statusLabel", "Text")]
		protected static string lsStatusLabelText = "<status>";
	}
}
