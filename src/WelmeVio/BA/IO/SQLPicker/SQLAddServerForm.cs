/*
 * A dialog that holds one SQLAddServerControl filling the area under the banner, with Add and
 * Cancel buttons. When it closes with any result other than Cancel, it validates the control and
 * stays open if that fails. Otherwise it saves the control's choices into the selection that
 * Result exposes. AuthOK passes on whether a Connect succeeded.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.SQLPicker
{
	/// <summary>
	/// Summary description for SQLAddServerForm.
	/// </summary>

    [SettingContext("Form containing the add sql server content", "JS_sql_sqlset.jpg")]
    public class SQLAddServerForm : BannerForm
    {
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Enter an SQL Server or add one from the list";
        [TargetedLocalizedSetting("OKButtonText")]
        protected static string lsOKButtonText = "Add";
        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - SQL";
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "SQL Server selection";

        private SQLAddServerControl sqlAddServerControl1;
        private System.ComponentModel.IContainer components = null;

		public SQLAddServerForm():
            base()
		{
			InitializeComponent();
			// Applies the ls strings to Description, the OK button text, Text and Title, replacing
			// the literal values set in InitializeComponent.
			LocalizedSettings.LocalizeControl(this, typeof(SQLAddServerForm));
		}

        /// <summary>
        /// Gets the server selection
        /// </summary>
        public SQLServerSelection Result
        {
            get { return this.sqlAddServerControl1.Result; }
        }

        /// <summary>
        /// Signals wether or not authentication was successful
        /// </summary>
        public bool AuthOK { get { return sqlAddServerControl1.AuthOK; } }

		#region Windows Form Designer generated code
		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.sqlAddServerControl1 = new WelmeVio.BA.IO.SQLPicker.SQLAddServerControl();
            this.SuspendLayout();
            // 
            // sqlAddServerControl1
            // 
            this.sqlAddServerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sqlAddServerControl1.Location = new System.Drawing.Point(0, 59);
            this.sqlAddServerControl1.Name = "sqlAddServerControl1";
            this.sqlAddServerControl1.Size = new System.Drawing.Size(473, 232);
            this.sqlAddServerControl1.TabIndex = 2006;
            // 
            // SQLAddServerForm
            // 
            this.ButtonSelection = ((WelmeVio.Windows.Forms.Components.BannerFormType)((WelmeVio.Windows.Forms.Components.BannerFormType.OKButton | WelmeVio.Windows.Forms.Components.BannerFormType.CancelButton)));
            this.ClientSize = new System.Drawing.Size(473, 327);
            this.Controls.Add(this.sqlAddServerControl1);
            this.Description = "Enter an SQL Server or add one from the list";
            this.MinimumSize = new System.Drawing.Size(465, 359);
            this.Name = "SQLAddServerForm";
            this.OKButtonText = "Add";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - SQL";
            this.Title = "SQL Server selection";
            this.TitlePanelVisible = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SQLAddServerForm_FormClosing);
            this.Controls.SetChildIndex(this.sqlAddServerControl1, 0);
            this.ResumeLayout(false);

		}
		#endregion

        #region validation

        private void SQLAddServerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // For a modal dialog, closing with the window's close box also gives Cancel, so it
            // skips validation and saving as well.
            if (this.DialogResult == DialogResult.Cancel)
                return;
            
            // A failed check cancels the close so the user can fix the server or connect, and
            // nothing is saved.
            if(!sqlAddServerControl1.ValidateMe())
            {
                e.Cancel = true;
                return;
            }
            // Saving only after validation keeps an unconnected server out of the selection that
            // Result returns.
            sqlAddServerControl1.SaveMe();
        }

        #endregion
    }
}
