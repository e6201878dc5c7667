using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.PrineRex.UI.Popups
{
	/// <summary>
	/// Shows an exception in full (type, message, stack trace, inner exceptions) in a read-only
	/// text box the user can copy from.
	/// </summary>
	public class ExceptionInfoPopup : BannerForm
	{
		private ExceptionInfoPopup(string title, Exception exception)
			: base(CreateTextBox(exception), BannerFormType.Ok, title, exception.Message)
		{
			Text = title;
			StartPosition = FormStartPosition.CenterParent;
		}

		private static Control CreateTextBox(Exception exception)
		{
			return new TextBox
			{
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Size = new Size(600, 300),
				Text = exception.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine)
			};
		}

		public static void Show(string title, Exception exception)
		{
			using (ExceptionInfoPopup popup = new ExceptionInfoPopup(title, exception))
				popup.ShowDialog();
		}
	}
}
