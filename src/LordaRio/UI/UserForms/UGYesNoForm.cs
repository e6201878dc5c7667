using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// A question the user answers Yes or No. Once shown it tells the controller
	/// (SetLastShownYesNoForm), so the main window can close it when the program ends.
	/// </summary>
	public class UGYesNoForm : Form
	{
		public UGController mPublisher;

		private readonly Label _message = new Label();
		private readonly Button _btYes = new Button();
		private readonly Button _btNo = new Button();

		public UGYesNoForm(UGController controller, Icon icon, string caption, string message)
		{
			mPublisher = controller;
			Icon = icon;
			InitializeComponent();
			Text = caption;
			_message.Text = message;
			_btYes.Text = ProductManager.ReadResource("App/Strings/UGYesNoForm/Yes");
			_btNo.Text = ProductManager.ReadResource("App/Strings/UGYesNoForm/No");
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			FlowLayoutPanel layout = new FlowLayoutPanel
			{
				Dock = DockStyle.Fill,
				FlowDirection = FlowDirection.TopDown,
				WrapContents = false,
				AutoSize = true,
				Padding = new Padding(10)
			};
			_message.Name = "Message";
			_message.AutoSize = true;
			_message.MaximumSize = new Size(400, 0);
			_message.Margin = new Padding(3, 3, 3, 12);

			FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Width = 400, AutoSize = true };
			_btYes.DialogResult = DialogResult.Yes;
			_btNo.DialogResult = DialogResult.No;
			buttons.Controls.Add(_btNo);
			buttons.Controls.Add(_btYes);

			layout.Controls.Add(_message);
			layout.Controls.Add(buttons);
			Controls.Add(layout);

			AcceptButton = _btYes;
			CancelButton = _btNo;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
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

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			mPublisher.Notify(UGCommand.SetLastShownYesNoForm, this);
		}
	}
}
