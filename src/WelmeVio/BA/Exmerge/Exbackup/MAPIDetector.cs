using System;

namespace WelmeVio.BA.Exmerge.Exbackup {
	/// <summary>
	/// Contains the MAPI detection APIs used to determine backup, filtering
	/// and export capabilities on this machine.
	/// </summary>
	[Serializable]
	public class MAPIDetector {
		public MAPIDetector() {}

		/// <summary>
		/// Retrieves a boolean value indicating whether or not this machine is capable of
		/// creating Unicode-encoded PSTs.
		/// </summary>
		public bool IsUnicodePSTSupported {
			// A major version above 10 counts as able to write Unicode files; for example, 11
			// gives true and 10 gives false.
			get { return (this.GetOutlookMajorVersion()>10); }
		}

		/// <summary>
		/// Retrieves a boolean value indicating whether or not this machine is capable of
		/// creating PSTs at all. (Therefore, it can export items to Microsoft Outlook.)
		/// </summary>
		public bool IsOutlookPSTSupported {
			// A major version of zero is taken to mean Outlook is not installed.
			get { return (this.GetOutlookMajorVersion()>0); }
		}

		/// <summary>
		/// Retrieves a boolean value indicating whether or not this machine is running
		/// Exchange MAPI artifacts or not.
		/// </summary>
		public bool IsExchangePSTSupported {
			get { return (this.IsExchangeMapiInstalled()); }
		}

		/// <summary>
		/// Retrieves a boolean value indicating whether or not this machine supports
		/// either Exchange or Outlook MAPI environments.
		/// </summary>
		public bool IsMAPISupported {
			// Each check runs again on every read; nothing is cached.
			get { return (this.IsExchangePSTSupported || this.IsOutlookPSTSupported ); }
		}

		/// <summary>
		/// Virtual so that tests can supply a fixed version instead of probing the machine.
		/// </summary>
		protected virtual uint GetOutlookMajorVersion() {
			return OutlookDetector.GetOutlookMajorVersion();	
		}

		protected virtual bool IsExchangeMapiInstalled() {
			return ExchangeMapiDetector.IsExchangeMapiInstalled();
		}
	}
}
