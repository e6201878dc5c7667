using System;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	/// <summary>
	/// The facts about this Windows that the mailbox engine's requirements ask, read from
	/// WindowsInfo.
	/// </summary>
	[Serializable]
	public class WindowsInfoProvider
	{
		public WindowsVersion WindowsVersion
		{
			get { return WindowsInfo.Instance.WindowsVersion; }
		}

		public bool Is64Bit
		{
			get { return WindowsInfo.Instance.Is64Bit; }
		}

		/// <summary>
		/// Windows 2000 or any later Windows (the enum lists the newest first).
		/// </summary>
		public bool IsAnyOSEven2000
		{
			get { return this.WindowsVersion != WindowsVersion.Unknown && this.WindowsVersion <= WindowsVersion.Windows2000; }
		}

		/// <summary>
		/// Any Windows after 2000.
		/// </summary>
		public bool IsAnyOSLaterThan2000
		{
			get { return this.IsAnyOSEven2000 && this.WindowsVersion != WindowsVersion.Windows2000; }
		}

		public bool IsVistaOr64bit
		{
			get { return !WindowsInfo.Instance.PreVista || this.Is64Bit; }
		}
	}
}
