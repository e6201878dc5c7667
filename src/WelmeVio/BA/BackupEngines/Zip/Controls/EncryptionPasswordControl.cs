/*
 * Edits an encryption password in two masked text boxes, either embedded as a setting panel or
 * shown alone in a modal BannerForm through ShowModal. LoadMe copies Setting.EncryptionPassword
 * into both boxes, and SaveMe writes back the first. ValidateMe runs the shared password validator
 * before the base container checks. In the modal case, an OK click validates the form and only
 * then copies the first box into Password, while label indents follow the title and subclasses can
 * override UpdateControlsLayout to indent from their own controls.
 */
using System.Windows.Forms;
using WelmeVio.BA.Validation;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace WelmeVio.BA.BackupEngines.Zip.Controls
{
    public class EncryptionPasswordControl : SettingContainer
    {
        protected Label lblPasswordWarning;
        protected TextBoxWithValidator password2TextBox;
        protected TextBoxWithValidator password1TextBox;
        protected Label password2Label;
        protected Label password1Label;
        protected TableLayoutPanel tableLayoutPanel1;
        protected Label labelTitle;

        [IgnoreTargetedLocalizedSetting("labelTitle", "Text")]
        static string lsLabelTitleText = "Encryption";
        [TargetedLocalizedSetting("password1TextBox", "Validator", "FieldDescription")]
        static string lsPassword1TextBoxValidatorFieldDescription = "Password";
        [TargetedLocalizedSetting("password2TextBox", "Validator", "FieldDescription")]
        static string lsPassword2TextBoxValidatorFieldDescription = "Confirm password";
        [TargetedLocalizedSetting("password1Label", "Text")]
        static string lsPassword1LabelText = "Enter password:";
        [TargetedLocalizedSetting("password2Label", "Text")]
        static string lsPassword2LabelText = "Confirm password:";
        [TargetedLocalizedSetting("lblPasswordWarning", "Text")]
        static string lsLblPasswordWarningText = "Forgotten passwords are impossible to retrieve.";
        
        [LocalizedSetting]
        public static string lsZipEncryptionTitle = "ZIP encryption:";

        [LocalizedSetting]
        public static string lsRsyncEncryptionTitle = "Rsync file based encryption:";

        /// <summary>
        /// Holds the form only while ShowModal runs, so the OK handler can validate it.
        /// </summary>
        private BannerForm _form;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The dialog size.
        /// </summary>
        private Size dialogSize = new Size(410, 210);

        public EncryptionPasswordControl()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof (EncryptionPasswordControl));
            this.DialogButtons = BannerFormType.OkCancel;

            // When this registry flag reads true, only the first box drops its no-spaces rule; the
            // confirmation box has no content rules of its own.
            if (ConfigHelper.RegistryOnly.GetPropertyAsBool("", "EncryptionPasswordAllowSpaces", false))
            {
                password1TextBox.Validator.Validators.RequireContentWithoutSpaces = false;
            }
        }

        public EncryptionPasswordControl(BackupEncryption.Destination.ISupportsBackupEncryption setting)
            : this()
        {
            // Chaining to the parameterless constructor creates the controls first; Setting must
            // be set before LoadMe or SaveMe use it.
            Setting = setting;
        }

        /// <summary>
        /// Gets the password that has been entered.
        /// </summary>
        public string Password { get; private set; }
        /// <summary>
        /// Gets or sets the dialog buttons.
        /// </summary>
        public BannerFormType DialogButtons { get; set; }
        /// <summary>
        /// Gets or sets the size of the dialog.
        /// </summary>
        /// <value>The size of the dialog.</value>
        public Size DialogSize
        {
            get { return dialogSize; }
            set { dialogSize = value; }
        }

        public DialogResult ShowModal (IWin32Window owner)
        {
            // Each call builds a fresh form subscribed to form_OnButtonClicked and disposes it
            // once the dialog closes.
            using (_form = GetForm ())
            {
                return _form.ShowDialog (owner);
            }
        }

        /// <summary>
        /// Gets the configured banner form.
        /// </summary>
        /// <returns>A customized banner form.</returns>
        protected BannerForm GetForm()
        {
            BannerForm form = new BannerForm(this, DialogButtons, "", "");
            CustomizeBannerForm(form);
            return form;
        }
        /// <summary>
        /// Sets our specific options and defaults
        /// </summary>
        /// <param name="form"></param>
        private void CustomizeBannerForm(BannerForm form)
        {
            form.Size = DialogSize;
            form.Text = WelmeVio.Software.Software.Instance.ProductName;
            form.ShowSmallTitlePanel = true;
            form.StartPosition = FormStartPosition.CenterParent;
            form.OnButtonClicked += new BannerForm.ButtonClickedEventHandler(form_OnButtonClicked);
        }

        void form_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            // Other buttons close without validation and leave Password as it was, which is null
            // if no OK has succeeded.
            if (e.buttonClicked == BannerFormType.Ok)
            {
                // Validate this control
                if (_form.ValidateMe() == false)
                {
                    // Keeps the dialog open so the input can be corrected.
                    e.OkToClose = false;
                    return;
                }

                Password = password1TextBox.Text;
            }
        }

        public BackupEncryption.Destination.ISupportsBackupEncryption Setting { get; set; }
        
        public string Title
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }
        private bool titleVisible = true;
        public bool TitleVisible
        {
            get { return titleVisible; }
            set
            {
                // Relayout only if value has changed
                if (titleVisible == value)
                    return;

                titleVisible = value;
                labelTitle.Visible = value;
                // Virtual, so a subclass can also move its own controls when the title appears or
                // disappears.
                UpdateControlsLayout();
            }
        }

        #region ISettingsProvider Members
        public override void LoadMe()
        {
            // Both boxes get the stored password, so the confirmation matches until either box is
            // edited.
            password1TextBox.Text = password2TextBox.Text = Setting.EncryptionPassword;
            base.LoadMe();
        }

        public override void SaveMe()
        {
            // Only the first box is stored; ValidateMe is what enforces the match.
            Setting.EncryptionPassword = password1TextBox.Text;
            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool ret = true;
            // On failure, disableBypass is forced true, and the && below short-circuits, so
            // base.ValidateMe is not called and adds no errors.
            if (EncryptionPasswordValidator.ValidateEncryptionPassword(password1TextBox.Text, password2TextBox.Text, true, errorStringList) == false)
            {
                disableBypass = true;
                ret = false;
            }

            return 
                ret &&
                base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }

        #endregion

        // align the password labels, indented relative to the given control
        protected void AlignLabels(Control indentRelativeToControl = null)
        {
            // Suspending layout batches both margin changes into one layout pass on resume.
            SuspendLayout();
            Padding p = password1Label.Margin;
            int indent = 15;
            // Example: a reference control at Left 3 gives an indent of 18; with no control, the
            // labels sit 15 from the cell edge.
            indent += (indentRelativeToControl == null) ? 0 : indentRelativeToControl.Left;
            p = new Padding(indent, p.Top, p.Right, p.Bottom);
            password1Label.Margin = p;

            p = password2Label.Margin;
            p = new Padding(indent, p.Top, p.Right, p.Bottom);
            password2Label.Margin = p;
            ResumeLayout(true);
        } 

        /// <summary>
        /// Aligns the password labels with the title.
        /// </summary>
        protected virtual void UpdateControlsLayout()
        {
            // A hidden title gives no reference, so the labels fall back to the fixed indent of
            // 15.
            AlignLabels(labelTitle.Visible ? labelTitle : null);
        }

        #region Component Designer generated code

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds a two-column grid in which column 0 autosizes for the title and labels and column
        /// 1 takes the remaining width for the boxes and the warning. Row 1 is left empty; the
        /// derived control puts its check box there. Both boxes mask input with '*' and share one
        /// TextChanged handler. Only the first requires non-empty content without spaces and
        /// disables bypass on failure.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPasswordWarning = new System.Windows.Forms.Label();
            this.password2Label = new System.Windows.Forms.Label();
            this.password1Label = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.password2TextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.password1TextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.labelTitle = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPasswordWarning
            // 
            this.lblPasswordWarning.AutoSize = true;
            this.lblPasswordWarning.ForeColor = System.Drawing.Color.Brown;
            this.lblPasswordWarning.Location = new System.Drawing.Point(118, 64);
            this.lblPasswordWarning.Name = "lblPasswordWarning";
            this.lblPasswordWarning.Size = new System.Drawing.Size(237, 13);
            this.lblPasswordWarning.TabIndex = 16;
            this.lblPasswordWarning.Text = "Forgotten passwords are impossible to retrieve.";
            // 
            // password2Label
            // 
            this.password2Label.AutoSize = true;
            this.password2Label.Location = new System.Drawing.Point(15, 46);
            this.password2Label.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.password2Label.Name = "password2Label";
            this.password2Label.Size = new System.Drawing.Size(97, 13);
            this.password2Label.TabIndex = 14;
            this.password2Label.Text = "Confirm password:";
            // 
            // password1Label
            // 
            this.password1Label.AutoSize = true;
            this.password1Label.Location = new System.Drawing.Point(15, 22);
            this.password1Label.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.password1Label.Name = "password1Label";
            this.password1Label.Size = new System.Drawing.Size(86, 13);
            this.password1Label.TabIndex = 12;
            this.password1Label.Text = "Enter password:";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblPasswordWarning, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.password2TextBox, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.password1TextBox, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.password2Label, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.password1Label, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelTitle, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(500, 80);
            this.tableLayoutPanel1.TabIndex = 20;
            // 
            // password2TextBox
            // 
            this.password2TextBox.Location = new System.Drawing.Point(118, 43);
            this.password2TextBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.password2TextBox.Name = "password2TextBox";
            this.password2TextBox.PasswordChar = '*';
            this.password2TextBox.Size = new System.Drawing.Size(250, 21);
            this.password2TextBox.TabIndex = 15;
            this.password2TextBox.Validator.FieldDescription = "Confirm password";
            this.password2TextBox.TextChanged += new System.EventHandler(this.txtPassword1_TextChanged);
            // 
            // password1TextBox
            // 
            this.password1TextBox.Location = new System.Drawing.Point(118, 19);
            this.password1TextBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.password1TextBox.Name = "password1TextBox";
            this.password1TextBox.PasswordChar = '*';
            this.password1TextBox.Size = new System.Drawing.Size(250, 21);
            this.password1TextBox.TabIndex = 13;
            this.password1TextBox.Validator.DisableBypassOnFail = true;
            this.password1TextBox.Validator.FieldDescription = "Password";
            this.password1TextBox.Validator.Validators.RequireContent = true;
            this.password1TextBox.Validator.Validators.RequireContentWithoutSpaces = true;
            this.password1TextBox.TextChanged += new System.EventHandler(this.txtPassword1_TextChanged);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelTitle, 2);
            this.labelTitle.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelTitle.Location = new System.Drawing.Point(3, 3);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(3);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(58, 13);
            this.labelTitle.TabIndex = 17;
            this.labelTitle.Text = "Encryption";
            // 
            // EncryptionPasswordControl
            // 
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "EncryptionPasswordControl";
            this.Size = new System.Drawing.Size(503, 83);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void txtPassword1_TextChanged(object sender, System.EventArgs e)
        {
            // An edit in either box marks the control dirty, including LoadMe's assignment when
            // the text differs.
            HasChanged = true;
        }
    }
}
