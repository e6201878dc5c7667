using System;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;
using WelmeVio.BA.Windows.Forms;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	/// <summary>
	/// Base of the mailbox engine's dependency parts: the Windows facts, the installers and the
	/// MAPI detector they look at. A part made from another shares that one's providers, so the
	/// dependency manager and its requirements see the same machine.
	/// </summary>
	[Serializable]
	public abstract class BaseMailboxComponent
	{
		private readonly WindowsInfoProvider windowsInfoProvider;
		private readonly IExmergeInstaller exmergeInstaller;
		private readonly IInstaller exchangeMAPIInstaller;
		private readonly IInstaller exchange2007MgmtTools32bitInstaller;
		private readonly MAPIDetector mapiDetector;

		protected BaseMailboxComponent()
		{
			this.windowsInfoProvider = new WindowsInfoProvider();
			this.exmergeInstaller = new ExmergeInstaller();
			this.exchangeMAPIInstaller = new ExchangeMAPIInstaller();
			this.exchange2007MgmtTools32bitInstaller = new Exchange2007MgmtTools32bitInstaller();
			this.mapiDetector = new MAPIDetector();
		}

		protected BaseMailboxComponent(BaseMailboxComponent component)
		{
			this.windowsInfoProvider = component.windowsInfoProvider;
			this.exmergeInstaller = component.exmergeInstaller;
			this.exchangeMAPIInstaller = component.exchangeMAPIInstaller;
			this.exchange2007MgmtTools32bitInstaller = component.exchange2007MgmtTools32bitInstaller;
			this.mapiDetector = component.mapiDetector;
		}

		public WindowsInfoProvider WindowsInfoProvider { get { return this.windowsInfoProvider; } }
		public IExmergeInstaller ExmergeInstaller { get { return this.exmergeInstaller; } }
		public IInstaller ExchangeMAPIInstaller { get { return this.exchangeMAPIInstaller; } }
		public IInstaller Exchange2007MgmtTools32bitInstaller { get { return this.exchange2007MgmtTools32bitInstaller; } }
		public MAPIDetector MAPIDetector { get { return this.mapiDetector; } }
	}
}
