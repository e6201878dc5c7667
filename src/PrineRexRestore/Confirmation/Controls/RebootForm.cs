using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace PrineRexRestore.Confirmation.Controls
{
	/// <summary>
	/// Asked after a restore that needs a restart (system files, services): OK restarts now.
	/// </summary>
	public class RebootForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		[TargetedLocalizedSetting("Title")]
		private static string lsTitle = "Restart required";
		[TargetedLocalizedSetting("Text")]
		private static string lsText = "PrineRex - Restore";
		[TargetedLocalizedSetting("Description")]
		private static string lsDescription = "The restore is complete. The computer must be restarted for the restored files to take effect. Restart now?";
		[TargetedLocalizedSetting("OKButtonText")]
		private static string lsOKButtonText = "&Restart now";
		[TargetedLocalizedSetting("CancelButtonText")]
		private static string lsCancelButtonText = "Restart &later";

		public RebootForm()
		{
			ButtonSelection = BannerFormType.OkCancel;
			ClientSize = new Size(477, 180);
			Title = lsTitle;
			Text = lsText;
			Description = lsDescription;
			OKButtonText = lsOKButtonText;
			CancelButtonText = lsCancelButtonText;
		}
	}
}
