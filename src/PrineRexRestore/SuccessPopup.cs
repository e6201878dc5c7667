using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Windows.Forms.Popups
{
	/// <summary>
	/// A banner form that tells a job went well, with an OK button.
	/// </summary>
	public class SuccessPopup : BannerForm
	{
		public SuccessPopup(string message)
			: base(CreateMessagePanel(message), BannerFormType.Ok, "Success", "")
		{
			this.Text = "Success";
			this.StartPosition = FormStartPosition.CenterParent;
		}

		private static Control CreateMessagePanel(string message)
		{
			var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(15, 10, 15, 0) };
			panel.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(450, 0) });
			return panel;
		}
	}
}
