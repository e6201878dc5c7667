using System.Drawing;
using System.Windows.Forms;

using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Windows.Forms
{
	/// <summary>
	/// A banner form that asks for a logon: user name, password and (unless hidden) domain,
	/// filled from the logon it is given. Logon holds what was entered.
	/// </summary>
	public class AuthenticationForm : BannerForm
	{
		private readonly TextBox userNameBox = new TextBox { Width = 250 };
		private readonly TextBox passwordBox = new TextBox { Width = 250, UseSystemPasswordChar = true };
		private readonly TextBox domainBox = new TextBox { Width = 250 };
		private readonly Label domainLabel = new Label { Text = "Domain:", AutoSize = true };
		private readonly CheckBox checkBox = new CheckBox { AutoSize = true, Visible = false };
		private bool isDomainVisible;

		public AuthenticationForm(string caption, string message, string title, string description, LogonUPD logon)
			: this(caption, message, title, description, logon, true)
		{
		}

		/// <summary>
		/// caption is the window's text; message, when not empty, is shown above the fields.
		/// </summary>
		public AuthenticationForm(string caption, string message, string title, string description, LogonUPD logon, bool isDomainVisible)
			: this(new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(15, 10, 15, 0) }, caption, message, title, description, logon, isDomainVisible)
		{
		}

		private AuthenticationForm(FlowLayoutPanel panel, string caption, string message, string title, string description, LogonUPD logon, bool isDomainVisible)
			: base(panel, BannerFormType.OkCancel, title, description)
		{
			this.Text = caption;
			this.StartPosition = FormStartPosition.CenterParent;

			if (!string.IsNullOrEmpty(message))
				panel.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(450, 0) });
			panel.Controls.Add(checkBox);
			checkBox.CheckedChanged += (s, e) => userNameBox.Enabled = passwordBox.Enabled = domainBox.Enabled = !checkBox.Checked;
			panel.Controls.Add(new Label { Text = "User name:", AutoSize = true });
			panel.Controls.Add(userNameBox);
			panel.Controls.Add(new Label { Text = "Password:", AutoSize = true });
			panel.Controls.Add(passwordBox);
			panel.Controls.Add(domainLabel);
			panel.Controls.Add(domainBox);

			userNameBox.Text = logon.Username;
			passwordBox.Text = logon.Password;
			domainBox.Text = logon.Domain;
			IsDomainVisible = isDomainVisible;
		}

		public bool IsDomainVisible
		{
			get { return isDomainVisible; }
			set { isDomainVisible = domainBox.Visible = domainLabel.Visible = value; }
		}

		/// <summary>
		/// The text of a check box above the fields that, when checked, asks for the backup user's
		/// own identity instead of the logon entered; the check box shows once it has a text.
		/// </summary>
		public string CheckBoxText
		{
			get { return checkBox.Text; }
			set { checkBox.Text = value; checkBox.Visible = !string.IsNullOrEmpty(value); }
		}

		/// <summary>
		/// The logon entered; with the domain hidden, no domain.
		/// </summary>
		public LogonUPD Logon
		{
			get { return new LogonUPD(userNameBox.Text, passwordBox.Text, IsDomainVisible ? domainBox.Text : string.Empty, checkBox.Visible && checkBox.Checked); }
		}
	}
}
