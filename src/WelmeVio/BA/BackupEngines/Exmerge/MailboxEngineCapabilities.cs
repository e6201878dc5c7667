/*
 * Groups the four Capability objects (Unicode PST, Exchange PST, public folder backup and
 * automatic mailbox rights on 2007 servers) that the requirement classes fill in during
 * DependencyManager.Detect. Each instance builds its own four capabilities, so a new instance
 * starts with all of them available and no reinstaller.
 */
using System;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public class MailboxEngineCapabilities
	{
		#region Localized settings

		[LocalizedSetting]
		static string lsUnicodeName;

		[LocalizedSetting]
		static string lsUnicodeDescription;

		[LocalizedSetting]
		static string lsUnicodeFeatures;

		[LocalizedSetting]
		static string lsExchangePSTName;

		[LocalizedSetting]
		static string lsExchangePSTDescription;

		[LocalizedSetting]
		static string lsExchangePSTFeatures;

		[LocalizedSetting]
		static string lsPublicFolderName;

		[LocalizedSetting]
		static string lsPublicFolderDescription;

		[LocalizedSetting]
		static string lsPublicFolderFeatures;

		[LocalizedSetting]
		static string ls2007RightsName;

		[LocalizedSetting]
		static string ls2007RightsDescription;

		[LocalizedSetting]
		static string ls2007RightsFeatures;

		#endregion


		#region Object members

		/// <summary>
		/// These initializers read the static strings. The static constructor runs before the first
		/// instance is created, so they see the assigned and loaded text. Later reassignment of the
		/// static fields does not reach existing instances.
		/// </summary>
		Capability unicodePST = new Capability(lsUnicodeName, lsUnicodeDescription, lsUnicodeFeatures);
		Capability exchangePST = new Capability(lsExchangePSTName, lsExchangePSTDescription, lsExchangePSTFeatures);
		Capability publicFoldersSelection = new Capability(lsPublicFolderName, lsPublicFolderDescription, lsPublicFolderFeatures);
		Capability automaticMailboxRightsOn2007Setting = new Capability(ls2007RightsName, ls2007RightsDescription, ls2007RightsFeatures);

		#endregion


		#region Object methods

		public MailboxEngineCapabilities()
		{ }

		#endregion


		#region Static methods

		static MailboxEngineCapabilities()
		{
            lsUnicodeName = "Unicode PST";
            lsUnicodeDescription = "Back up to Unicode PST using Outlook";
            lsUnicodeFeatures = "No 2GB limit. International character support. Supports Public Folder backup";
            lsExchangePSTName = "Exchange PST";
            lsExchangePSTDescription = "Back up to ANSI PST using Exchange";
            lsExchangePSTFeatures = "Microsoft recommended. 2GB limit. Supports Public Folder backup";
            lsPublicFolderName = "Public Folders Backup";
            lsPublicFolderDescription = "Public Folders Backup";
            // Empty rather than null. Capability would also turn a null into an empty string.
            lsPublicFolderFeatures = string.Empty;
            ls2007RightsName = "Mailbox rights for 2007";
            ls2007RightsDescription = "Set mailbox rights for 2007 servers";
            ls2007RightsFeatures = "Prevents some access errors";

			LocalizedSettings.Load(typeof(MailboxEngineCapabilities));
		}

		#endregion


		#region Object properties

		public Capability UnicodePST { get { return this.unicodePST; } }
		public Capability ExchangePST { get { return this.exchangePST; } }
		public Capability PublicFoldersSelection { get { return this.publicFoldersSelection; } }
		public Capability AutomaticMailboxRightsOn2007Setting { get { return this.automaticMailboxRightsOn2007Setting; } }

		#endregion
	}
}
