/*
 * Overrides MAPIDetector's two detection hooks to return fixed values from the constructor, so its
 * capability properties never consult the real machine.
 */
namespace WelmeVio.BA.Exmerge.Exbackup {
	public class MockMAPIDetector : MAPIDetector {
		private uint outlookMajorVersion;
		private bool isExchangeMapiInstalled;

		/// <summary>
		/// For example, version 10 with false gives IsOutlookPSTSupported true but
		/// IsUnicodePSTSupported false, because Unicode needs a version above 10.
		/// </summary>
		public MockMAPIDetector(uint outlookMajorVersion,bool isExchangeMapiInstalled) {
			this.outlookMajorVersion=outlookMajorVersion;
			this.isExchangeMapiInstalled=isExchangeMapiInstalled;
		}

		protected override uint GetOutlookMajorVersion() {
			return outlookMajorVersion;
		}

		protected override bool IsExchangeMapiInstalled() {
			return isExchangeMapiInstalled;
		}
	}
}
