/*
 * Detects the Exchange MAPI client and reports it as the requirement behind the Exchange (ANSI)
 * PST capability. Detect asks the installer whether the client can be installed and whether it
 * already is, and picks help text from that. UpdateCapabilities then marks Exchange PST as met,
 * blocked or untouched. Warnings adds a conflict message when either the MAPI client or Outlook is
 * already present.
 */
using System;

using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public class Exchange2007MAPIRequirement : Requirement
	{
		#region Localized Settings

		[LocalizedSetting]
		static string lsName;

		[LocalizedSetting]
		static string lsDisplayText;

		[LocalizedSetting]
		static string lsCapability1;

		[LocalizedSetting]
		static string lsCapability2;

		[LocalizedSetting]
		static string lsCapability3;

		[LocalizedSetting]
		static string lsWarning1;

		[LocalizedSetting]
		static string lsWarning2;

		[LocalizedSetting]
		static string lsHelpText;

		#endregion


		public Exchange2007MAPIRequirement()
			: base()
		{
		}

		public Exchange2007MAPIRequirement(BaseMailboxComponent component)
			: base(component)
		{
		}

		static Exchange2007MAPIRequirement()
		{
			lsName = "Exchange Server MAPI Client";
			lsDisplayText = "Microsoft Exchange Server MAPI Client (and CDO) 1.2.1";
			lsCapability1 = "Enables creation of ANSI PST files, recommended by Microsoft (2Gig limit)";
			lsCapability2 = "Is incompatible with Outlook, so do not install this if Unicode PST backup is required";
			lsCapability3 = "Is incompatible with the Exchange 2003 Management Tools, so do not install this if you may need PrineRex to automatically set mailbox rights";
			lsWarning1 = "Unicode PST generation via Outlook is not possible on this system due to the presence of the Exchange MAPI Client 1.2.1";
			lsWarning2 = "Exchange MAPI cannot be installed on your system due to the presence of Outlook";
			lsHelpText = "PrineRex can install the Exchange MAPI Client for you";

			LocalizedSettings.Load(typeof(Exchange2007MAPIRequirement));
		}

		public override string ShortName { get { return lsName; } }
		public override string DisplayText { get { return lsDisplayText; } }

		public override string[] Capabilities
		{
			get
			{
				return new string[] { lsCapability1, lsCapability2, lsCapability3 };
			}
		}

		public override string[] Warnings
		{
			get
			{
				// If the client is installed, Warnings reports that it blocks Outlook-based
				// Unicode PST. If it is not installed but possible, Warnings reports that Outlook
				// blocks it on Vista-or-64-bit systems. Otherwise there are no warnings.
				if (this.Installed)
					return new string[] { lsWarning1 };
				else if (this.Possible && this.WindowsInfoProvider.IsVistaOr64bit && OutlookDetector.IsAnyOutlookInstalled())
					return new string[] { lsWarning2 };
				else
					return new string[0];
			}
		}

		public override void Detect(MailboxEngineFeatures requestedFeatures)
		{
			string customReason;
			// customReason is used only when installation is not possible. The client counts as
			// installed only if it is also possible.
			this.possible = this.ExchangeMAPIInstaller.CanBeInstalled(out customReason);
			this.installed = this.Possible && this.ExchangeMAPIInstaller.IsInstalled;

			this.canInstallAutomatically = true;
			this.canUninstallAutomatically = true;

			if (!this.Possible)
			{
				this.helpText = customReason;
			}
			else
			{
				// When the client is installed, helpText is left as it was.
				if (!this.Installed)
				{
					this.helpText = lsHelpText;
				}
			}
		}

		public override void UpdateCapabilities(MailboxEngineCapabilities capabilities)
		{
			// If the client is missing but the MAPI detector already supports Exchange PST, the
			// capability is left untouched, so it stays available with no reinstaller.
			if (!this.Installed)
			{
				if (!this.MAPIDetector.IsExchangePSTSupported)
					capabilities.ExchangePST.SetRequirementsProblem(this);
			}
			else
			{
				capabilities.ExchangePST.SetRequirementsSuccess(this);
			}
		}

		public override void Install(System.Windows.Forms.IWin32Window owner)
		{
			new ExchangeMAPIInstallForm().Install(owner);
		}
	}
}
