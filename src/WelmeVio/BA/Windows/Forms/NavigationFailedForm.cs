/*
 * Dialog shown when an address could not be opened. The address is shown in a read-only,
 * underlined blue text box so it can be copied. Ctrl+click tries to open it again, and
 * double-click selects all of it. The window text is replaced by the product name at construction.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Data.Legacy;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.BA.Help;
using System.Diagnostics;
using WelmeVio.Config;

namespace WelmeVio.BA.Windows.Forms
{
    /// <summary>
    /// Summary description for NavigationFailedForm.
    /// </summary>
    public class NavigationFailedForm : BannerForm
    {
        /// <summary>
        /// Excluded from targeted localization because the constructor overwrites Text with the
        /// product name.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("Text")]
        private static string lsText = "PrineRex";

        // static defaults in the control can be used by other static methods, like in NavigationFailedForm class
        [TargetedLocalizedSetting("label1", "Text")]
        protected static string lsLabel1Text = "PrineRex could not navigate to the following address.  This could be because you have no default browser or there may be a problem with your connection.  ";
        [TargetedLocalizedSetting("label2", "Text")]
        protected static string lsLabel2Text = "Please copy the link below into your internet browser.";
        [TargetedLocalizedSetting("linkLabel1", "Text")]
        protected static string lsLinkLabel1Text = "<link>";

        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "PrineRex could not open this destination";
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "Navigation failed";

        private System.Windows.Forms.TextBox linkTextBox;
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Hidden and placed over the text box, which shows the address instead.
        /// </summary>
        private LinkLabel linkLabel1;

		private System.ComponentModel.Container components = null;
        private string address = string.Empty;

        /// <summary>
		/// Constructor
		/// </summary>
		public NavigationFailedForm(string address)
		{
			InitializeComponent();

			// Localize:
            LocalizedSettings.LocalizeControl(this, typeof(NavigationFailedForm));

            // The address is kept in a field as well, because the text box could be edited by
            // selection tools but the Ctrl+click launch uses the stored value.
            linkTextBox.Text = address;
            this.address = address;
            
            // Set after localization so the product name wins over any localized text.
            this.Text = WelmeVio.Software.Software.Instance.ProductName;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.linkTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // linkTextBox
            // 
            this.linkTextBox.BackColor = System.Drawing.Color.White;
            this.linkTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.linkTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkTextBox.ForeColor = System.Drawing.Color.Blue;
            this.linkTextBox.Location = new System.Drawing.Point(20, 140);
            this.linkTextBox.Multiline = true;
            this.linkTextBox.Name = "linkTextBox";
            this.linkTextBox.ReadOnly = true;
            this.linkTextBox.Size = new System.Drawing.Size(370, 40);
            this.linkTextBox.TabIndex = 2006;
            this.linkTextBox.DoubleClick += new System.EventHandler(this.linkTextBox_DoubleClick);
            this.linkTextBox.Click += new System.EventHandler(this.linkTextBox_Click);
            this.linkTextBox.TextChanged += new System.EventHandler(this.linkTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(20, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(370, 45);
            this.label1.TabIndex = 2007;
            this.label1.Text = "PrineRex could not navigate to the following address.  This could be because y" +
    "ou have no default browser or there may be a problem with your connection.  ";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(20, 120);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(370, 15);
            this.label2.TabIndex = 2007;
            this.label2.Text = "Please copy the link below into your internet browser.";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(20, 140);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(370, 40);
            this.linkLabel1.TabIndex = 2008;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "<link>";
            this.linkLabel1.Visible = false;
            // 
            // NavigationFailedForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OK;
            this.ClientSize = new System.Drawing.Size(410, 221);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.linkLabel1);
            this.Description = "PrineRex could not open this destination";
            this.Name = "NavigationFailedForm";
            this.Text = "PrineRex";
            this.Title = "Navigation failed";
            this.Controls.SetChildIndex(this.linkLabel1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.linkTextBox, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void linkTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A plain click does nothing, so the user can select text; only Ctrl+click launches the
        /// address, and any launch failure is swallowed.
        /// </summary>
        private void linkTextBox_Click(object sender, EventArgs e)
        {
            try
            {
                // Check for CTRL key
                if ((Control.ModifierKeys & Keys.Control) > 0)
                {
                    System.Diagnostics.Process.Start(address);
                }
            }
            catch { }

        }

        private void linkTextBox_DoubleClick(object sender, EventArgs e)
        {
            // Double-click selects the whole address for copying.
            linkTextBox.SelectAll();
        }
    }
}
