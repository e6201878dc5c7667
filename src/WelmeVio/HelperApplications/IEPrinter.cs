using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows.Forms;

using WelmeVio.Drawing.Printing;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using EventLog = WelmeVio.Logging.EventLog;
using WelmeVio.Preferences;
using WelmeVio.Settings;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Prints Web pages, Html content or HTML Files.
    /// </summary>
    [Serializable]
    public class IEPrinter
	{
		[StaticSetting]
		static string IEPrinterExe = @"IEPrinter.exe";

		/// <summary>
		/// Prints Html content to a printer.
		/// </summary>
		/// <param name="printer">Printer to print to.</param>
		/// <param name="htmlContent">Html content to print.</param>
		public static void PrintHtmlContent(string printer, string htmlContent)
		{
			PrintHtmlContent(new string[] {printer}, htmlContent);
		}

		/// <summary>
		/// Prints Html content to a set of printers.
		/// </summary>
		/// <param name="printers">Printers to print to.</param>
		/// <param name="htmlContent">Html content to print.</param>
		public static void PrintHtmlContent(string[] printers, string htmlContent) 
		{
			// One temporary file is shared by every printer and deleted once all printing has
			// finished.
			string strTempFile = CreateHtmlFile(htmlContent);
			try
			{
				foreach (string strPrinter in printers)
				{
					PrintHtmlFile(strPrinter, strTempFile);
				}
			}
			finally
			{
				try
				{
					// A failed delete is ignored so that it cannot hide an exception thrown while
					// printing.
					File.Delete(strTempFile);
				}
				catch {}
			}
		}

		/// <summary>
		/// Prints a Html file to a printer.
		/// </summary>
		/// <param name="printer">Printer to print to.</param>
		/// <param name="htmlFile">Path to Html file to print.</param>
		public static void PrintHtmlFile(string printer, string htmlFile)
		{
			PrintHtmlFile(new string[] {printer}, htmlFile);
		}

		/// <summary>
		/// Prints a Html file to a set of printers
		/// </summary>
		/// <param name="printers">Printers to print to.</param>
		/// <param name="htmlFile">Path to Html file to print.</param>
		public static void PrintHtmlFile(string[] printers, string htmlFile)
		{
			StaticSettings.Load(typeof(BasicPreferences));
			BasicPreferences preferences = BasicPreferences.GetInstance();
			// A new GUID per call gives each print job its own ini file, so concurrent jobs never
			// share one.
			string iniFileName = @"IEPrinter." + Guid.NewGuid().ToString("D") + ".ini";
			string iniFilePath = Path.Combine(preferences.TempPath, iniFileName);
			// The file is opened for appending; since the name is always new, the file always
			// starts empty.
			using (StreamWriter sw = new StreamWriter(iniFilePath, true, Encoding.UTF8))
			{
				sw.WriteLine("[Printers]");
				foreach (string printer in printers)
				{
					sw.WriteLine(printer);
				}
				sw.WriteLine("[HtmlFile]");
				sw.WriteLine(htmlFile);
			}
			// The path is quoted so that a temp folder containing spaces reaches the helper as one
			// argument.
			string argumentsString = @"-ini " + '\"' + iniFilePath + '\"';

			// The helper runs as the configured user, with credentials taken from preferences and
			// no extra SIDs.
			int nProcessId = StartProcess.CreateProcessAsUser(IEPrinterExe,
			                                                  argumentsString,
			                                                  preferences.UserName,
			                                                  preferences.UserPassword,
			                                                  preferences.UserDomain,
			                                                  false,
			                                                  false,
			                                                  new StartProcess.WELL_KNOWN_SID_TYPE[] { });

			// The call blocks until the helper exits, so the html file must stay in place until
			// then; the ini file is left behind.
			Process process = Process.GetProcessById(nProcessId);
			process.WaitForExit();
		}

		static string CreateHtmlFile(string htmlContent)
		{
			// Without an encoding argument, CreateText writes UTF-8.
			string tempFilePath = Path.Combine(BasicPreferences.GetInstance().TempPath, Guid.NewGuid().ToString() + ".html");
			using (StreamWriter writer = File.CreateText(tempFilePath))
			{
				writer.Write(htmlContent);
			}
			return tempFilePath;
		}

		/// <summary>
		/// Prints a set of files to a printer
		/// </summary>
		/// <param name="printer">Printer to print to.</param>
		/// <param name="files">Collection of files to print</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Bug in FxCop - the argument is checked not null "),
		SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Bug in FxCop - the argument is checked not null. Cannot do anything about invisble code")]
		public static void PrintUrls(string printer, string[] files)
		{
			PrintUrls(new string[] {printer}, files);
		}

		/// <summary>
		/// Prints a set of files to a list of printers
		/// </summary>
		/// <param name="printers">Printers to print to.</param>
		/// <param name="files">Collection of files to print</param>
		public static void PrintUrls(string[] printers, string[] files)
		{
			foreach (string file in files)
			{
				// Null entries are skipped, and missing files are logged as warnings rather than
				// stopping the remaining files.
				if (file != null)
				{
					if (!File.Exists(file))
					{
						EventLog.LogError(ErrorLevel.Warning, @"IEPrinter", @"IEPrinter03", @"File not found '" + file + "'");
						continue;
					}

					// A new PrintingLibrary is created for each file, and every file goes to all
					// the given printers.
					PrintingLibrary printingLibrary = new PrintingLibrary(new ArrayList(printers));
					printingLibrary.PrintUrl(file);
				}
			}
		}
	}
}
