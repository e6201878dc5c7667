using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Windows.Forms.Popups
{
	public enum PopupErrorType
	{
		Error,
		Warning,
		Information
	}

	/// <summary>
	/// A banner form that shows an error message, with OK alone or OK and Cancel when the user is
	/// asked whether to go on, and an optional link to a help page.
	/// </summary>
	public class ErrorPopup : BannerForm
	{
		public ErrorPopup(string message)
			: this(PopupErrorType.Error.ToString(), message, null, false)
		{
		}

		public ErrorPopup(string title, string message)
			: this(title, message, null, false)
		{
		}

		public ErrorPopup(string title, string message, string helpLink, bool askToContinue)
			: base(CreateMessagePanel(message, helpLink), askToContinue ? BannerFormType.OkCancel : BannerFormType.Ok, title, "")
		{
			this.Text = title;
			this.StartPosition = FormStartPosition.CenterParent;
		}

		private static Control CreateMessagePanel(string message, string helpLink)
		{
			var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(15, 10, 15, 0) };
			panel.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(450, 0) });
			if (!string.IsNullOrEmpty(helpLink))
			{
				var link = new LinkLabel { Text = helpLink, AutoSize = true };
				link.LinkClicked += (sender, e) => Process.Start(helpLink);
				panel.Controls.Add(link);
			}
			return panel;
		}

		public static void Show(string message)
		{
			Show(PopupErrorType.Error.ToString(), message, null, false, false, null);
		}

		public static void Show(string title, string message)
		{
			Show(title, message, null, false, false, null);
		}

		public static void Show(string title, string message, string helpLink)
		{
			Show(title, message, helpLink, false, false, null);
		}

		public static bool Show(string title, string message, bool askToContinue)
		{
			return Show(title, message, null, askToContinue, false, null);
		}

		public static bool Show(PopupErrorType type, string message, bool askToContinue, bool topMost)
		{
			return Show(type.ToString(), message, null, askToContinue, topMost, null);
		}

		public static bool Show(string title, string message, bool askToContinue, bool topMost, IWin32Window owner)
		{
			return Show(title, message, null, askToContinue, topMost, owner);
		}

		/// <summary>
		/// Shows the popup modally; true when the user answered OK.
		/// </summary>
		private static bool Show(string title, string message, string helpLink, bool askToContinue, bool topMost, IWin32Window owner)
		{
			using (ErrorPopup popup = new ErrorPopup(title, message, helpLink, askToContinue))
			{
				popup.TopMost = topMost;
				return popup.ShowDialog(owner) == DialogResult.OK;
			}
		}
	}
}
