/*
 * Shows a banner dialog telling the user that a web address could not be opened, with the address
 * in a read-only, link-styled text box so it can be copied. The constructor builds the controls,
 * then localizes them, then fills the text box from the address. Ctrl+click on the text tries
 * again through WebAddress.ShowInBrowser. The Ok banner button or the Escape key closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Web
{
    /// <summary>
    /// <see cref="WelmeVio.Web.WebAddress.ShowInBrowser(System.Boolean,System.Windows.Forms.IWin32Window)"/> opens a default browser, passing a web address.
    /// If it fails, that class shows a error message to user.
    /// </summary>
    public class WebAddressCouldNotOpenForm : BannerForm
    {
        /// <summary>
        /// Kept so the Ctrl+click handler can try the same address again.
        /// </summary>
        private WebAddress address;

        #region Constructors
        /// <summary>
        /// Initializes the form with the web address that could not be opened.
        /// </summary>
        /// <param name="address">A web address</param>
        public WebAddressCouldNotOpenForm(WebAddress address)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Localization
            //
            LocalizedSettings.LocalizeControl(this, typeof(WebAddressCouldNotOpenForm));

            //
            // Construction
            //
            this.address = address;
            // Replaces the designer placeholder with the address text the user should copy.
            this.linkTextBox.Text = address.Text;
        }

        #endregion

        #region Dispose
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
        #endregion

        #region Windows Form Designer generated code
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label errorDescriptionLabel;
        private System.Windows.Forms.TextBox linkTextBox;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.errorDescriptionLabel = new System.Windows.Forms.Label();
            this.linkTextBox = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.errorDescriptionLabel);
            this.flowLayoutPanel1.Controls.Add(this.linkTextBox);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(10, 70);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(395, 65);
            this.flowLayoutPanel1.TabIndex = 2006;
            // 
            // errorDescriptionLabel
            // 
            this.errorDescriptionLabel.AutoSize = true;
            this.errorDescriptionLabel.Location = new System.Drawing.Point(3, 3);
            this.errorDescriptionLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.errorDescriptionLabel.Name = "errorDescriptionLabel";
            this.errorDescriptionLabel.Size = new System.Drawing.Size(384, 26);
            this.errorDescriptionLabel.TabIndex = 0;
            this.errorDescriptionLabel.Text = "Windows is reporting that there is no default browser.  Please copy and paste thi" +
    "s link into your web browser.";
            // 
            // linkTextBox
            // 
            this.linkTextBox.BackColor = System.Drawing.Color.White;
            this.linkTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.linkTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkTextBox.ForeColor = System.Drawing.Color.Blue;
            this.linkTextBox.Location = new System.Drawing.Point(3, 32);
            this.linkTextBox.Multiline = true;
            this.linkTextBox.Name = "linkTextBox";
            this.linkTextBox.ReadOnly = true;
            this.linkTextBox.Size = new System.Drawing.Size(392, 33);
            this.linkTextBox.TabIndex = 1;
            this.linkTextBox.Text = "<Link text>";
            this.linkTextBox.Click += new System.EventHandler(this.textBox1_Click);
            // 
            // WebAddressCouldNotOpenForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok;
            this.CancelButton = null;
            this.ClientSize = new System.Drawing.Size(410, 177);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Description = "PrineRex could not open an HTML link";
            this.KeyPreview = true;
            this.Name = "WebAddressCouldNotOpenForm";
            this.Text = "PrineRex";
            this.Title = "Could not open link";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.WebAddressCouldNotOpenForm_OnButtonClicked);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.WebAddressCouldNotOpenForm_KeyUp);
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        #region Windows Control event handlers
        /// <summary>
        /// ModifierKeys must equal Keys.Control exactly, so a click with Ctrl+Shift or with no
        /// modifier does nothing.
        /// </summary>
        private void textBox1_Click(object sender, System.EventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {
                address.ShowInBrowser(false, this);
            }
        }

        private void WebAddressCouldNotOpenForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            if (e.buttonClicked == BannerFormType.Ok)
            {
                this.Close();
            }
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so Escape reaches this handler even while the
        /// text box has focus. CancelButton is null, which leaves this handler as the keyboard way
        /// to close the form.
        /// </summary>
        private void WebAddressCouldNotOpenForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
        #endregion

        #region Localization
        /// <summary>
        /// Pairs this default text with the Text property of errorDescriptionLabel, which
        /// InitializeComponent sets to the same string.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "errorDescriptionLabel", "Text" })]
        protected static string lsErrorDescriptionLabelText = "Windows is reporting that there is no default browser.  Please copy and paste this link into your web browser.";

        /// <summary>
        /// Uses the ignore attribute rather than the targeted one. Whatever this placeholder holds,
        /// the constructor replaces the text box content with the address.
        /// </summary>
        [IgnoreTargetedLocalizedSetting(new string[] { "linkTextBox", "Text" })]
        protected static string lsLinkTextBoxText = "<Link text>";

        // -->Banner form     
        [TargetedLocalizedSetting(new string[] { "Description" })]
        protected static string lsDescription = "PrineRex could not open an HTML link";

        [TargetedLocalizedSetting(new string[] { "Text" })]
        protected static string lsText = "PrineRex";

        [TargetedLocalizedSetting(new string[] { "Title" })]
        protected static string lsTitle = "Could not open link";
        #endregion
    }
}
