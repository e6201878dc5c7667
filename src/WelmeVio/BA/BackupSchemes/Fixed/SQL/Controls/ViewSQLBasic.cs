using WelmeVio.Globalization;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Fixed.SQL.Controls
{
	public class ViewSQLBasic : ViewSQLScheme
	{
		private System.Windows.Forms.Label descriptionLabel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ViewSQLBasic()
			: base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Localization runs after InitializeComponent so it can overwrite the designer's text
			// on controls that already exist.
			LocalizedSettings.LocalizeControl(this, typeof(ViewSQLBasic));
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
			// descriptionLabel
			// 
			this.descriptionLabel.ForeColor = System.Drawing.Color.DimGray;
			this.descriptionLabel.Location = new System.Drawing.Point(26, 175);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(291, 42);
			this.descriptionLabel.TabIndex = 12;
			this.descriptionLabel.Text = "A full backup is performed each day.  Old backups are deleted according to your" +
		" settings.";
			// 
			// ViewSQLBasic
			// 
			this.Controls.Add(this.descriptionLabel);
			this.Name = "ViewSQLBasic";
			this.Controls.SetChildIndex(this.poolControl, 0);
			this.Controls.SetChildIndex(this.descriptionLabel, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// This text replaces the description label's text when the view is localized, so it has to
		/// match the designer text.
		/// </summary>
		[TargetedLocalizedSetting(new string[] { "descriptionLabel", "Text" })]
		protected static string lsDescriptionLabelText = "A full backup is performed each day.  Old backups are deleted according to your settings.";
	}
}
