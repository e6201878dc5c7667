namespace WelmeVio.BA.Exmerge
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using WelmeVio.BA.Exmerge.Exbackup;
	using WelmeVio.BA.Windows.Forms;
	using WelmeVio.Config;
	using WelmeVio.SupportedApplications.Exchange;

	/// <summary>
	/// Downloads and installs the mailbox export tool (exbackup.exe, copied next to the program's
	/// files where the wrapper runs it from), and tells whether the Exchange management tools
	/// are there (their PowerShell snap-in loads). The download addresses are registry values
	/// (ExbackupDownloadQueryUrl, ExbackupDownloadUrl).
	/// </summary>
	[Serializable]
	public class ExmergeInstaller : DownloadInstaller, IExmergeInstaller
	{
		public override string DownloadQueryUrl
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "ExbackupDownloadQueryUrl", string.Empty); }
		}

		public override string DefaultDownloadUrl
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "ExbackupDownloadUrl", string.Empty); }
		}

		public override string EULAPackageFileName
		{
			get { return "License.txt"; }
		}

		public override bool IsInstalled
		{
			get { return File.Exists(ExbackupWrapper.ExePath); }
		}

		public bool IsExchangeManagementToolsInstalled()
		{
			return new ExchangePowershell().IsExchangePowershellAvailable;
		}

		protected override void Step0_Uninstall()
		{
			if (File.Exists(ExbackupWrapper.ExePath))
				File.Delete(ExbackupWrapper.ExePath);
		}

		protected override bool Step5_Install(string packagePath)
		{
			foreach (string file in Directory.GetFiles(packagePath, "exbackup.exe", SearchOption.AllDirectories))
			{
				File.Copy(file, ExbackupWrapper.ExePath, true);
				break;
			}
			return IsInstalled;
		}
	}

	/// <summary>
	/// An installer whose package holds one Windows Installer file, run silently by msiexec.
	/// </summary>
	[Serializable]
	public abstract class MsiPackageInstaller : DownloadInstaller
	{
		protected override void Step0_Uninstall()
		{
		}

		protected override bool Step5_Install(string packagePath)
		{
			string[] msis = Directory.GetFiles(packagePath, "*.msi", SearchOption.AllDirectories);
			if (msis.Length == 0)
				return false;
			using (Process msiexec = Process.Start(new ProcessStartInfo("msiexec.exe", "/i \"" + msis[0] + "\" /qn") { UseShellExecute = false, CreateNoWindow = true }))
			{
				msiexec.WaitForExit();
				return msiexec.ExitCode == 0 && IsInstalled;
			}
		}
	}

	/// <summary>
	/// The Exchange MAPI client (registry values ExchangeMapiDownloadQueryUrl,
	/// ExchangeMapiDownloadUrl). It can't go beside an installed Outlook.
	/// </summary>
	[Serializable]
	public class ExchangeMAPIInstaller : MsiPackageInstaller
	{
		private static string lsOutlookInstalled = "The Exchange MAPI client cannot be installed while Outlook is installed";

		public override string DownloadQueryUrl
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "ExchangeMapiDownloadQueryUrl", string.Empty); }
		}

		public override string DefaultDownloadUrl
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "ExchangeMapiDownloadUrl", string.Empty); }
		}

		public override string EULAPackageFileName
		{
			get { return "License.rtf"; }
		}

		public override bool IsInstalled
		{
			get { return ExchangeMapiDetector.IsExchangeMapiInstalled(); }
		}

		public override bool CanBeInstalled(out string errorMessage)
		{
			errorMessage = OutlookDetector.IsAnyOutlookInstalled() && !IsInstalled ? lsOutlookInstalled : null;
			return errorMessage == null;
		}
	}

	/// <summary>
	/// The 32 bit Exchange 2007 management tools (registry values
	/// Exchange2007MgmtToolsDownloadQueryUrl, Exchange2007MgmtToolsDownloadUrl), installed when
	/// their PowerShell snap-in loads.
	/// </summary>
	[Serializable]
	public class Exchange2007MgmtTools32bitInstaller : MsiPackageInstaller
	{
		private static string lsNot32Bit = "The 32 bit Exchange management tools can only be installed on a 32 bit Windows";

		public override string DownloadQueryUrl
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "Exchange2007MgmtToolsDownloadQueryUrl", string.Empty); }
		}

		public override string DefaultDownloadUrl
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "Exchange2007MgmtToolsDownloadUrl", string.Empty); }
		}

		public override string EULAPackageFileName
		{
			get { return "License.rtf"; }
		}

		public override bool IsInstalled
		{
			get { return new ExchangePowershell().IsExchangePowershellAvailable; }
		}

		public override bool CanBeInstalled(out string errorMessage)
		{
			errorMessage = Environment.Is64BitOperatingSystem ? lsNot32Bit : null;
			return errorMessage == null;
		}
	}
}
