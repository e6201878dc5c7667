using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace PrineRexRestore.Confirmation.Controls
{
	/// <summary>
	/// Asked when the restore point taken before a restore failed: try again, go on without it,
	/// or abort the restore.
	/// </summary>
	public class SnapshotFailedForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		[TargetedLocalizedSetting("Title")]
		private static string lsTitle = "Restore point failed";
		[TargetedLocalizedSetting("Text")]
		private static string lsText = "PrineRex - Restore";
		[TargetedLocalizedSetting("Description")]
		private static string lsDescription = "Windows could not create a restore point before the restore. Retry, continue without a restore point, or abort the restore?";
		[TargetedLocalizedSetting("OKButtonText")]
		private static string lsOKButtonText = "&Retry";
		[TargetedLocalizedSetting("CancelButtonText")]
		private static string lsCancelButtonText = "&Continue";
		[TargetedLocalizedSetting("CustomButtonText")]
		private static string lsCustomButtonText = "&Abort restore";

		public SnapshotFailedForm()
		{
			ButtonSelection = BannerFormType.BtnOkCancelCustom;
			ClientSize = new Size(477, 180);
			Title = lsTitle;
			Text = lsText;
			Description = lsDescription;
			OKButtonText = lsOKButtonText;
			CancelButtonText = lsCancelButtonText;
			CustomButtonText = lsCustomButtonText;
			OnButtonClicked += SnapshotFailedForm_OnButtonClicked;
		}

		/// <summary>
		/// Retry, Skip (go on without a restore point) or Abort; None while the form is open.
		/// </summary>
		public ResponseType Response { get; private set; }

		private void SnapshotFailedForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			if (e.buttonClicked == BannerFormType.BtnOk)
				Response = ResponseType.Retry;
			if (e.buttonClicked == BannerFormType.BtnCancel)
				Response = ResponseType.Skip;
			if (e.buttonClicked == BannerFormType.BtnCustom)
				Response = ResponseType.Abort;
		}
	}
}
