using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	/// <summary>
	/// Asks to fetch the Exchange backup library (esebcli2.dll) from the Exchange server when
	/// this machine lacks it; OK copies it and closes only once the library can be used.
	/// </summary>
	public class ExchangeStorageDetectPopup : BannerForm
	{
		[LocalizedSetting]
		protected static string lsTitle = "Exchange backup library not found";

		[LocalizedSetting]
		protected static string lsDescription = "PrineRex needs the Exchange backup library to back up storage groups.";

		[LocalizedSetting]
		protected static string lsCopyText = "The Exchange backup library (esebcli2.dll) is not installed on this machine. Click OK to copy it from the Exchange server {0}.";

		[LocalizedSetting]
		protected static string lsRegistryText = "Exchange is registered on this machine, but its backup library could not be loaded. Click OK to copy it from the Exchange server {0}.";

		[LocalizedSetting]
		protected static string lsCopyFailed = "The Exchange backup library could not be copied from {0}. Make sure the PrineRex user identity can read the server's Exchange installation folder.";

		static ExchangeStorageDetectPopup()
		{
			LocalizedSettings.Load(typeof(ExchangeStorageDetectPopup));
		}

		private readonly ServerInfo serverInfo;

		/// <param name="copyWithoutAsking">Copy the library as soon as the form is shown, without waiting for OK.</param>
		/// <param name="availableRegistryKey">Exchange's registry key is present on this machine.</param>
		public ExchangeStorageDetectPopup(ServerInfo serverInfo, bool copyWithoutAsking, bool availableRegistryKey)
			: base(new Label { AutoSize = false, Width = 380, Height = 80, Text = string.Format(availableRegistryKey ? lsRegistryText : lsCopyText, serverInfo.Name) }, BannerFormType.OkCancel, lsTitle, lsDescription)
		{
			this.serverInfo = serverInfo;
			StartPosition = FormStartPosition.CenterParent;
			OnButtonClicked += ButtonClicked;
			if (copyWithoutAsking)
				Shown += (sender, e) =>
				{
					if (CopyLibrary())
					{
						DialogResult = DialogResult.OK;
						Close();
					}
				};
		}

		private void ButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			if (e.buttonClicked == BannerFormType.Ok && !CopyLibrary())
			{
				MessageBox.Show(this, string.Format(lsCopyFailed, serverInfo.Name), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.OkToClose = false;
			}
		}

		private bool CopyLibrary()
		{
			return ExchangeController.IsEsebclidllFileOnServerUsable(serverInfo, this)
				&& ExchangeController.CopyDll(serverInfo)
				&& ExchangeQuery.CheckExchangeBackupDLL();
		}
	}
}
