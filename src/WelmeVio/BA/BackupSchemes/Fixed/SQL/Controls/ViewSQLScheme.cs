/*
 * A settings view for an SQL backup scheme, built on ViewGenericBackupScheme2. It shows a backup
 * directory label with a folder icon above a pool control that lists five sample full-backup file
 * names between two "." entries. The constructor builds the child controls, localizes them through
 * the static settings at the end of the class, then redraws the pool control.
 */
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.Properties;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;

namespace WelmeVio.BA.BackupSchemes.Fixed.SQL.Controls
{
	public class ViewSQLScheme : ViewGenericBackupScheme2
	{
		private System.Windows.Forms.Label backupDirectoryLabel;
		/// <summary>
		/// Shows the folder image from the project resources beside the backup directory label.
		/// </summary>
		private System.Windows.Forms.PictureBox backupDirectoryPictureBox;
		/// <summary>
		/// This is protected internal so subclasses can give it their own sample file list and
		/// size.
		/// </summary>
		protected internal PoolControl poolControl;
		private System.ComponentModel.IContainer components;

		public ViewSQLScheme()
			: base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Localization has to follow InitializeComponent, because the targeted settings below
			// find backupDirectoryLabel and poolControl by name.
			LocalizedSettings.LocalizeControl(this, typeof(ViewSQLScheme));

			// The pool control is redrawn after localization so it shows the localized media
			// items.
			poolControl.RedrawMe();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Child components are disposed only when disposing is true, and the base class gets
			// the call either way.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			this.backupDirectoryLabel = new System.Windows.Forms.Label();
			this.backupDirectoryPictureBox = new System.Windows.Forms.PictureBox();
			this.poolControl = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			((System.ComponentModel.ISupportInitialize)(this.backupDirectoryPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// backupDirectoryLabel
			// 
			this.backupDirectoryLabel.AutoSize = true;
			this.backupDirectoryLabel.Location = new System.Drawing.Point(26, 34);
			this.backupDirectoryLabel.Name = "backupDirectoryLabel";
			this.backupDirectoryLabel.Size = new System.Drawing.Size(87, 13);
			this.backupDirectoryLabel.TabIndex = 9;
			this.backupDirectoryLabel.Text = "Backup directory";
			// 
			// backupDirectoryPictureBox
			// 
			this.backupDirectoryPictureBox.Image = global::WelmeVio.BA.Properties.Resources.folder;
			this.backupDirectoryPictureBox.Location = new System.Drawing.Point(9, 33);
			this.backupDirectoryPictureBox.Name = "backupDirectoryPictureBox";
			this.backupDirectoryPictureBox.Size = new System.Drawing.Size(16, 16);
			this.backupDirectoryPictureBox.TabIndex = 8;
			this.backupDirectoryPictureBox.TabStop = false;
			// 
			// poolControl
			// 
			this.poolControl.AutoBorderColor = true;
			this.poolControl.AutoSize = true;
			this.poolControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
			this.poolControl.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(191)))), ((int)(((byte)(159)))));
			this.poolControl.BorderWidth = 1;
			this.poolControl.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
			this.poolControl.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Daily;
			this.poolControl.Heading = "";
			this.poolControl.Location = new System.Drawing.Point(29, 50);
			this.poolControl.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl.MediaItems = new string[] {
        ".",
        "Server-Database-20070702.124515645-Full.bak",
        "Server-Database-20070703.124516945-Full.bak",
        "Server-Database-20070704.124502154-Full.bak",
        "Server-Database-20070705.124507324-Full.bak",
        "Server-Database-20070706.124508424-Full.bak",
        "."};
			this.poolControl.Name = "poolControl";
			this.poolControl.Size = new System.Drawing.Size(282, 121);
			this.poolControl.TabIndex = 10;
			// 
			// ViewSQLScheme
			// 
			this.Controls.Add(this.poolControl);
			this.Controls.Add(this.backupDirectoryLabel);
			this.Controls.Add(this.backupDirectoryPictureBox);
			this.Name = "ViewSQLScheme";
			this.Controls.SetChildIndex(this.backupDirectoryPictureBox, 0);
			this.Controls.SetChildIndex(this.backupDirectoryLabel, 0);
			this.Controls.SetChildIndex(this.poolControl, 0);
			((System.ComponentModel.ISupportInitialize)(this.backupDirectoryPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// When LocalizeControl runs in the constructor, this setting replaces the Text of the
		/// control named backupDirectoryLabel.
		/// </summary>
		[TargetedLocalizedSetting(new string[] { "backupDirectoryLabel", "Text" })]
		protected static string lsBackupDirectoryLabelText = "Backup directory";
		/// <summary>
		/// The indices start at 1 because items 0 and the last are the "." entries that are not
		/// localized. Each index has to match its position in MediaItems.
		/// </summary>
		[TargetedLocalizedSetting("poolControl", "MediaItems", 1)]
		protected static string lsPoolControlMediaItems_1 = "Server-Database-20070702.124515645-Full.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 2)]
		protected static string lsPoolControlMediaItems_2 = "Server-Database-20070703.124516945-Full.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 3)]
		protected static string lsPoolControlMediaItems_3 = "Server-Database-20070704.124502154-Full.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 4)]
		protected static string lsPoolControlMediaItems_4 = "Server-Database-20070705.124507324-Full.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 5)]
		protected static string lsPoolControlMediaItems_5 = "Server-Database-20070706.124508424-Full.bak";
	}
}
