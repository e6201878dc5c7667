/*
 * Builds a credential dialog. The user either keeps the program's own identity, via a check box
 * that starts checked, or enters a user name, password and domain in a panel that is enabled only
 * when that box is cleared. The constructors chain from the parameterless one, which builds the
 * controls, applies localized strings and fills the domain list. The path and logon overloads then
 * overwrite the banner description and the credential fields. Callers read the entered values back
 * through Logon, which builds a new object from the current field text on each get.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using WelmeVio.Globalization;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.BA.Core.IO.ExchangePicker
{
	/// <summary>
	/// Display strings come from the TargetedLocalizedSetting fields below, which LocalizeControl
	/// applies to the named controls after the designer has set their defaults.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class ExchangeAuthForm : BannerForm
	{
		public ExchangeAuthForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ExchangeAuthForm));
			// The domain list starts with the current user's domain; the machine name is offered
			// as a second entry only when it differs, so a local account can be chosen without
			// duplicating the entry.
			domainDropDown.Text = Environment.UserDomainName;
			domainDropDown.Items.Add(Environment.UserDomainName);
			if (Environment.UserDomainName != Environment.MachineName)
			{
				domainDropDown.Items.Add(Environment.MachineName);
			}
			// Selecting index 0 always picks the user's domain, because it was added first.
			domainDropDown.SelectedIndex = 0;
		}

		/// <summary>
		/// The path is shown as the banner description, replacing the designer default "Please log
		/// in.".
		/// </summary>
		public ExchangeAuthForm(string path) : this()
		{
			this.path = path;
			Description = path;
		}

		/// <summary>
		/// Because this chains through this(path) and then this(), the setter below runs after the
		/// domain list has been filled. The supplied domain therefore replaces the default text,
		/// even when that domain is not one of the list entries.
		/// </summary>
		public ExchangeAuthForm(string path, LogonUPD logon) : this(path)
		{
			Logon = logon;
		}

		/// <summary>
		/// Each get builds a new LogonUPD from the current text fields. Fields are read even while
		/// the custom panel is disabled, so callers must check the identity choice themselves.
		/// </summary>
		public LogonUPD Logon
		{
			get
			{
				// The domain is taken from the combo box text, so a typed value not in the list is
				// returned as entered.
				return new LogonUPD(userNameTextBox.Text, passwordTextBox.Text, domainDropDown.Text);
			}
			set
			{
				// The value's members are read directly, so a null logon cannot be passed to this
				// setter.
				userNameTextBox.Text = value.Username;
				passwordTextBox.Text = value.Password;
				domainDropDown.Text = value.Domain;
			}
		}

		/// <summary>
		/// Write-only; it replaces the explanation text that the localized field sets at
		/// construction.
		/// </summary>
		public string Message
		{
			set
			{
				explanationLabel.Text = value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so it can still be null here, and the
			// check guards against that.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeAuthForm));
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.explanationLabel = new System.Windows.Forms.Label();
            this.domainDropDown = new System.Windows.Forms.ComboBox();
            this.domainLabel = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.customAuthPanel = new System.Windows.Forms.Panel();
            this.specificUserLabel = new System.Windows.Forms.Label();
            this.customAuthPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.Location = new System.Drawing.Point(75, 5);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(250, 21);
            this.userNameTextBox.TabIndex = 1;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(75, 30);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(250, 21);
            this.passwordTextBox.TabIndex = 3;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Location = new System.Drawing.Point(0, 9);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(62, 13);
            this.userNameLabel.TabIndex = 0;
            this.userNameLabel.Text = "User name:";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(0, 34);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(57, 13);
            this.passwordLabel.TabIndex = 2;
            this.passwordLabel.Text = "Password:";
            // 
            // explanationLabel
            // 
            this.explanationLabel.Location = new System.Drawing.Point(16, 75);
            this.explanationLabel.Name = "explanationLabel";
            this.explanationLabel.Size = new System.Drawing.Size(344, 71);
            this.explanationLabel.TabIndex = 2006;
            this.explanationLabel.Text = resources.GetString("explanationLabel.Text");
            // 
            // domainDropDown
            // 
            this.domainDropDown.Location = new System.Drawing.Point(75, 55);
            this.domainDropDown.Name = "domainDropDown";
            this.domainDropDown.Size = new System.Drawing.Size(250, 21);
            this.domainDropDown.TabIndex = 5;
            // 
            // domainLabel
            // 
            this.domainLabel.AutoSize = true;
            this.domainLabel.Location = new System.Drawing.Point(0, 59);
            this.domainLabel.Name = "domainLabel";
            this.domainLabel.Size = new System.Drawing.Size(46, 13);
            this.domainLabel.TabIndex = 4;
            this.domainLabel.Text = "Domain:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(20, 152);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(191, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Use the PrineRex user identity";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // customAuthPanel
            // 
            this.customAuthPanel.Controls.Add(this.userNameTextBox);
            this.customAuthPanel.Controls.Add(this.passwordLabel);
            this.customAuthPanel.Controls.Add(this.domainDropDown);
            this.customAuthPanel.Controls.Add(this.userNameLabel);
            this.customAuthPanel.Controls.Add(this.domainLabel);
            this.customAuthPanel.Controls.Add(this.passwordTextBox);
            this.customAuthPanel.Enabled = false;
            this.customAuthPanel.Location = new System.Drawing.Point(20, 200);
            this.customAuthPanel.Name = "customAuthPanel";
            this.customAuthPanel.Size = new System.Drawing.Size(340, 85);
            this.customAuthPanel.TabIndex = 1;
            // 
            // specificUserLabel
            // 
            this.specificUserLabel.AutoSize = true;
            this.specificUserLabel.Location = new System.Drawing.Point(20, 180);
            this.specificUserLabel.Name = "specificUserLabel";
            this.specificUserLabel.Size = new System.Drawing.Size(195, 13);
            this.specificUserLabel.TabIndex = 2007;
            this.specificUserLabel.Text = "Otherwise enter a specific user identity";
            // 
            // ExchangeAuthForm
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancelHelp;
            this.ClientSize = new System.Drawing.Size(374, 333);
            this.Controls.Add(this.specificUserLabel);
            this.Controls.Add(this.customAuthPanel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.explanationLabel);
            this.Description = "Please log in.";
            this.Name = "ExchangeAuthForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Exchange backup";
            this.Title = "Login Required";
            this.Controls.SetChildIndex(this.explanationLabel, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            this.Controls.SetChildIndex(this.customAuthPanel, 0);
            this.Controls.SetChildIndex(this.specificUserLabel, 0);
            this.customAuthPanel.ResumeLayout(false);
            this.customAuthPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Each field names a child control and a property. LocalizeControl writes the field's
		/// value into that property, so a text edited only in the designer is overwritten by the
		/// field's value at construction.
		/// </summary>
		[TargetedLocalizedSetting("specificUserLabel", "Text")]
		protected static string lsSpecificUserLabelText = "Otherwise enter a specific user identity";

		[TargetedLocalizedSetting("domainLabel", "Text")]
		protected static string lsDomainLabelText = "Domain:";

		[TargetedLocalizedSetting("explanationLabel", "Text")]
		protected static string lsExplanationLabelText = "You have entered a valid username and password for this domain, but this user does not have sufficient privileges to access your exchange servers.  Please enter a username and password with access to your exchange database.";

		/// <summary>
		/// With a single argument, the setting targets a property of the form itself rather than a
		/// named child control.
		/// </summary>
		[TargetedLocalizedSetting("Text")]
		protected static string lsText = "PrineRex - Exchange backup";

		[TargetedLocalizedSetting("userNameLabel", "Text")]
		protected static string lsUserNameLabelText = "User name:";

		[TargetedLocalizedSetting("passwordLabel", "Text")]
		protected static string lsPasswordLabelText = "Password:";

		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "Please log in.";

		[TargetedLocalizedSetting("checkBox1", "Text")]
		protected static string lsCheckBox1Text = "Use the PrineRex user identity";

		[TargetedLocalizedSetting("Title")]
		protected static string lsTitle = "Login Required";
		private Label specificUserLabel;
		private Panel customAuthPanel;
		private CheckBox checkBox1;
		/// <summary>
		/// Set only by the path constructor, which also shows the same path as the description.
		/// </summary>
		private string path;
		private TextBox userNameTextBox;
		private TextBox passwordTextBox;
		private Label userNameLabel;
		private Label passwordLabel;
		private Label explanationLabel;
		private ComboBox domainDropDown;
		private Label domainLabel;
		private IContainer components;

		/// <summary>
		/// The custom credential panel is usable only while the program identity box is unchecked;
		/// it starts checked with the panel disabled.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			// Disabling the panel also disables the text boxes and the combo box inside it,
			// because Windows Forms child controls inherit their parent's disabled state.
			customAuthPanel.Enabled = !checkBox1.Checked;
		}
	}
}
