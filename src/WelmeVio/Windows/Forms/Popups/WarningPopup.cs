using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Windows.Forms.Popups
{
	/// <summary>
	/// A banner form that warns and asks whether to go on: OK and Cancel, or OK alone with
	/// OKButtonOnly.
	/// </summary>
	public class WarningPopup : BannerForm
	{
		public WarningPopup(string message)
			: this(PopupErrorType.Warning.ToString(), message)
		{
		}

		public WarningPopup(string title, string message)
			: base(CreateMessagePanel(message), BannerFormType.OkCancel, title, "")
		{
			this.Text = title;
			this.StartPosition = FormStartPosition.CenterParent;
		}

		public bool OKButtonOnly
		{
			get { return ButtonSelection == BannerFormType.Ok; }
			set { ButtonSelection = value ? BannerFormType.Ok : BannerFormType.OkCancel; }
		}

		private static Control CreateMessagePanel(string message)
		{
			var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(15, 10, 15, 0) };
			panel.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(450, 0) });
			return panel;
		}
	}
}
