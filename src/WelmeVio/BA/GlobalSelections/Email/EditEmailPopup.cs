/*
 * Dialog that shows a mail address's email, recipient name and content type in editable controls,
 * fills them from the object passed to the constructor, and keeps OK from closing until the
 * address passes validation. After the dialog closes, the caller reads EmailAddress,
 * NameOfRecipient and MailContentType, which reflect the controls' current state. The content-type
 * list holds the enum values except None, so the selected index and the enum value differ by one
 * in both directions.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.Core;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Web.Mail;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;

namespace WelmeVio.BA.GlobalSelections.Email
{
	/// <summary>
	/// Dialog for editing a recipient's address, name and message format; the caller reads the
	/// results after OK.
	/// </summary>
	public class EditEmailPopup : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		private System.Windows.Forms.TextBox nameTextBox;
		private WelmeVio.BA.Windows.Forms.TextBoxWithValidator addressTextBox;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label addressLabel;

        private System.Windows.Forms.Label contentTypeLabel;
        private System.Windows.Forms.ComboBox contentTypeComboBox;

		private System.ComponentModel.IContainer components;
		
		private BAMailAddress baMailAddress;

		/// <summary>
		/// Each attribute gives the control and property path (or form property) that its string is
		/// meant for; the default strings match the texts the designer sets in InitializeComponent.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"addressTextBox", "Validator", "FieldDescription"})]
		protected static string lsAddressTextBoxValidatorFieldDescription = "Address";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"nameLabel", "Text"})]
		protected static string lsNameLabelText = "Name:";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"addressLabel", "Text"})]
		protected static string lsAddressLabelText = "Address:";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[] { "contentTypeLabel", "Text" })]
        protected static string lsContentTypeLabelText = "Type:";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"Description"})]
		protected static string lsDescription = "Edit your email address";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"Text"})]
		protected static string lsText = "PrineRex - Email";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"Title"})]
		protected static string lsTitle = "Edit address";

        /// <summary>
        /// Fills the fields from the given address; nothing is written back here.
        /// </summary>
        public EditEmailPopup(BAMailAddress baMailAddress)
		{
			InitializeComponent();
			// This must run after InitializeComponent, because the controls it reaches through
			// this form are only created there.
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(EditEmailPopup));
			this.baMailAddress = baMailAddress;
			this.EmailAddress = baMailAddress.EmailAddress;
			this.NameOfRecipient = baMailAddress.Name;
			this.initialiseContentTypeComboBox(baMailAddress.MailContentType);
		}

		/// <summary>
		/// Reads the text box directly, so the result is whatever the box holds at the time of
		/// reading; only the constructor uses the private setter.
		/// </summary>
		public string EmailAddress
		{
			get {return this.addressTextBox.Text;}
			private set {this.addressTextBox.Text = value;}
		}
        
        public string NameOfRecipient
		{
			get {return this.nameTextBox.Text;}
			private set {this.nameTextBox.Text = value;}
		}
		
		public MailContentType MailContentType
		{
            // The combo box leaves out NotSet, so index 0 maps to enum value 1. This requires
            // NotSet to be 0 and the other values to run on from 1 in declaration order.
            get { return (MailContentType)(this.contentTypeComboBox.SelectedIndex + 1); }
		}

        /// <summary>
        /// Must be called only once, on an empty combo box; a second call would append duplicates
        /// and shift the index mapping.
        /// </summary>
        private void initialiseContentTypeComboBox(MailContentType type) {
            // Adds every format except NotSet, in declaration order, which keeps the
            // index-to-value mapping above.
            foreach(string currentName in Enum.GetNames(typeof(MailContentType))) {
                // Parsing the name back gives the declared value for that name.
                MailContentType v = (MailContentType)Enum.Parse(typeof(MailContentType), currentName);
                // Only None is skipped, so the number of items is one less than the number of enum
                // names.
                if(v != MailContentType.None) {
                    // Each item pairs the localized display text (key) with the enum value.
                    this.contentTypeComboBox.Items.Add(new System.Collections.DictionaryEntry(LocalizedEnums.ToString(v), v));
                }
            }
            // "key" points at the DictionaryEntry key, so the localized name is shown.
            this.contentTypeComboBox.DisplayMember = "key";
            // Opposite of the getter's mapping: value 2 selects index 1.
            this.contentTypeComboBox.SelectedIndex = ((int)type) - 1;
        }


		/// <summary>
		/// The designer container is disposed only when managed resources are being released; the
		/// base call always runs.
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

		/// <summary>
		/// Because the combo box style is DropDownList, the user can pick only listed items. The
		/// address validator requires text that forms an email address, while the name box has no
		/// validator.
		/// </summary>
		private void InitializeComponent()
		{
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.addressLabel = new System.Windows.Forms.Label();
            this.contentTypeLabel = new System.Windows.Forms.Label();
            this.contentTypeComboBox = new System.Windows.Forms.ComboBox();
            this.addressTextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.SuspendLayout();
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(80, 75);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(250, 21);
            this.nameTextBox.TabIndex = 1;
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nameLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.nameLabel.Location = new System.Drawing.Point(20, 79);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(38, 13);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name:";
            // 
            // addressLabel
            // 
            this.addressLabel.AutoSize = true;
            this.addressLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addressLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.addressLabel.Location = new System.Drawing.Point(20, 104);
            this.addressLabel.Name = "addressLabel";
            this.addressLabel.Size = new System.Drawing.Size(50, 13);
            this.addressLabel.TabIndex = 2;
            this.addressLabel.Text = "Address:";
            // 
            // contentTypeLabel
            // 
            this.contentTypeLabel.AutoSize = true;
            this.contentTypeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.contentTypeLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.contentTypeLabel.Location = new System.Drawing.Point(20, 129);
            this.contentTypeLabel.Name = "contentTypeLabel";
            this.contentTypeLabel.Size = new System.Drawing.Size(35, 13);
            this.contentTypeLabel.TabIndex = 4;
            this.contentTypeLabel.Text = "Type:";
            // 
            // contentTypeComboBox
            // 
            this.contentTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.contentTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.contentTypeComboBox.FormattingEnabled = true;
            this.contentTypeComboBox.Location = new System.Drawing.Point(80, 125);
            this.contentTypeComboBox.Name = "contentTypeComboBox";
            this.contentTypeComboBox.Size = new System.Drawing.Size(65, 21);
            this.contentTypeComboBox.TabIndex = 5;
            // 
            // addressTextBox
            // 
            this.addressTextBox.Location = new System.Drawing.Point(80, 100);
            this.addressTextBox.Name = "addressTextBox";
            this.addressTextBox.Size = new System.Drawing.Size(250, 21);
            this.addressTextBox.TabIndex = 3;
            this.addressTextBox.Validator.DisableBypassOnFail = true;
            this.addressTextBox.Validator.FieldDescription = "Address";
            this.addressTextBox.Validator.Validators.RequireContent = true;
            this.addressTextBox.Validator.Validators.RequireEmailAddress = true;
            this.addressTextBox.TextChanged += new System.EventHandler(this.addressTextBox_TextChanged);
            // 
            // EditEmailPopup
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OkCancel;
            this.ClientSize = new System.Drawing.Size(344, 203);
            this.Controls.Add(this.contentTypeComboBox);
            this.Controls.Add(this.contentTypeLabel);
            this.Controls.Add(this.addressLabel);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.addressTextBox);
            this.Controls.Add(this.nameTextBox);
            this.Description = "Edit your email address";
            this.Name = "EditEmailPopup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Email";
            this.Title = "Edit address";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.EditEmailPopup_OnButtonClicked);
            this.Controls.SetChildIndex(this.nameTextBox, 0);
            this.Controls.SetChildIndex(this.addressTextBox, 0);
            this.Controls.SetChildIndex(this.nameLabel, 0);
            this.Controls.SetChildIndex(this.addressLabel, 0);
            this.Controls.SetChildIndex(this.contentTypeLabel, 0);
            this.Controls.SetChildIndex(this.contentTypeComboBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		
		private void addressTextBox_TextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The event args are passed by ref, so setting OkToClose here controls whether the banner
		/// form closes.
		/// </summary>
		private void EditEmailPopup_OnButtonClicked(object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e)
		{
			// Cancel closes without validation.
			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Cancel) {
				return;
			}
			// Only the address box is checked; an empty name does not block OK.
			WelmeVio.Windows.Forms.Validation.ValidateShell vs = new WelmeVio.Windows.Forms.Validation.ValidateShell(this.addressTextBox, this);
			// Stops OK from closing until the address is present and valid.
			if (! vs.Validate()) {
				e.OkToClose = false;
			}
		}
	}
}
