using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// Asks for the password of the password-protected file the controller is opening; after a
	/// wrong one, the incorrect-password message shows above the box.
	/// </summary>
	public class RequestPasswordForm : Form
	{
		public UGController mPublisher;

		private readonly Label _prompt = new Label();
		private readonly Label _incorrectPassword = new Label();
		private readonly TextBox _passwordText = new TextBox();
		private readonly Button _btOk = new Button();
		private readonly Button _btCancel = new Button();

		public RequestPasswordForm(UGController controller, Icon icon)
		{
			mPublisher = controller;
			Icon = icon;
			InitializeComponent();
			InitializeStrings();
		}

		public string Password
		{
			get { return _passwordText.Text; }
		}

		public void ShowIncorrectPasswordMsg()
		{
			_incorrectPassword.Visible = true;
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			FlowLayoutPanel layout = new FlowLayoutPanel
			{
				Dock = DockStyle.Fill,
				FlowDirection = FlowDirection.TopDown,
				WrapContents = false,
				Padding = new Padding(10)
			};
			_prompt.AutoSize = true;
			_prompt.MaximumSize = new Size(340, 0);
			_incorrectPassword.Name = "IncorrectPassword";
			_incorrectPassword.AutoSize = true;
			_incorrectPassword.ForeColor = Color.Red;
			_incorrectPassword.Visible = false;
			_passwordText.Name = "PasswordText";
			_passwordText.Width = 340;
			_passwordText.UseSystemPasswordChar = true;
			_passwordText.TextChanged += (sender, e) => _btOk.Enabled = _passwordText.TextLength > 0;

			FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Width = 340, AutoSize = true };
			_btOk.DialogResult = DialogResult.OK;
			_btOk.Enabled = false;
			_btCancel.DialogResult = DialogResult.Cancel;
			buttons.Controls.Add(_btCancel);
			buttons.Controls.Add(_btOk);

			layout.Controls.Add(_prompt);
			layout.Controls.Add(_incorrectPassword);
			layout.Controls.Add(_passwordText);
			layout.Controls.Add(buttons);
			Controls.Add(layout);

			AcceptButton = _btOk;
			CancelButton = _btCancel;
			ClientSize = new Size(370, 140);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			BackColor = Colors.FormBackColor;
			ForeColor = Colors.FontColor;
			Font = new Font(Font.FontFamily, LordaRio.Resources.Common.FontSize);
			ResumeLayout(true);
		}

		/// <summary>
		/// The prompt names the file ({0} of App/Strings/RequestPasswordForm/Prompt).
		/// </summary>
		private void InitializeStrings()
		{
			Text = GetString("Caption");
			_prompt.Text = string.Format(GetString("Prompt"), string.IsNullOrEmpty(mPublisher.FileName) ? string.Empty : Path.GetFileName(mPublisher.FileName));
			_incorrectPassword.Text = GetString("IncorrectPassword");
			_btOk.Text = GetString("Ok");
			_btCancel.Text = GetString("Cancel");
		}

		private static string GetString(string name)
		{
			return ProductManager.ReadResource(string.Format("App/Strings/RequestPasswordForm/{0}", name));
		}
	}
}
