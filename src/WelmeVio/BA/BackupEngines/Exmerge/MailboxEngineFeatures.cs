/*
 * Holds four flags that say which features a backup run asks for. DependencyManager.Detect and
 * each requirement's Detect read them to decide what must be present.
 */
using System;
using WelmeVio.BA.Exmerge;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	public class MailboxEngineFeatures
	{
		bool requireUnicodePST;
		bool requireExchangePST;
		bool requirePublicFolders;
		bool requireAutoMailboxRights2007;

		public MailboxEngineFeatures() { }

		/// <summary>
		/// Both PST flags compare the same PSTFormat value, so at most one is true. OutlookUnicode
		/// sets only requireUnicodePST, ExchangeANSI sets only requireExchangePST, and any other
		/// format leaves both false.
		/// </summary>
		public MailboxEngineFeatures(ExmergeEngine engine)
		{
			this.requireUnicodePST = engine.PSTFormat == TargetPSTFormat.OutlookUnicode;
			this.requireExchangePST = engine.PSTFormat == TargetPSTFormat.ExchangeANSI;
			this.requirePublicFolders = engine.DefaultPublicFoldersSelection;
			this.requireAutoMailboxRights2007 = engine.DoSetMailboxRights2007;
		}

		public bool RequireUnicodePST { get { return this.requireUnicodePST; } set { this.requireUnicodePST = value; } }
		public bool RequireExchangePST { get { return this.requireExchangePST; } set { this.requireExchangePST = value; } }
		public bool RequirePublicFolders { get { return this.requirePublicFolders; } set { this.requirePublicFolders = value; } }
		public bool RequireAutoMailboxRights2007 { get { return this.requireAutoMailboxRights2007; } set { this.requireAutoMailboxRights2007 = value; } }
	}
}
