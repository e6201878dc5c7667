/*
 * A dialog for editing one net send address. The constructor builds the controls, localizes them
 * and fills in the current address. When OK is pressed, the handler validates the text box and
 * keeps the dialog open if validation fails. The caller reads Address once the dialog returns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.BA.Core;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.GlobalSelections.NetSend
{
	public class EditNetSendPopup : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		private TextBoxWithValidator addressTextBox;
		private Label addressLabel;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Each string array names a target on the form, such as
		/// addressTextBox.Validator.FieldDescription, and the default text matches what
		/// InitializeComponent sets there.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"addressTextBox", "Validator", "FieldDescription"})]
		protected static string lsAddressTextBoxValidatorFieldDescription = "Address";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"addressLabel", "Text"})]
		protected static string lsAddressLabelText = "Address:";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"Description"})]
		protected static string lsDescription = "Edit your net send address";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"Text"})]
		protected static string lsText = "PrineRex - Net send";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new String[]{"Title"})]
		protected static string lsTitle = "Edit address";
		
		//*** Constructors ***
		private EditNetSendPopup()
		{
			// The controls must exist before LocalizeControl can replace their texts.
			InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(EditNetSendPopup));
		}

		/// <summary>
		/// This constructor returns an object with data from an existing BANetSendAddress object
		/// </summary>
		/// <param name="address"></param>
		public EditNetSendPopup(BANetSendAddress address)
			: this()
		{
			// This runs after this(), so the text box already exists when the value is assigned.
			this.Address = address.Address;
		}

		//*** Properties ***
		public string Address
		{
			get {return this.addressTextBox.Text;}
			// The setter is private, so only the constructor fills in the value, and callers see
			// what the user typed.
			private set {this.addressTextBox.Text = value;}
		}

		/// <summary>
		/// Disposing is true only for explicit disposal, and only then are the designer components
		/// released.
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
		/// The text box validator requires non-empty text in net send form, and the label uses the
		/// field description "Address".
		/// </summary>
		private void InitializeComponent()
		{
			this.addressTextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
			this.addressLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// addressTextBox
			// 
			this.addressTextBox.Location = new System.Drawing.Point(80, 75);
			this.addressTextBox.Name = "addressTextBox";
			this.addressTextBox.Size = new System.Drawing.Size(250, 21);
			this.addressTextBox.TabIndex = 2007;
			this.addressTextBox.Validator.FieldDescription = "Address";
			this.addressTextBox.Validator.Validators.RequireContent = true;
			this.addressTextBox.Validator.Validators.RequireNetsendAddress = true;
			// 
			// addressLabel
			// 
			this.addressLabel.AutoSize = true;
			this.addressLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.addressLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.addressLabel.Location = new System.Drawing.Point(20, 79);
			this.addressLabel.Name = "addressLabel";
			this.addressLabel.Size = new System.Drawing.Size(50, 13);
			this.addressLabel.TabIndex = 2009;
			this.addressLabel.Text = "Address:";
			// 
			// EditNetSendPopup
			// 
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OkCancel;
			this.ClientSize = new System.Drawing.Size(344, 153);
			this.Controls.Add(this.addressTextBox);
			this.Controls.Add(this.addressLabel);
			this.Description = "Edit your net send address";
			this.Name = "EditNetSendPopup";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PrineRex - Net send";
			this.Title = "Edit address";
			this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.EditNetSendPopup_OnButtonClicked);
			this.Controls.SetChildIndex(this.addressLabel, 0);
			this.Controls.SetChildIndex(this.addressTextBox, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		private void EditNetSendPopup_OnButtonClicked(object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e) {
			if(e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Ok) {
				// Both buttons are disabled while validation runs, so neither can be pressed again
				// meanwhile.
				this.OKButtonEnabled = false;
				this.CancelButtonEnabled = false;
				WelmeVio.Windows.Forms.Validation.ValidateShell vs = new WelmeVio.Windows.Forms.Validation.ValidateShell(this.addressTextBox, this);
				if(!vs.Validate()) {
					// The event args are passed by ref, so setting OkToClose to false reaches the
					// form and keeps the dialog open.
					e.OkToClose = false;
				}
				// The buttons are turned back on whether or not validation passed.
				this.OKButtonEnabled = true;
				this.CancelButtonEnabled = true;
			}
		}
	}
}
