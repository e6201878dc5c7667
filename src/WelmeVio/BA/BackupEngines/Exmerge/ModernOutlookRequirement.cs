/*
 * Detects a supported Outlook and reports it as the requirement behind the Unicode PST capability.
 * Detect derives Installed from the detected Outlook version and Possible from that or from OS
 * support without the MAPI client, then picks help text explaining why or how. Installation is
 * never automatic. UpdateCapabilities marks Unicode PST met or blocked.
 */
using System;

using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public class ModernOutlookRequirement : Requirement
	{
		#region Localized settings

		[LocalizedSetting]
		static string lsName;

		[LocalizedSetting]
		static string lsDisplayText;

		[LocalizedSetting]
		static string lsCapability;

		[LocalizedSetting]
		static string lsHelpText1;

		[LocalizedSetting]
		static string lsHelpText2;

		[LocalizedSetting]
		static string lsHelpText3;

		#endregion


		private MailboxEngineFeatures requestedFeatures;


		public ModernOutlookRequirement()
			: base()
		{
		}


		public ModernOutlookRequirement(BaseMailboxComponent component)
			: base(component)
		{
		}


		static ModernOutlookRequirement()
		{
			lsName = "Outlook 2007 or later (32-bit)";
			lsDisplayText = "32-bit Microsoft Outlook 2007 or 2010. 64-bit Outlook, and Outlook 2013 and later are not supported";
			lsCapability = "Enables creation of Unicode PST files without size limit";
			lsHelpText1 = "Outlook cannot be installed if the Exchange MAPI Client is installed";
			lsHelpText2 = "Outlook 2007/2010 requires Windows XP SP2, Server 2003 SP1 or later";
			lsHelpText3 = "Outlook must be installed via its install disks";

			LocalizedSettings.Load(typeof(ModernOutlookRequirement));
		}

		#region Base overrides

		public override string ShortName { get { return lsName; } }
		public override string DisplayText { get { return lsDisplayText; } }

		public override string[] Capabilities
		{
			get
			{
				return new string[] { lsCapability };
			}
		}

		public override string[] Warnings
		{
			get
			{
				return new string[0];
			}
		}

		public override void Detect(MailboxEngineFeatures requestedFeatures)
		{
			this.requestedFeatures = requestedFeatures;

			bool isExchangeMapiInstalled = this.ExchangeMAPIInstaller.IsInstalled;

			// Installed means some Outlook version is detected (major version above zero) and it
			// is not 2003 or earlier.
			this.installed = OutlookDetector.GetOutlookMajorVersion() > 0 && !OutlookDetector.IsOutlook2003OrEarlier();
			// An installed Outlook is always possible. Otherwise it is possible only when the OS
			// check passes and the Exchange MAPI client is absent, since the two conflict.
			this.possible = this.Installed || (this.WindowsInfoProvider.IsAnyOSEven2000 && !isExchangeMapiInstalled);
			this.canInstallAutomatically = false;
			this.canUninstallAutomatically = false;

			// When it is not possible, the MAPI conflict is reported first and the OS requirement
			// otherwise. When it is possible but missing, the user is told to use the install
			// disks.
			if (!this.Possible)
			{
				if (isExchangeMapiInstalled)
					this.helpText = lsHelpText1;
				else
					this.helpText = lsHelpText2;
			}
			else
			{
				if (!this.Installed)
					this.helpText = lsHelpText3;
			}
		}

		public override void UpdateCapabilities(MailboxEngineCapabilities capabilities)
		{
			// On success no reinstaller is recorded, so the Unicode PST problem text becomes
			// empty.
			if (!this.Installed)
				capabilities.UnicodePST.SetRequirementsProblem(this);
			else
				capabilities.UnicodePST.SetRequirementsSuccess();
		}

		#endregion
	}
}
