using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace WelmeVio.SupportedApplications.SevenZip
{
	/// <summary>
	/// Where 7-Zip puts what it extracts, and which 7-Zip runs: the 7z.exe beside the
	/// application, else the 7z on the PATH.
	/// </summary>
	public class SevenZipStartInfo
	{
		public string OutputDirectory { get; set; }

		public string ExecutablePath { get; set; }

		public SevenZipStartInfo()
		{
			string besideApplication = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.exe");
			ExecutablePath = File.Exists(besideApplication) ? besideApplication : "7z";
		}
	}

	/// <summary>
	/// Extracts an archive with the 7-Zip command line.
	/// </summary>
	public class SevenZip
	{
		private readonly SevenZipStartInfo startInfo = new SevenZipStartInfo();

		public SevenZipStartInfo StartInfo
		{
			get { return startInfo; }
		}

		/// <summary>
		/// Extracts archivePath into StartInfo.OutputDirectory, keeping the archive's folders or
		/// putting every file straight into the directory; true when 7-Zip reports success.
		/// </summary>
		public bool Extract(bool extractFolders, string archivePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo(startInfo.ExecutablePath,
				string.Format("{0} -y \"-o{1}\" \"{2}\"", extractFolders ? "x" : "e", startInfo.OutputDirectory, archivePath));
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			try
			{
				using (Process process = Process.Start(psi))
				{
					process.WaitForExit();
					return process.ExitCode == 0;
				}
			}
			catch (Win32Exception e)
			{
				WelmeVio.Logging.EventLog.LogEvent(WelmeVio.Logging.EventLevel.Warning, "SevenZip", "Could not run " + startInfo.ExecutablePath, e.Message);
				return false;
			}
		}
	}
}
