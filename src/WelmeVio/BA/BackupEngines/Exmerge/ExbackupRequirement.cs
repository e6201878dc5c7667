/*
 * Represents the built-in mailbox backup component as a requirement that is always met. Detect
 * marks it possible, installed, and installable and uninstallable automatically without checking
 * the machine. Once Detect has run, UpdateCapabilities therefore records it as the public-folder
 * capability's reinstaller rather than as a problem.
 */
using System;

using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public class ExbackupRequirement : Requirement
	{
		#region Localized settings

		[LocalizedSetting]
		static string lsDisplayText;

		[LocalizedSetting]
		static string lsFeature1;

		[LocalizedSetting]
		static string lsFeature2;

		[LocalizedSetting]
		static string lsHelpText;

		#endregion


		public ExbackupRequirement()
			: base()
		{
		}


		public ExbackupRequirement(BaseMailboxComponent component)
			: base(component)
		{
		}


		static ExbackupRequirement()
		{
			lsDisplayText = "PrineRex's Mailbox Backup";
			lsFeature1 = "Allows PrineRex to back up Exchange Public Folders";
			lsFeature2 = "With Outlook 2007/2010 installed allows the generation of Unicode PST files";
			lsHelpText = "Mailbox Backup is part of PrineRex and does not need to be installed";

			LocalizedSettings.Load(typeof(ExbackupRequirement));
		}

		#region Base overrides

		/// <summary>
		/// ShortName is not overridden, so the base class returns this display text in its place.
		/// </summary>
		public override string DisplayText { get { return lsDisplayText; } }

		public override string[] Capabilities
		{
			get
			{
				return new string[] { lsFeature1, lsFeature2 };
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
			this.possible = true;
			this.installed = true;
			this.canInstallAutomatically = true;
			this.canUninstallAutomatically = true;
			this.helpText = lsHelpText;
		}

		public override void UpdateCapabilities(MailboxEngineCapabilities capabilities)
		{
			// After Detect, Installed is true and the success branch runs. The public-folder
			// capability's ShortProblemDescription then reads "<display text> may be
			// reinstalled/upgraded automatically".
			if (!this.Installed)
				capabilities.PublicFoldersSelection.SetRequirementsProblem(this);
			else
				capabilities.PublicFoldersSelection.SetRequirementsSuccess(this);
		}

		public override void Install(System.Windows.Forms.IWin32Window owner)
		{
			new ExbackupInstallForm().Install(owner);
		}

		#endregion
	}
}
