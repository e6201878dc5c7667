namespace WelmeVio.BA.Exmerge
{
	using WelmeVio.Activities;
	using WelmeVio.BA.Windows.Forms;
	using WelmeVio.Globalization;

	/// <summary>
	/// Downloads and installs the mailbox export tool.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class ExbackupInstallForm : DownloadInstallForm
	{
		[LocalizedSetting]
		private static string lsText = "PrineRex - Installation of Mailbox Backup";
		[LocalizedSetting]
		private static string lsTitle = "Installing Mailbox Backup";
		[LocalizedSetting]
		private static string lsHeading = "Automatically download and install Mailbox Backup";
		[LocalizedSetting]
		private static string lsProductNameForEULA = "Mailbox Backup";
		[LocalizedSetting]
		private static string lsMustAgreeToEULA = "You must agree to the End User License Agreement (EULA) to install Mailbox Backup";

		static ExbackupInstallForm()
		{
			LocalizedSettings.Load(typeof(ExbackupInstallForm));
		}

		public ExbackupInstallForm()
		{
			this.installer = new ExmergeInstaller();
			this.productName = lsProductNameForEULA;
			this.eulaCaption = lsText;
			this.eulaMessage = lsMustAgreeToEULA;
			Text = lsText;
			Title = lsTitle;
			this.root = new ActivityCollection("Root", lsHeading);
		}
	}

	/// <summary>
	/// Downloads and installs the Exchange MAPI client.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class ExchangeMAPIInstallForm : DownloadInstallForm
	{
		[LocalizedSetting]
		private static string lsText = "PrineRex - Installation of Exchange MAPI";
		[LocalizedSetting]
		private static string lsTitle = "Installing Exchange MAPI";
		[LocalizedSetting]
		private static string lsHeading = "Automatically download and install the Exchange MAPI client";
		[LocalizedSetting]
		private static string lsProductNameForEULA = "Exchange MAPI client";
		[LocalizedSetting]
		private static string lsMustAgreeToEULA = "You must agree to the End User License Agreement (EULA) to install the Exchange MAPI client";

		static ExchangeMAPIInstallForm()
		{
			LocalizedSettings.Load(typeof(ExchangeMAPIInstallForm));
		}

		protected override bool IsRTF
		{
			get { return true; }
		}

		public ExchangeMAPIInstallForm()
		{
			this.installer = new ExchangeMAPIInstaller();
			this.productName = lsProductNameForEULA;
			this.eulaCaption = lsText;
			this.eulaMessage = lsMustAgreeToEULA;
			Text = lsText;
			Title = lsTitle;
			this.root = new ActivityCollection("Root", lsHeading);
		}
	}

	/// <summary>
	/// Downloads and installs the 32 bit Exchange 2007 management tools.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class Exchange2007MgmtTools32bitInstallForm : DownloadInstallForm
	{
		[LocalizedSetting]
		private static string lsText = "PrineRex - Installation of the Exchange management tools";
		[LocalizedSetting]
		private static string lsTitle = "Installing the Exchange management tools";
		[LocalizedSetting]
		private static string lsHeading = "Automatically download and install the Exchange management tools";
		[LocalizedSetting]
		private static string lsProductNameForEULA = "Exchange management tools";
		[LocalizedSetting]
		private static string lsMustAgreeToEULA = "You must agree to the End User License Agreement (EULA) to install the Exchange management tools";

		static Exchange2007MgmtTools32bitInstallForm()
		{
			LocalizedSettings.Load(typeof(Exchange2007MgmtTools32bitInstallForm));
		}

		protected override bool IsRTF
		{
			get { return true; }
		}

		public Exchange2007MgmtTools32bitInstallForm()
		{
			this.installer = new Exchange2007MgmtTools32bitInstaller();
			this.productName = lsProductNameForEULA;
			this.eulaCaption = lsText;
			this.eulaMessage = lsMustAgreeToEULA;
			Text = lsText;
			Title = lsTitle;
			this.root = new ActivityCollection("Root", lsHeading);
		}
	}
}
