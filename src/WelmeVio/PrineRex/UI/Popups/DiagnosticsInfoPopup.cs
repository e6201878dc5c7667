using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.PrineRex.UI.Popups
{
	/// <summary>
	/// Tells the user what a support request with diagnostics sends.
	/// </summary>
	public class DiagnosticsInfoPopup : BannerForm
	{
		[LocalizedSetting]
		private static string lsTitle = "What am I sending?";

		[LocalizedSetting]
		private static string lsDiagnosticsContent = "The system diagnostics are the program's log files and its configuration (the job settings), compiled into one zip file. They are sent with your message and email address, and help the support team find the cause of the problem. The zip file is kept in the temporary folder, so you can also send it yourself.";

		static DiagnosticsInfoPopup()
		{
			LocalizedSettings.Load(typeof(DiagnosticsInfoPopup));
		}

		public DiagnosticsInfoPopup()
			: base(new Label { Text = lsDiagnosticsContent, AutoSize = true, MaximumSize = new System.Drawing.Size(450, 0), Padding = new Padding(15, 10, 15, 0) },
				BannerFormType.Ok, lsTitle, string.Empty)
		{
			Text = lsTitle;
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
