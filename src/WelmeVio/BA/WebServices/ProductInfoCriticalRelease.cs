using System;

namespace WelmeVio.BA.WebServices {
	/// <summary>
	/// A fault that makes an update critical: the versions from the first broken one (or any
	/// version, where none is given) up to, not including, the version that fixes it.
	/// </summary>
	public class ProductInfoCriticalRelease {

		private readonly string reason;
		private readonly Version fixedVersion;

		public string Reason { get { return reason; } }
		public Version FixedVersion { get { return fixedVersion; } }
		public Version FirstBrokenVersion { get; set; }

		public ProductInfoCriticalRelease(string reason, Version fixedVersion) {
			this.reason = reason;
			this.fixedVersion = fixedVersion;
		}

		public bool IsCriticalUpdate(Version current) {
			return current < FixedVersion && (FirstBrokenVersion == null || current >= FirstBrokenVersion);
		}
	}
}
