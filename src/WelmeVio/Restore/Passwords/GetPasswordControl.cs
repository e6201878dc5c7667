/*
 * Shows a modal banner dialog that asks for a password and keeps what was typed. Every constructor
 * chains into the PasswordType constructor, which builds the layout, applies localized text, sets
 * the caption to the product name and picks the explanatory text for Zip or BitLocker. Any button
 * click copies the text box into Password, and a one-shot timer moves focus to the text box once
 * the form is running. Callers can replace the prompt through SetPrompt and replace the button set
 * through the constructors that take a BannerFormType.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.Logging;
using WelmeVio.Win32;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;


namespace WelmeVio.Restore.Passwords {
    public class GetPasswordControl : BannerForm {

        /// <summary>
        /// The string array names the member, or the control and member, that LocalizeControl
        /// assigns this text to; the names match those set in InitializeComponent.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "Title" })]
        static string lsTitle = "Password required";

        /// <summary>
        /// The constructor overwrites the caption with the product name, so this text only survives
        /// as the designer default.
        /// </summary>
        [WelmeVio.Globalization.IgnoreTargetedLocalizedSetting(new string[] { "Text" })]
        static string lsText = " PrineRex - Restore";

        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "OKButtonText" })]
        static string lsOKButtonText = "&Retry";

        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "Description" })]
        static string lsDescription = "The backup you are trying to restore is password protected.";

        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "CustomButtonText" })]
        static string lsCustomButtonText = "&Abort";

        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "CancelButtonText" })]
        static string lsCancelButtonText = "&Skip";

        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "label2", "Text" })]
        static string lsLabel2Text = "The backup you are trying to restore is password protected.";

        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "label1", "Text" })]
        static string lsLabel1Text = "Password:";

        /// <summary>
        /// Used only when the dialog is built for PasswordType.BitLocker; other types keep the
        /// generic text in label2.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSetting]
        static string lsBitLockerPasswordText = "The BitLocker key is not present, so the password used to encrypt the drive is required.";

        [WelmeVio.Globalization.LocalizedSetting]
        static string lsZipPasswordText = "The archive file is AES encrypted, so the password used to encrypt the file is required.";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label2;

        private PasswordType passwordType;
        /// <summary>
        /// Null until a constructor presets it or a button click copies the text box into it.
        /// </summary>
        private string password;

        /// <summary>
        /// Every other constructor runs this one first, so the layout, localization and caption are
        /// always in place before they change anything.
        /// </summary>
        public GetPasswordControl(PasswordType passwordType) {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(GetPasswordControl));

            this.Text = Software.Software.Instance.ProductName;
            this.passwordType = passwordType;

            // Generic and any other type match no case, so label2 keeps its designer or localized
            // text.
            switch (this.passwordType) {
                case PasswordType.Zip:
                    this.label2.Text = GetPasswordControl.lsZipPasswordText;
                    break;

                case PasswordType.BitLocker:
                    this.label2.Text = GetPasswordControl.lsBitLockerPasswordText;
                    break;
            }

            return;
        }

        public GetPasswordControl(string prompt)
            : this(PasswordType.Generic) {
            this.label2.Text = prompt;
            return;
        }

        /// <summary>
        /// The buttons argument replaces the OK, Cancel and Custom set chosen in
        /// InitializeComponent.
        /// </summary>
        public GetPasswordControl(string prompt, BannerFormType buttons)
            : this(prompt) {
            this.label2.Text = prompt;
            this.CustomizeButtons(buttons);
            return;
        }

        /// <summary>
        /// The preset value is what Password returns until a button click copies the text box over
        /// it; the text box itself starts empty.
        /// </summary>
        public GetPasswordControl(string password, PasswordType passwordType)
            : this(passwordType) {
            this.Password = password;
            return;
        }

        public GetPasswordControl(string password, PasswordType passwordType, BannerFormType buttons)
            : this(passwordType) {
            this.Password = password;
            this.CustomizeButtons(buttons);
            return;
        }


        #region Private Methods        

        /// <summary>
        /// Puts the OK and Cancel captions back to the shared BannerForm defaults in place of Retry
        /// and Skip, then applies the requested button set.
        /// </summary>
        private void CustomizeButtons(BannerFormType buttons) {
            this.OKButtonText = BannerForm.lsOkButtonText1;
            this.CancelButtonText = BannerForm.lsCancelButtonText1;
            this.ButtonSelection = buttons;
            return;
        }

        /// <summary>
        /// Runs for every button, Skip and Abort included, so Password holds the typed text
        /// whichever button was pressed; callers tell acceptance apart by the dialog result.
        /// </summary>
        private void GetPasswordControl_OnButtonClicked(object sender, ref BannerFormEventArgs e) {

            this.password = this.textBox1.Text;
            return;
        }

        #endregion


        #region Public Properties

        public string Password {
            get { return this.password; }
            set { this.password = value; }
        }


        #endregion

        public void SetPrompt(string prompt) {
            this.label2.Text = prompt;
            return;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a two-column table: the prompt spans row 0, and the label and masked text box
        /// share row 1, with the text box column taking the remaining width.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this.pnlContent.Location = new System.Drawing.Point(0, 33);
            this.pnlContent.Size = new System.Drawing.Size(350, 105);

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 29);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Password:";

            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(66, 26);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(261, 21);
            this.textBox1.TabIndex = 0;
            this.textBox1.UseSystemPasswordChar = true;

            this.label2.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label2, 2);
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(297, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "The backup you are trying to restore is password protected.";

            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBox1, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 45);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(330, 75);
            this.tableLayoutPanel1.TabIndex = 2007;

            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            this.ButtonSelection = ((WelmeVio.Windows.Forms.Components.BannerFormType) (((WelmeVio.Windows.Forms.Components.BannerFormType.OK | WelmeVio.Windows.Forms.Components.BannerFormType.Cancel) | WelmeVio.Windows.Forms.Components.BannerFormType.Custom)));
            this.CancelButtonText = "&Skip";
            this.ClientSize = new System.Drawing.Size(350, 174);
            this.Controls.Add(this.tableLayoutPanel1);
            this.CustomButtonText = "&Abort";
            this.Description = "The backup you are trying to restore is password protected.";
            this.Name = "GetPasswordControl";
            this.OKButtonText = "&Retry";
            this.ShowSmallTitlePanel = true;
            this.Text = " PrineRex - Restore";
            this.Title = "Password required";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.GetPasswordControl_OnButtonClicked);
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The timer starts enabled when the form is built, so its first tick stops it for good and
        /// gives the text box focus.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            timer1.Stop();
            this.textBox1.Focus();
            return;
        }
    }
}
