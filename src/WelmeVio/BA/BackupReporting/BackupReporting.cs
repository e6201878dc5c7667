/*
 * Contains several report types: the user's email settings and the decision on whether a report is
 * emailed, two report sections (a forensic stub and a backed-up-items log), and static handlers
 * for the embedded WebBrowser. LinkClick and browser_Navigating share the static _needCancel flag.
 * A click that opens an original log as a temporary file sets the flag, and the next Navigating
 * event cancels the browser's own navigation and clears it. The same Navigating handler also sends
 * links for listed hosts to the system shell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA.Help;
using WelmeVio.BA.Images;
using WelmeVio.BA.Statistics;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using Path = System.IO.Path;
using WelmeVio.Web;
using Newtonsoft.Json;
using IDesign.Helpers;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// Settings-backed email configuration; the parameterless constructor loads the stored values
	/// straight away, while the serialization constructor relies on the base to restore them.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.User)]
	public class EmailManager : SettingsBase, IEmailManager
	{
		public EmailManager()
		{
			LoadSettings();
		}

		public EmailManager(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// With no addresses nothing is sent whatever the policy; otherwise the policy's predicate
		/// decides, e.g. policy Errors with status MajorWarnings gives false. A policy with no
		/// predicate entry is logged as Major and sends anyway.
		/// </summary>
		public bool ShouldSendEmail(BackupReportStatus reportStatus)
		{
			if (emailAddresses.Any() == false)
			{
				return false;
			}

			Predicate<BackupReportStatus> sendPolicyPredicate;
			if (SendPolicyPredicates.TryGetValue(emailSendPolicy, out sendPolicyPredicate))
			{
				return sendPolicyPredicate(reportStatus);
			}

			EventLog.LogError(ErrorLevel.Major, "EmailManager", string.Empty, string.Format(
				"No predicate found for {0} in {1} so sending email by default.", emailSendPolicy, 
				nameof(SendPolicyPredicates)));

			return true;
		}

		/// <summary>
		/// The addresses are copied into a new list and both fields are assigned before
		/// SaveSettings() runs, so the persisted values are the new ones.
		/// </summary>
		public void SaveSettings(IEnumerable<string> addresses, EmailSendPolicy policy)
		{
			EmailAddresses = addresses.ToList();
			EmailSendPolicy = policy;
			SaveSettings();
		}

		[Setting]
		private List<string> emailAddresses = new List<string>();

		public List<string> EmailAddresses
		{
			get
			{
				return this.emailAddresses;
			}
			set
			{
				this.emailAddresses = value;
			}
		}

		[Setting]
		private EmailSendPolicy emailSendPolicy;

		public EmailSendPolicy EmailSendPolicy
		{
			get
			{
				return emailSendPolicy;
			}
			set
			{
				emailSendPolicy = value;
			}
		}

		/// <summary>
		/// Static and marked NonSetting, so it is shared by all instances and is not persisted.
		/// WarningsOrErrors accepts MinorWarnings, MajorWarnings and Errors; Errors accepts only
		/// Errors.
		/// </summary>
		[NonSetting]
		private static readonly Dictionary<EmailSendPolicy, Predicate<BackupReportStatus>> SendPolicyPredicates =
			new Dictionary<EmailSendPolicy, Predicate<BackupReportStatus>>
			{
				{ EmailSendPolicy.All, s => true},
				{ EmailSendPolicy.Errors, s => s == BackupReportStatus.Errors},
				{ EmailSendPolicy.WarningsOrErrors, s => s == BackupReportStatus.MinorWarnings || s == BackupReportStatus.MajorWarnings || s == BackupReportStatus.Errors}
			};

		/// <summary>
		/// Loads the type's static settings once, before any instance is used.
		/// </summary>
		static EmailManager()
		{
			StaticSettings.Load(typeof(EmailManager));
		}
	}

	/// <summary>
	/// Report section with no plain-text output; its short name carries IgnoreLocalizedSetting,
	/// unlike the names in the other sections.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Internal)]
	public class ForensicSection : BackupReportSection
	{
		[IgnoreLocalizedSetting]
		private static string lsShortName;

		public override int CurrentSettingsVersion { get { return 1; } }

		public override string ShortName
		{
			get
			{
				return lsShortName;
			}
		}

		public override string ToPlainText()
		{
			return string.Empty;
		}

		public ForensicSection()
		{
		}

		static ForensicSection()
		{
			lsShortName = "Cyber Black Box™";
			LocalizedSettings.Load(typeof(ForensicSection));
		}

		public ForensicSection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}
	}

	public static class LinkRedirector
	{
		/// <summary>
		/// Writes the whole string to the file, logs and rethrows any failure, and closes the
		/// writer in the finally block whether or not the write succeeded.
		/// </summary>
		private static void WriteHTMLToFile(string htmlReport, string filename)
		{
			StreamWriter stream = null;

			try
			{
				stream = new StreamWriter(filename);

				stream.Write(htmlReport);
			}
			catch (Exception ex)
			{
				WelmeVio.Logging.EventLog.LogUnhandledException("HTMLReport", "hi", ex);
				throw;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Compared by exact string equality against the URL host in isExternallyBrowsable.
		/// </summary>
		private static string[] externallyBrowsableHosts = new string[] { "www.vendor.example" };
		/// <summary>
		/// Shared by every browser using these handlers: LinkClick sets it when it opens a log
		/// itself, and the next browser_Navigating call cancels once and resets it.
		/// </summary>
		private static bool _needCancel = false;

		// These javascript hooks must be defined in .NET code as attempting to define new handlers in 
		// javascript is fraught with challenges due the way the WebBrowser control works
		public static void LinkClick(Object sender, EventArgs e)
		{
			// The data-original-log-element attribute holds the ID of the element with the log
			// text; if it is missing or no such element exists, the click is left to the browser
			// and the flag is untouched.
			HtmlElement link = ((HtmlElement)sender);
			string documentElementID = link.GetAttribute("data-original-log-element");

			if (string.IsNullOrEmpty(documentElementID) == false)
			{
				HtmlElement logElement = link.Document.GetElementById(documentElementID);

				if (logElement != null)
				{
					// Set before the file is opened, so the navigation that follows this click is
					// cancelled.
					_needCancel = true;

					string tempFolder = Path.Combine(BasicPreferences.GetInstance().TempPath, "OriginalLogs");

					if (Directory.Exists(tempFolder) == false)
					{
						Directory.CreateDirectory(tempFolder);
					}

					// pretty name for the temp file
					string originalLogMainReportFilename = link.GetAttribute("data-main-report-filename");
					string browsableFilename;
					// Without a main report name, every click gets a fresh GUID file; with one,
					// e.g. report "Daily" and element "log3", the file is "Daily-log3.html" and
					// later clicks reuse it.
					if (string.IsNullOrEmpty(originalLogMainReportFilename))
					{
						browsableFilename = Path.Combine(tempFolder, Guid.NewGuid().ToString()) + ".html";
					}
					else
					{
						browsableFilename = Path.Combine(tempFolder, originalLogMainReportFilename) + String.Format("-{0}.html", documentElementID);
					}

					// An existing file is opened as is and is not rewritten with the current
					// element's content.
					if (File.Exists(browsableFilename) == false)
					{
						WriteHTMLToFile(string.Format("<html><head></head><body><samp>{0}</samp></body></html>", logElement.InnerHtml),
										browsableFilename);
					}

					// Opens the file with the shell's default handler for .html files.
					System.Diagnostics.Process.Start(browsableFilename);

					// Old files are pruned after every open rather than on a schedule.
					CleanupOriginalLogsFolder();
				}
			}
		}

		/// <summary>
		/// Deletes files created seven or more days ago; the first exception (for example, a
		/// missing folder or a locked file) is logged and ends the loop for the remaining files.
		/// </summary>
		private static void CleanupOriginalLogsFolder()
		{
			try
			{
				string tempFolder = Path.Combine(BasicPreferences.GetInstance().TempPath, "OriginalLogs");
				string[] filePaths = Directory.GetFiles(tempFolder);
				foreach (string filePath in filePaths)
				{
					DateTime fileCreationTime = File.GetCreationTime(filePath);
					if ((DateTime.Now - fileCreationTime).TotalDays >= 7)
					{
						File.Delete(filePath);
					}
				}
			}
			catch (Exception e)
			{
				WelmeVio.Logging.EventLog.AlternateLog("LinkRedirector", e.Message);
			}
		}

		/// <summary>
		/// The two checks are independent: an external host is always cancelled and opened in the
		/// shell, and a pending _needCancel cancels this navigation whatever its host.
		/// </summary>
		public static void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			if (isExternallyBrowsable(e.Url.Host))
			{
				e.Cancel = true;
				System.Diagnostics.Process.Start(e.Url.ToString());
			}
			if (_needCancel)
			{
				e.Cancel = true;
				_needCancel = false;
			}
		}

		/// <summary>
		/// Case-sensitive comparison of the host against each entry in the list.
		/// </summary>
		private static bool isExternallyBrowsable(string host)
		{
			foreach (String externallyBrowsableHost in externallyBrowsableHosts)
			{
				if (externallyBrowsableHost == host)
				{
					return true;
				}
			}
			return false;
		}
	}
}

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// Plain text is a major header that shows the status, followed by the raw log and a small
	/// break.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Internal)]
	public class BackedUpItemsSection : GenericLogSection
	{
		[LocalizedSetting]
		private static string lsShortName;
		[LocalizedSetting]
		private static string lsSectionHeader;
		[LocalizedSetting]
		private static string lsItemsLog;

		public override string ShortName { get { return lsShortName; } }
		public override string ToPlainText()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat(TextMajorHeader(lsSectionHeader, Status));
			sb.Append(Log);
			sb.Append(TextSmallBreak());
			return sb.ToString();
		}
		public BackedUpItemsSection()
		{
		}

		/// <summary>
		/// English defaults are assigned before LocalizedSettings.Load runs for the type.
		/// </summary>
		static BackedUpItemsSection()
		{
			lsShortName = "Backed Up Items";
			lsSectionHeader = "Backed Up Items Report";
			lsItemsLog = "Backed Up Items Log";

			LocalizedSettings.Load(typeof(BackedUpItemsSection));
		}

		public BackedUpItemsSection(SerializationInfo info, StreamingContext context)
		  : base(info, context)
		{

		}
	}
}
