/*
 * Detects the Exchange 2007 management tools, which are needed to set mailbox rights on 2007
 * servers automatically. Detect decides installability from the 64-bit/OS checks or the 32-bit
 * installer, records whether automatic rights were requested, and sets help text and an install
 * link by bitness. Warnings speaks only when the feature was requested and the tools are missing.
 * UpdateCapabilities marks the mailbox-rights capability met or blocked.
 */
using System;

using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public class Exchange2007ManagementToolsRequirement : Requirement
	{
		#region Localized settings

		[LocalizedSetting]
		static string lsName;

		[LocalizedSetting]
		static string lsDisplayText64;

		[LocalizedSetting]
		static string lsDisplayText32;

		[LocalizedSetting]
		static string lsCapability;

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string lsWarning;

		[LocalizedSetting]
		static string lsWarningOption1;

		[LocalizedSetting]
		static string lsWarningOption2;

		[LocalizedSetting]
		static string lsInstallLink32Bit;

		[LocalizedSetting]
		static string lsHelpText32Bit;

		[LocalizedSetting]
		static string lsHelpText64Bit;

		#endregion


		/// <summary>
		/// Copied from the request in Detect, so Warnings can stay silent when automatic mailbox
		/// rights were not asked for.
		/// </summary>
		bool requireAutoSet2007;


		public Exchange2007ManagementToolsRequirement()
			: base()
		{
		}

		public Exchange2007ManagementToolsRequirement(BaseMailboxComponent component)
			: base(component)
		{
		}


		static Exchange2007ManagementToolsRequirement()
		{
			lsName = "Exchange 2007 Management Tools";
			lsDisplayText64 = "Microsoft Exchange 2007 Management Tools for 64bit via the Exchange 2007 Server setup disks";
			lsDisplayText32 = "Microsoft Exchange 2007 Management Tools for 32bit via downloadable installer";
			lsCapability = "Allows PrineRex to automatically grant mailbox rights for mailboxes on Exchange 2007 Servers to the Backup User Identity";
			lsWarning = "PrineRex cannot automatically set mailbox rights on 2007 servers {0}";
			lsWarningOption1 = "unless the 2007 Management Tools are installed";
			lsWarningOption2 = "because the 2007 Management Tools cannot be installed on this system";
			lsInstallLink32Bit = "http://www.microsoft.com/downloadS/details.aspx?FamilyID=6be38633-7248-4532-929b-76e9c677e802&displaylang=en";
			lsHelpText32Bit = "The Exchange 2007 Management Tools (32bit) may be downloaded and installed separately";
			lsHelpText64Bit = "The Exchange 2007 Management Tools (64bit) may be installed via the Exchange 2007 Server setup disks";

			LocalizedSettings.Load(typeof(Exchange2007ManagementToolsRequirement));
		}

		#region Exmerge overrides

		public override string ShortName
		{
			get { return lsName; }
		}

		public override string DisplayText
		{
			get
			{
				// The 64-bit and 32-bit routes differ, so the displayed text follows the system's
				// bitness.
				if (this.WindowsInfoProvider.Is64Bit)
					return lsDisplayText64;
				else
					return lsDisplayText32;
			}
		}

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
				// Example: requested, not installed and possible gives "...on 2007 servers unless
				// the 2007 Management Tools are installed". When not possible, the "cannot be
				// installed" option is used instead.
				if (this.Installed || !this.requireAutoSet2007)
					return new string[0];

				string postfix;
				if (this.Possible)
					postfix = lsWarningOption1;
				else
					postfix = lsWarningOption2;

				return new string[] { string.Format(lsWarning, postfix) };
			}
		}

		public override void Detect(MailboxEngineFeatures requestedFeatures)
		{
			this.requireAutoSet2007 = requestedFeatures.RequireAutoMailboxRights2007;

			string customReason = null;
			// Because of short-circuiting, the 32-bit installer is asked, and customReason set,
			// only when the 64-bit condition fails. When the 64-bit condition holds, customReason
			// stays null, but it is not used because Possible is true.
			this.possible = (this.WindowsInfoProvider.Is64Bit && this.WindowsInfoProvider.IsAnyOSLaterThan2000 && !this.ExmergeInstaller.IsExchangeManagementToolsInstalled()) || this.Exchange2007MgmtTools32bitInstaller.CanBeInstalled(out customReason);
			// Installation is checked only through the 32-bit installer.
			this.installed = this.Possible && this.Exchange2007MgmtTools32bitInstaller.IsInstalled;

			// An install link is set only on 32-bit systems. The 64-bit help text points to the
			// server setup disks instead.
			if (!this.WindowsInfoProvider.Is64Bit)
				this.installLink = lsInstallLink32Bit;

			// Both are false, so IsActionEnabled depends on installLink when the tools are
			// possible but not installed.
			this.canInstallAutomatically = false;
			this.canUninstallAutomatically = false;

			if (!this.Possible)
			{
				this.helpText = customReason;
			}
			else
			{
				if (!this.Installed)
				{
					if (this.WindowsInfoProvider.Is64Bit)
						this.helpText = lsHelpText64Bit;
					else
						this.helpText = lsHelpText32Bit;
				}
			}
		}

		public override void UpdateCapabilities(MailboxEngineCapabilities capabilities)
		{
			// On success no reinstaller is recorded, so the capability's problem text becomes
			// empty.
			if (!this.Installed)
				capabilities.AutomaticMailboxRightsOn2007Setting.SetRequirementsProblem(this);
			else
				capabilities.AutomaticMailboxRightsOn2007Setting.SetRequirementsSuccess();
		}

		public override void Install(System.Windows.Forms.IWin32Window owner)
		{
			new Exchange2007MgmtTools32bitInstallForm().Install(owner);
		}
		#endregion
	}
}
