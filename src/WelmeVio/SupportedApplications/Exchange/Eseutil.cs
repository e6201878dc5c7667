/*
 * Finds Exchange's bin directory from the MSExchangeIS service entry in the registry and runs
 * eseutil.exe from there, mainly to verify database checksums. Checksum builds the /k arguments
 * and hands them to Execute, which starts the process and collects its standard output. The
 * ExchangeMajorVersion property, read from store.exe's file version, decides whether /i is added.
 * Every call reads the registry again; nothing is cached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using WelmeVio.Core;

namespace WelmeVio.SupportedApplications.Exchange
{
	[Serializable]
	public class Eseutil
	{
		#region Eigenschaften

		#region public int ExchangeMajorVersion

		public int ExchangeMajorVersion
		{
			// Any failure, such as a missing service key or store.exe, yields 0, which Checksum
			// treats like a version below 8.
			get
			{
				try
				{
					string exchangeBinDirectory = this.GetExchangeBinDirectory();
					string exStorePath = Path.Combine(exchangeBinDirectory, "store.exe");

					FileVersionInfo info = FileVersionInfo.GetVersionInfo(exStorePath);
					int exchangeMajorVersion = info.FileMajorPart;

					return exchangeMajorVersion;
				}
				catch
				{
					return 0;
				}
			}
		}
		#endregion public int ExchangeMajorVersion

		#endregion Eigenschaften



		#region Methoden

		public string GetExchangeBinDirectory()
		{
			string appName = "SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS";

			RegistryKey keyApp = Registry.LocalMachine.OpenSubKey(appName);

			// ImagePath may be quoted, e.g. "\"C:\\Exchsrvr\\bin\\store.exe\"", so the quotes are
			// trimmed before the directory "C:\Exchsrvr\bin" is taken.
			string path = (string)keyApp.GetValue("ImagePath", string.Empty);
			path = path.Trim(new char[] { '\"' });

			string directory = Path.GetDirectoryName(path);
			return directory;
		}

		public string GetEseutilPath()
		{
			string dir = GetExchangeBinDirectory();
			if (dir == string.Empty)
			{
				throw new EseutilException("Cannot find the Exchange bin directory.");
			}

			string eseutil = System.IO.Path.Combine(dir, "eseutil.exe");
			if (!File.Exists(eseutil))
			{
				throw new EseutilException("Expected path to eseutil.exe does not exist. Expected " + eseutil);
			}

			return eseutil;
		}

		/// <summary>
		/// Returns true only for exit code 0 and also hands back the full command line for logging.
		/// </summary>
		public bool Execute(string arguments, out string executeCommandLine, out string log, out int returnValue)
		{
			// Run Process
			Process proc = new Process();
			proc.EnableRaisingEvents = false;
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
			proc.StartInfo.FileName = GetEseutilPath();
			proc.StartInfo.WorkingDirectory = GetExchangeBinDirectory();
			proc.StartInfo.Arguments = arguments;
			// UseShellExecute must be false for standard output to be redirected; standard error
			// is not captured.
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.RedirectStandardOutput = true;

			// Capture output stream
			StringBuilder output = new StringBuilder();
			executeCommandLine = proc.StartInfo.FileName + " " + proc.StartInfo.Arguments;

			proc.Start();
			// ReadLine blocks until a line arrives or the stream ends, so output is read while
			// eseutil runs.
			while (!proc.HasExited)
			{
				string line = proc.StandardOutput.ReadLine();
				if (line != null)
				{
					output.AppendLine(line);
				}
			}
			// Drains lines still buffered after exit, until ReadLine returns null at end of
			// stream.
			while (true)
			{
				string line = proc.StandardOutput.ReadLine();
				if (line == null)
				{
					break;
				}
				output.AppendLine(line);
			}

			log = output.ToString();
			returnValue = proc.ExitCode;
			return returnValue == 0;           
		}

		public bool Checksum(string path, out string log, out int returnValue)
		{
			// A trailing "*" suffix marks checksum mode and is cut off, e.g.
			// "\"D:\\db\\priv1.edb*x\"" becomes D:\db\priv1.edb.
			path = path.TrimStart(new char[] { '"' });
			path = path.TrimEnd(new char[] { '"' });
			bool checksum = path.Contains("*");
			if (checksum)
			{
				path = path.Split(new char[] { '*' })[0];
			}
			string arguments = "/k \"" + path + "\" /o";
			// .edb files on Exchange major versions below 8, including an unknown version (0),
			// also get /i.
			if (path.EndsWith(".edb", StringComparison.InvariantCultureIgnoreCase) && ExchangeMajorVersion < 8)
			{
				arguments += " /i";
			}
			string executeCommandLine;
			bool result = Execute(arguments, out executeCommandLine, out log, out returnValue);

			if (checksum)
			{
				// In "*" mode a successful run drops leading blank lines and a first line that
				// starts with "Error:".
				if (result)
				{
					log = log.TrimStart(new char[] { '\n', '\r' });
					if (log.StartsWith("Error:"))
					{
						log = log.Split(new char[] { '\n' }, 2)[1];
					}
				}
			}
			// The command line is put in front of the log so the caller can see exactly what ran.
			log = executeCommandLine + "\n\n" + log;
			return result;
		}

		#endregion Methoden



		#region Subklassen

		[Serializable]
		public class EseutilException : Exception
		{
			public EseutilException(string message)
				: base(message)
			{

			}
		}

		#endregion Subklassen
	}
}
