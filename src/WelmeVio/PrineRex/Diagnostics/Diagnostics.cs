using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Activities;

namespace WelmeVio.PrineRex.Diagnostics
{
	/// <summary>
	/// Compiles the diagnostics (the program's logs and configuration in one zip file in the
	/// temporary folder) and posts a support request, with the zip where asked for, to the
	/// support request address (setting SupportRequest.Url). The last compiled file stays for the
	/// user to send by hand where posting fails.
	/// </summary>
	public static class Diagnostics
	{
		[LocalizedSetting]
		public static string SubmissionFailureMessage = "The support request could not be posted. Please check the Internet connection, or send the saved diagnostics file by email.";

		[LocalizedSetting]
		private static string lsDiagnosticsEmpty = "The compiled diagnostics file holds nothing.";

		/// <summary>
		/// The progress of the compile and post, for the popup that shows it.
		/// </summary>
		public static readonly ProgressState progressState = new ProgressState();

		/// <summary>
		/// What the web services send their support requests with (through this class).
		/// </summary>
		public static readonly WelmeVio.BA.WebServices.IContactSupportSender ContactSupportSender = new WelmeVio.BA.WebServices.DiagnosticsContactSupportSender();

		static Diagnostics()
		{
			LocalizedSettings.Load(typeof(Diagnostics));
		}

		/// <summary>The volumes seen at a point of interest (the reason), to the event log for a later diagnostics file.</summary>
		public static void CollectStorageInfo(string reason) => WelmeVio.Logging.EventLog.LogDebug("Diagnostics", reason, string.Join("; ", DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => string.Format("{0} {1} {2}/{3}", d.Name, d.DriveType, d.AvailableFreeSpace, d.TotalSize))));

		/// <summary>
		/// Whether the last request compiled a diagnostics file (at DiagnosticFilePath).
		/// </summary>
		public static bool DiagnosticsCompiled { get; private set; }

		public static string DiagnosticFilePath { get; private set; }

		/// <summary>
		/// The largest diagnostics file the support request takes (setting MaxDiagnosticsSizeMB).
		/// </summary>
		public static bool DiagnosticSizeOK(global::WelmeVio.Traverser.FileInfo diagnostics)
		{
			ulong maximum = (ulong)ConfigHelper.GetPropertyAsInt("", "MaxDiagnosticsSizeMB", 100) * 1024UL * 1024UL;
			return diagnostics.Size <= maximum;
		}

		/// <summary>
		/// Reads the compiled zip through; throws where it is missing, damaged or empty.
		/// </summary>
		public static void TestDiagnostics()
		{
			using (ZipArchive zip = ZipFile.OpenRead(DiagnosticFilePath))
			{
				if (zip.Entries.Count == 0)
					throw new InvalidDataException(lsDiagnosticsEmpty);
				byte[] buffer = new byte[81920];
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					using (Stream stream = entry.Open())
						while (stream.Read(buffer, 0, buffer.Length) > 0) { }
				}
			}
		}

		/// <summary>
		/// Compiles the diagnostics where the request includes them, then posts the request;
		/// true where the support address accepted it.
		/// </summary>
		public static bool CompileAndSendDiagnostics(SendInfoArguments arguments)
		{
			DiagnosticsCompiled = false;
			progressState.Progress = 0;
			if (arguments.IncludeDiagnostics)
			{
				DiagnosticFilePath = Compile();
				DiagnosticsCompiled = true;
			}
			progressState.Progress = 50;
			bool posted = Post(arguments, arguments.IncludeDiagnostics ? DiagnosticFilePath : null);
			progressState.Progress = 100;
			return posted;
		}

		/// <summary>
		/// Run at the end of each backup (BackupEngine.AutoSendDiagnostics): the diagnostics go
		/// with a support request only in an edition that submits them of itself.
		/// </summary>
		public static void AutoSubmitDiagnostics()
		{
			if (WelmeVio.Software.Software.Instance.AutoSubmitDiagnostics)
				CompileAndSendDiagnostics(new SendInfoArguments("Automatic diagnostics", string.Empty, string.Empty, SendInfoFeedbackCategory.NoCategoryFeedback, true));
		}

		private static string Compile()
		{
			BasicPreferences preferences = BasicPreferences.GetInstance();
			string zipPath = Path.Combine(preferences.TempPath, "Diagnostics-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + ".zip");
			if (File.Exists(zipPath))
				File.Delete(zipPath);
			using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
			{
				AddDirectory(zip, preferences.LogsPath, "logs");
				AddDirectory(zip, preferences.ConfigurationPath, "configuration");
			}
			return zipPath;
		}

		private static void AddDirectory(ZipArchive zip, string directory, string entryFolder)
		{
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
				return;
			foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
			{
				string entryName = entryFolder + "/" + file.Substring(directory.Length).TrimStart('\\', '/').Replace('\\', '/');
				// A log being written is read through a shared handle rather than skipped.
				using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				using (Stream output = zip.CreateEntry(entryName).Open())
					input.CopyTo(output);
			}
		}

		private static bool Post(SendInfoArguments arguments, string diagnosticsFile)
		{
			using (HttpClient client = new HttpClient())
			using (MultipartFormDataContent content = new MultipartFormDataContent())
			{
				content.Add(new StringContent(arguments.Subject ?? string.Empty), "subject");
				content.Add(new StringContent(arguments.Message ?? string.Empty), "message");
				content.Add(new StringContent(arguments.Email ?? string.Empty), "email");
				content.Add(new StringContent(arguments.Category == null ? string.Empty : arguments.Category.GetType().Name + "." + arguments.Category), "category");
				content.Add(new StringContent(global::WelmeVio.Software.Software.Instance.ProductName ?? string.Empty), "product");
				if (diagnosticsFile != null)
					content.Add(new ByteArrayContent(File.ReadAllBytes(diagnosticsFile)), "diagnostics", Path.GetFileName(diagnosticsFile));
				using (HttpResponseMessage response = client.PostAsync(global::WelmeVio.UrlBuilder.SupportRequest.Url, content).Result)
					return response.IsSuccessStatusCode;
			}
		}
	}
}
