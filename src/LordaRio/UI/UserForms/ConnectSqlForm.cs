using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// Connects to a SQL Server: its instance, and Windows' current user or a SQL login. The
	/// connection is tried on a worker thread; when it opens, the controller is told OnConnected
	/// with a Sql ConnectInfo and the dialog closes, else the server's error is shown.
	/// </summary>
	public class ConnectSqlForm : Form
	{
		public UGController mPublisher;

		public bool ConnectAfterShown;

		private readonly TableLayoutPanel _layout = new TableLayoutPanel();
		private readonly Label _serverLabel = new Label();
		private readonly Label _userNameLabel = new Label();
		private readonly Label _passwordLabel = new Label();
		public readonly TextBox ServerText = new TextBox();
		public readonly TextBox UserNameText = new TextBox();
		private readonly TextBox _passwordText = new TextBox();
		public readonly CheckBox UseWindowsAuthenticationCheckBox = new CheckBox();
		private readonly Label _error = new Label();
		private readonly Button _btConnect = new Button();
		private readonly Button _btCancel = new Button();

		public ConnectSqlForm(UGController controller)
		{
			mPublisher = controller;
			InitializeComponent();
			InitializeStrings();
			UseWindowsAuthenticationCheckBox.Checked = true;
			SetControlsState();
		}

		/// <summary>
		/// Reopens a saved connection: it connects at once when shown if the fields are enough.
		/// </summary>
		public ConnectSqlForm(UGController controller, ConnectInfo ci)
			: this(controller)
		{
			ConnectAfterShown = true;
			ServerText.Text = ci.Host;
			UseWindowsAuthenticationCheckBox.Checked = string.IsNullOrEmpty(ci.Username);
			UserNameText.Text = ci.Username;
			if (!string.IsNullOrEmpty(ci.EncryptedPassword))
			{
				_passwordText.Text = CommonUtils.Decrypt(ci.EncryptedPassword);
			}
			SetControlsState();
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			_layout.ColumnCount = 2;
			_layout.RowCount = 6;
			_layout.Dock = DockStyle.Fill;
			_layout.Padding = new Padding(10);
			_layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			foreach (Label label in new[] { _serverLabel, _userNameLabel, _passwordLabel })
			{
				label.AutoSize = true;
				label.Anchor = AnchorStyles.Left;
			}
			ServerText.Name = "ServerText";
			ServerText.Dock = DockStyle.Fill;
			UserNameText.Name = "UserNameText";
			UserNameText.Dock = DockStyle.Fill;
			_passwordText.Name = "PasswordText";
			_passwordText.Dock = DockStyle.Fill;
			_passwordText.UseSystemPasswordChar = true;
			UseWindowsAuthenticationCheckBox.Name = "UseWindowsAuthenticationCheckBox";
			UseWindowsAuthenticationCheckBox.AutoSize = true;
			_error.Name = "Error";
			_error.AutoSize = true;
			_error.ForeColor = Color.Red;
			_error.MaximumSize = new Size(400, 0);

			FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
			_btCancel.DialogResult = DialogResult.Cancel;
			_btCancel.Width = 100;
			_btConnect.Width = 100;
			buttons.Controls.Add(_btCancel);
			buttons.Controls.Add(_btConnect);

			_layout.Controls.Add(_serverLabel, 0, 0);
			_layout.Controls.Add(ServerText, 1, 0);
			_layout.Controls.Add(UseWindowsAuthenticationCheckBox, 1, 1);
			_layout.Controls.Add(_userNameLabel, 0, 2);
			_layout.Controls.Add(UserNameText, 1, 2);
			_layout.Controls.Add(_passwordLabel, 0, 3);
			_layout.Controls.Add(_passwordText, 1, 3);
			_layout.Controls.Add(_error, 0, 4);
			_layout.SetColumnSpan(_error, 2);
			_layout.Controls.Add(buttons, 0, 5);
			_layout.SetColumnSpan(buttons, 2);
			Controls.Add(_layout);

			ServerText.TextChanged += (sender, e) => SetControlsState();
			UserNameText.TextChanged += (sender, e) => SetControlsState();
			_passwordText.TextChanged += (sender, e) => SetControlsState();
			UseWindowsAuthenticationCheckBox.CheckedChanged += (sender, e) => SetControlsState();
			_btConnect.Click += btConnect_Click;
			Shown += ConnectSqlForm_Shown;

			AcceptButton = _btConnect;
			CancelButton = _btCancel;
			ClientSize = new Size(420, 200);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			BackColor = Colors.FormBackColor;
			ForeColor = Colors.FontColor;
			Font = new Font(Font.FontFamily, LordaRio.Resources.Common.FontSize);
			ResumeLayout(true);
		}

		private void InitializeStrings()
		{
			Text = GetString("Caption");
			_serverLabel.Text = GetString("Server");
			UseWindowsAuthenticationCheckBox.Text = GetString("UseWindowsAuthentication");
			_userNameLabel.Text = GetString("UserName");
			_passwordLabel.Text = GetString("Password");
			_btConnect.Text = GetString("Connect");
			_btCancel.Text = GetString("Cancel");
		}

		private static string GetString(string name)
		{
			return ProductManager.ReadResource(string.Format("App/Strings/ConnectSqlForm/{0}", name));
		}

		private void Log(LogType type, string text)
		{
			Logger.Log(type, string.Format("[ConnectSqlForm]{0}", text));
		}

		/// <summary>
		/// A SQL login needs its name and password; Windows authentication uses neither.
		/// </summary>
		private void SetControlsState()
		{
			bool sqlLogin = !UseWindowsAuthenticationCheckBox.Checked;
			UserNameText.Enabled = sqlLogin;
			_passwordText.Enabled = sqlLogin;
			_btConnect.Enabled = !string.IsNullOrEmpty(ServerText.Text)
				&& (!sqlLogin || (!string.IsNullOrEmpty(UserNameText.Text) && !string.IsNullOrEmpty(_passwordText.Text)));
		}

		private void ConnectSqlForm_Shown(object sender, EventArgs e)
		{
			if (ConnectAfterShown && _btConnect.Enabled)
			{
				_btConnect.PerformClick();
			}
		}

		private void btConnect_Click(object sender, EventArgs e)
		{
			ConnectInfo ci = new ConnectInfo
			{
				InjectionType = InjectionTypes.Sql,
				Host = ServerText.Text,
				Username = UseWindowsAuthenticationCheckBox.Checked ? null : UserNameText.Text,
				Password = UseWindowsAuthenticationCheckBox.Checked ? null : _passwordText.Text,
				MenuItemText = ServerText.Text
			};
			_error.Text = "";
			_layout.Enabled = false;
			Cursor = Cursors.WaitCursor;
			Thread t = new Thread(ConnectToSql) { Name = "ConnectToSql", IsBackground = true };
			t.Start(ci);
		}

		/// <summary>
		/// Opens and closes a connection to the server with the dialog's credentials.
		/// </summary>
		public void ConnectToSql(object obj)
		{
			ConnectInfo ci = (ConnectInfo)obj;
			try
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = ci.Host, ConnectTimeout = 15 };
				if (string.IsNullOrEmpty(ci.Username))
				{
					builder.IntegratedSecurity = true;
				}
				else
				{
					builder.UserID = ci.Username;
					builder.Password = ci.Password;
				}

				using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
				{
					connection.Open();
				}

				mPublisher.Notify(UGCommand.OnConnected, ci);
				RunOnUi(() =>
				{
					DialogResult = DialogResult.OK;
					Close();
				});
			}
			catch (Exception e)
			{
				Log(LogType.Error, "ConnectToSql error: " + e.Message + "  " + e.StackTrace);
				RunOnUi(() =>
				{
					_error.Text = e.Message;
					_layout.Enabled = true;
					Cursor = Cursors.Default;
				});
			}
		}

		private void RunOnUi(EmptyDel work)
		{
			if (InvokeRequired)
			{
				Invoke(work);
			}
			else
			{
				work();
			}
		}
	}
}
