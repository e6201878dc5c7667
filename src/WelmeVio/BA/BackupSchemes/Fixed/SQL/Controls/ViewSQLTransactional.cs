/*
 * Shows the transactional SQL scheme as a sample pool listing and a description label on top of
 * the ViewSQLScheme base. The constructor builds the designer layout and then passes the type to
 * LocalizeControl, so the localized strings declared at the end of the class are applied after the
 * designer values are set.
 */
using WelmeVio.Globalization;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Fixed.SQL.Controls
{
	public class ViewSQLTransactional : ViewSQLScheme
	{
		private System.Windows.Forms.Label descriptionLabel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ViewSQLTransactional()
			: base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must follow InitializeComponent, since the localized values target controls that
			// call creates.
			LocalizedSettings.LocalizeControl(this, typeof(ViewSQLTransactional));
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// poolControl
			// 
			this.poolControl.MediaItems = new string[] {
        ".",
        "Server-Database-20070702.124500000-Full.bak",
        "Server-Database-20070702.130000000-TLOG.bak",
        "Server-Database-20070702.131500000-TLOG.bak",
        "Server-Database-20070702.133000000-TLOG.bak",
        ".",
        "Server-Database-20070703.124500000-Full.bak",
        "Server-Database-20070703.130000000-TLOG.bak",
        "."};
			this.poolControl.Size = new System.Drawing.Size(288, 155);

			// 
			// descriptionLabel
			// 
			this.descriptionLabel.ForeColor = System.Drawing.Color.DimGray;
			this.descriptionLabel.Location = new System.Drawing.Point(26, 208);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(291, 147);
			this.descriptionLabel.TabIndex = 11;
			this.descriptionLabel.Text = "A full backup is performed at the start of each day, followed by transactional b" +
		"ackups at regular intervals.  Old backups are deleted according to your setting" +
		"s.";
			// 
			// ViewSQLTransactional
			// 
			this.Controls.Add(this.descriptionLabel);
			this.Name = "ViewSQLTransactional";
			this.Controls.SetChildIndex(this.descriptionLabel, 0);
			this.Controls.SetChildIndex(this.poolControl, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Each number is the MediaItems index the string targets; indices 0, 5 and 8 hold "."
		/// separators and have no entry. The sample shows one day's Full backup followed by TLOG
		/// backups at 15-minute steps.
		/// </summary>
		[TargetedLocalizedSetting("poolControl", "MediaItems", 1)]
		protected static string lsPoolControlMediaItems_1 = "Server-Database-20070702.124500000-Full.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 2)]
		protected static string lsPoolControlMediaItems_2 = "Server-Database-20070702.130000000-TLOG.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 3)]
		protected static string lsPoolControlMediaItems_3 = "Server-Database-20070702.131500000-TLOG.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 4)]
		protected static string lsPoolControlMediaItems_4 = "Server-Database-20070702.133000000-TLOG.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 6)]
		protected static string lsPoolControlMediaItems_6 = "Server-Database-20070703.124500000-Full.bak";
		[TargetedLocalizedSetting("poolControl", "MediaItems", 7)]
		protected static string lsPoolControlMediaItems_7 = "Server-Database-20070703.130000000-TLOG.bak";

		[TargetedLocalizedSetting(new string[] { "descriptionLabel", "Text" })]
		protected static string lsDescriptionLabelText = "A full backup is performed at the start of each day, followed by transactional backups at regular intervals.  Old backups are deleted according to your settings.";
	}
}
