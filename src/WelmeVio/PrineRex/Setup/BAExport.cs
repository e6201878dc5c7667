/*
 * Exports the program's settings and jobs to a zip file, imports such a zip back into the data
 * folder, tracks mailbox jobs that still need recovery, and adds summaries to older catalogue
 * files. Export writes a version file into a temp folder. It then starts a second application
 * domain whose diagnostics path is that temp folder, and passes each settings object from the
 * current domain to it to be saved. Finally it zips the temp folder. ImportAll zips and clears
 * most data subfolders before unzipping an export over them, and keeps the machine's own
 * installation GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.Exmerge;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.GlobalSelections.Printer;
using WelmeVio.BA.ServiceProcess;
using WelmeVio.Commands.Remoting;
using WelmeVio.Core;
using WelmeVio.Daemons.Settings;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Serialization;
using WelmeVio.Serialization.UnRemoting;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Web;
using WelmeVio.Web.Mail;
using Path = System.IO.Path;
using WelmeVio.Functional;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Daemons;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using WelmeVio.BA.BackupSelections.MailboxRestore;

namespace WelmeVio.PrineRex.Setup
{
    /// <summary>
    /// Derives from MarshalByRefObject, so the instance that Export creates in the second domain is
    /// called through a proxy. The static methods run in whichever domain calls them.
    /// </summary>
    [Serializable]
    public class BAExport : MarshalByRefObject
    {
	/// <summary>
	/// The settings daemon started by the constructor, which has this field as its only reference.
	/// </summary>
	private SettingsCommandDaemon settingsDaemon;
	/// <summary>
	/// The logging daemon started by the constructor, which has this field as its only reference.
	/// </summary>
	private StandardLoggingCommandDaemon loggingDaemon;

	/// <summary>
	/// Runs inside the domain that Export creates, with the temp folder as directory.
	/// DiagnosticsPath is set before LogsPath is read, so the logs folder is created from the new
	/// path. The logging daemon and its proxy are set up before the settings daemon.
	/// FlexibleBADaemonProxy gets a NoOpCommandInvoker instead of a daemon-backed invoker.
	/// </summary>
	public BAExport(string directory)
	{
	    BasicPreferences.DiagnosticsPath = directory;
	    DirectoryEx.CreateEntireDirectory(BasicPreferences.GetInstance().LogsPath);

	    loggingDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
	    StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(loggingDaemon));

	    settingsDaemon = SettingsCommandDaemon.CreateInstanceAndStart();
	    SettingsDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(settingsDaemon), false);
        FlexibleBADaemonProxy.SetInstance(new NoOpCommandInvoker(), false);
        }

	/// <summary>
	/// Name of the zip that ImportAll leaves in the data folder. It holds the subfolders that were
	/// there before the import.
	/// </summary>
	public static string SavedSettingsFilename = String.Format("SettingsBackup.zip");
	/// <summary>
	/// Text file at the root of an export with two lines: InternalVersion, then VersionNumber.
	/// </summary>
	public static string QuickVersionFilename = String.Format("BAQuickVersion.txt");

	/// <summary>
	/// Called first by Export, so DynamicInitializer.Initialize runs before any other save in the
	/// second domain. The argument comes from the calling domain and goes through
	/// UnRemoter.UnRemote before SaveSettings.
	/// </summary>
	private void SavePrefs(BasicPreferences prefs)
	{
	    DynamicInitializer.Initialize();
	    BasicPreferences unremotedObj = (BasicPreferences) UnRemoter.UnRemote(prefs);
	    unremotedObj.SaveSettings(true);
	}

	private void SaveMailServer(MailServer mailServer)
	{
	    MailServer unremotedObj = (MailServer) UnRemoter.UnRemote(mailServer);
	    unremotedObj.SaveSettings();
	}

	/// <summary>
	/// Adds the addresses to this domain's GlobalEmailList singleton and saves that list.
	/// </summary>
	private void SaveGlobalEmailList(BAMailAddress[] list)
	{
	    GlobalEmailList.Instance.Add(list);
	    GlobalEmailList.Instance.SaveMe();
	}

	/// <summary>
	/// Takes no data and saves whatever this domain's GlobalPrinterList holds.
	/// </summary>
	private void SaveGlobalPrinterList()
	{
	    GlobalPrinterList.SaveMe();
	}

	private void SaveGlobalSelections(NetworkPath[] networkPaths)
	{
	    BA.GlobalSelections.GlobalSelections.Instance.AddNetworkPath(networkPaths);
	    BA.GlobalSelections.GlobalSelections.Instance.SaveMe();
	}

	/// <summary>
	/// Only resets the check dates. The jobs themselves are saved one by one through SaveJob.
	/// </summary>
	private void SaveJobService(IJobService jobService)
	{
	    IJobService unremoted = (IJobService) UnRemoter.UnRemote(jobService);
	    unremoted.ResetCheckDates();
	}

	/// <summary>
	/// PreExportCleanup runs on the job's destination before the job's settings are saved.
	/// </summary>
	private void SaveJob(BackupJob job)
	{
	    BackupJob unremoted = (BackupJob) UnRemoter.UnRemote(job);
	    unremoted.Destination.PreExportCleanup();
	    unremoted.SaveSettings();
	}

	/// <summary>
	/// The temp folder is created here and deleted at the end. If a save in the second domain
	/// throws, the exception escapes after the domain is unloaded. In that case no zip is written
	/// and the temp folder stays.
	/// </summary>
	public static void Export(string destinationFilePath)
	{
	    string tempfolder = BasicPreferences.GetInstance().GetTempFileName("BAE01");
	    Directory.CreateDirectory(tempfolder);

	    // Written before the second domain exists, so the version lines come from the current
	    // domain's preferences.
	    using (StreamWriter writer = new StreamWriter(Path.Combine(tempfolder, QuickVersionFilename), false))
	    {
		writer.WriteLine(BasicPreferences.GetInstance().InternalVersion);
		writer.WriteLine(BasicPreferences.GetInstance().VersionNumber);
	    }

	    // The only constructor argument: the temp folder becomes the second domain's
	    // DiagnosticsPath.
	    string[] constructors = new string[] { tempfolder };
	    // The new domain reuses the current evidence, base directory and relative search path, so
	    // it loads this same assembly for CreateInstanceAndUnwrap.
	    AppDomain domain = AppDomain.CreateDomain("BAExport", AppDomain.CurrentDomain.Evidence, 
		AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath, false);
	    BAExport be = (BAExport) domain.CreateInstanceAndUnwrap(typeof(BAExport).Assembly.FullName, 
		typeof(BAExport).FullName, false, BindingFlags.Default, null, constructors, null, null);
	    // Every save crosses into the second domain through the proxy be. The finally block
	    // unloads that domain even when a save fails.
	    try
	    {

	    be.SavePrefs(BasicPreferences.GetInstance());
	    MailServer mailServer = MailServer.CreateInstanceUsingSavedSettings();
	    be.SaveMailServer(mailServer);
	    GlobalEmailList emailList = GlobalEmailList.Instance; be.SaveGlobalEmailList(emailList.Addresses);
	    GlobalPrinterList printerList = GlobalPrinterList.Instance; be.SaveGlobalPrinterList();
	    
	    BA.GlobalSelections.GlobalSelections globalSelections = BA.GlobalSelections.GlobalSelections.Instance; 
	    be.SaveGlobalSelections(globalSelections.GetAllNetworkPaths());
	    
	    IJobService jobService = JobService.Instance; 
	    be.SaveJobService(jobService);
	    
	    // Each job listed by the current domain's job service is saved separately, after the
	    // service's check dates are reset.
	    foreach (BackupJob job in jobService.ListJobs()) { be.SaveJob(job); }
	    }
	    finally
	    {
		AppDomain.Unload(domain);
	    }

	    // Any file already at the destination is removed before the ZipArchive is built on that
	    // path.
	    if (File.Exists(destinationFilePath))
	    {
		File.Delete(destinationFilePath);
	    }

	    AbstractFolder folder = new DiskFolder(tempfolder);
	    AbstractFile file = new DiskFile(destinationFilePath);
	    ZipArchive zip = new ZipArchive(file);
	    folder.CopyFilesTo(zip, true, true, "*.*");
            
        Thread.Sleep(500);

        // move logs to the logs directory: needed for Client Console log retrieval
        try
        {
            // Copies the export's log files into a new folder under this domain's LogsPath. Colons
            // in the UTC timestamp become hyphens, so a time part 10:15:30 becomes 10-15-30,
            // because Windows folder names cannot contain colons.
            String unzipLogsPath = Path.Combine(tempfolder, "logs");
            String logsDir = Path.Combine(BasicPreferences.GetInstance().LogsPath, String.Format("BAExport-{0}", DateTime.UtcNow).Replace(":", "-"));
            DirectoryEx.CreateEntireDirectory(logsDir);

            String[] filePaths = Directory.GetFiles(unzipLogsPath);
            foreach (String filePath in Directory.GetFiles(unzipLogsPath))
            {
                // File.Copy is called without overwrite. Any failure in this block, such as a
                // missing logs subfolder making Directory.GetFiles throw, is swallowed by the
                // empty catch.
                File.Copy(filePath, Path.Combine(logsDir, Path.GetFileName(filePath)));
            }
        }
        catch { }

	    try
	    {
		// A temp folder that cannot be deleted is left in place silently.
		Directory.Delete(tempfolder, true);
	    }
	    catch { }
	}

	/// <summary>
	/// The current installation GUID is read before the data folder changes. It is written back
	/// after the imported configuration replaces the existing one.
	/// </summary>
	public static void ImportAll(string sourceFilePath, bool stopStartService)
	{
	    String tempInstallGuid = BasicPreferences.GetInstance().InstallationGuid;
	    if (stopStartService)
	    {
		// Failures to stop the service are ignored, and the import goes on regardless.
		try
		{
		    BAService.StopPrineRexService();
		}
		catch { }
	    }

	    string dir = BasicPreferences.GetInstance().DataPath;
	    string tempdir = BasicPreferences.GetInstance().GetTempFileName("BAE02");
	    Directory.CreateDirectory(tempdir);

	    // The backup zip of the existing subfolders is built inside a fresh temp folder, not in
	    // the data folder being cleared.
	    String saveSettingsPath = Path.Combine(tempdir, SavedSettingsFilename);
	    try
	    {
	    // Subfolders are zipped before they are deleted. DeleteSubdirectories leaves the folders
	    // on its keep list in place.
	    ZipSubdirectories(dir, saveSettingsPath);
	    DeleteSubdirectories(dir);

	    // Only when the backup zip was produced is it copied into the data folder, overwriting any
	    // earlier copy, and the temp folder removed.
	    if (File.Exists(saveSettingsPath))
	    {
		try
		{
		    File.Copy(saveSettingsPath, Path.Combine(dir, SavedSettingsFilename), true);
		}
		catch { }

		try
		{
		    Directory.Delete(tempdir, true);
		}
		catch { }
	    }

	    // Unzips every entry of the export into the data folder.
	    QuickZip.Unzip(sourceFilePath, dir, "*.*");

	    try
	    {
		// A failure here is logged to the event log rather than thrown, so the service is still
		// restarted.
		ReplaceInstallationGuid(BasicPreferences.GetInstance().ConfigurationPath, tempInstallGuid);
	    }
	    catch (Exception ex)
	    {
		EventLog.LogError(ErrorLevel.Error, "BAExport", "", "Error removing installation GUID during import", ex);
	    }

	    }
	    finally
	    {
	    // Runs whether or not the import succeeded. Failures to restart the service are ignored.
	    if (stopStartService)
	    {
		try
		{
		    BAService.StartPrineRexService();
		}
		catch { }
	    }
	    }
	}

	/// <summary>
	/// Deletes the whole data folder, ignoring failures, then recreates it. sourceDir is not read
	/// by this code.
	/// </summary>
	public static void ImportWithFiltering(string sourceDir)
	{
	    string dir = BasicPreferences.GetInstance().DataPath;

	    try
	    {
		if (Directory.Exists(dir))
		{
		    Directory.Delete(dir, true);
		}
	    }
	    catch { }
	    
	    Directory.CreateDirectory(dir);
	}

	/// <summary>
	/// Finds the preferences file by the BasicPreferences full type name plus ".config" and reads
	/// it as UTF-8. Both replacements ignore case.
	/// </summary>
	public static void ReplaceInstallationGuid(string directory, string guid)
	{
	    string prefsFilename = String.Format("{0}.config", typeof(BasicPreferences).FullName);
	    string prefsFilepath = Path.Combine(directory, prefsFilename);
	    string contentsOfCodeFile = String.Empty;

	    using (StreamReader reader = new StreamReader(prefsFilepath, Encoding.UTF8))
	    {
		contentsOfCodeFile = reader.ReadToEnd();
	    }

	    // The greedy .* with Singleline spans from the first opening tag to the last closing tag,
	    // across line breaks. With guid g, <InstallationGuid>a</InstallationGuid> becomes
	    // <InstallationGuid>g</InstallationGuid>. An empty guid leaves an empty element.
	    string regexPatternToMatch = @"(<InstallationGuid>)(.*)(</InstallationGuid>)";
	    string newContentsOfCodeFile = Regex.Replace(contentsOfCodeFile, regexPatternToMatch, "$1" + guid + "$3",
		RegexOptions.IgnoreCase | RegexOptions.Singleline);

	    if (guid != String.Empty)
	    {
		// Handles the self-closing form. <InstallationGuid /> becomes
		// <InstallationGuid>g</InstallationGuid>. At least one space is needed before "/>", so
		// <InstallationGuid/> is not matched.
		string regexPatternNeededForNewVersion = @"(<)(InstallationGuid)([ ]+)(/>)";
		newContentsOfCodeFile = Regex.Replace(newContentsOfCodeFile, regexPatternNeededForNewVersion, "<$2>" + guid + "</$2>",
		    RegexOptions.IgnoreCase | RegexOptions.Singleline);
	    }

	    // The file is rewritten only when a replacement changed its text.
	    if (newContentsOfCodeFile != contentsOfCodeFile)
	    {
		using (StreamWriter writer = new StreamWriter(prefsFilepath, false, Encoding.UTF8))
		{
		    writer.Write(newContentsOfCodeFile);
		}
	    }
	}

	/// <summary>
	/// Only the direct subfolders of parentFolder go into the archive, each with its contents.
	/// Files sitting directly in parentFolder are not added. A subfolder that fails to copy is
	/// skipped, and the rest are still added.
	/// </summary>
	private static void ZipSubdirectories(String parentFolder, String zipFilePath)
	{
	    AbstractFolder folder = new DiskFolder(parentFolder);
	    AbstractFile file = new DiskFile(zipFilePath);
	    ZipArchive zip = new ZipArchive(file);
	    AbstractFolder[] subFolders = folder.GetFolders(false, "*");

	    foreach (AbstractFolder subFolder in subFolders)
	    {
		try
		{
		    subFolder.CopyTo(zip, true);
		}
		catch { }
	    }
	}

	private static void DeleteSubdirectories(string directory)
	{
	    // Delete PrineRex's subdirectories
	    String[] subDirectories = Directory.GetDirectories(directory);
	    foreach (String dir in subDirectories)
	    {
		// Folders in this list survive an import. Names are compared case-sensitively against the
		// last path segment. The temporary folder holds the import's own backup of the settings.
		List<String> keepDirNames = new List<String>(new String[] { "logs", "imgs", "Events", "add_catalogues", "catalogues", "CryptoSafeGuardResults", "forensics", "temp" });
		// Find returns null when no keep name equals the folder's last segment, and only then is
		// the folder deleted. A folder named Logs is therefore deleted. Delete failures are
		// ignored.
		if (keepDirNames.Find(delegate(String keepDir) { return Path.GetFileName(dir) == keepDir; }) == null)
		{
		    try
		    {
			Directory.Delete(dir, true);
		    }
		    catch { }
		}
	    }
	}
    }

    /// <summary>
    /// Holds the jobs whose mailbox recovery is still pending, with the Exmerge engine and stored
    /// recovery action for each.
    /// </summary>
    [Serializable]
    public class MailboxRecovery
    {
	/// <summary>
	/// The job's own engine is used if it is an ExmergeEngine with active mailbox selections.
	/// Otherwise only the first embedded ExmergeEngine is checked, and the loop stops there whether
	/// or not its selections are active. A job is added only if its stored action is not
	/// NoneRequired. A job passed twice makes Dictionary.Add throw.
	/// </summary>
	public MailboxRecovery(BackupJob[] allJobs)
	{
	    recoveryList = new Dictionary<BackupJob, ExmergeEngine>();

	    foreach (BackupJob job in allJobs)
	    {
		ExmergeEngine engine = null;
		if (job.BackupEngine is ExmergeEngine)
		{
		    ExchangeMailboxSelections selections = ((IExmergeSelectionsCollection)job.Selections).ExchangeMailboxSelections;
		    if ((selections != null) && selections.HasActiveSelections)
		    {
			engine = (ExmergeEngine)job.BackupEngine;
		    }
		}
		else
		{
		    foreach (IEmbeddedEngine embeddedEngine in job.BackupEngine.EmbeddedEngines)
		    {
			if (embeddedEngine is ExmergeEngine)
			{
			    ExchangeMailboxSelections embeddedSelections = ((IExmergeSelectionsCollection)embeddedEngine.Selections).ExchangeMailboxSelections;
			    if ((embeddedSelections == null) || !embeddedSelections.HasActiveSelections)
			    {
				break;
			    }
			    engine = (ExmergeEngine)embeddedEngine;
			    break;
			}
		    }
		}

		if (engine != null)
		{
		    ExmergeJobTransients transients = new ExmergeJobTransients(job.Key);
		    if (transients.Sep09RecoveryAction != MailboxRecoveryAction.NoneRequired)
		    {
			transientLookup.Add(job, transients);
			recoveryList.Add(job, engine);
		    }
		}
	    }
	}

	public MailboxRecovery PerformStageTwoSetupForAutomaticRecovery_ExchangeANSI()
	{
	    // Computed once over all engines before any job is removed. An empty list makes TrueForAll
	    // return true, so containsAnsiPST is false.
	    bool containsAnsiPST = !(new List<ExmergeEngine>(recoveryList.Values)).TrueForAll(delegate(ExmergeEngine engine) { return engine.PSTFormat != TargetPSTFormat.ExchangeANSI; });

	    // Iterates over a copy of the keys because matching entries are removed from both
	    // dictionaries inside the loop.
	    foreach (BackupJob job in new List<BackupJob>(recoveryList.Keys))
	    {
		ExmergeJobTransients transients = transientLookup[job];

		// Jobs marked PerformRecovery are kept (the engine clears the mark once it has recovered).
		// When an ANSI PST is present, only suspended jobs have their action cleared. Without one,
		// every other job is cleared.
		if (transients.Sep09RecoveryAction != MailboxRecoveryAction.PerformRecovery)
		{
		    if (containsAnsiPST && !job.Suspended)
		    {
			continue;
		    }

		    transients.Sep09RecoveryAction = MailboxRecoveryAction.NoneRequired;
		    transients.Save();
		    recoveryList.Remove(job);
		    transientLookup.Remove(job);
		}
	    }

	    // Returns this instance so a call can follow on the narrowed list.
	    return this;
	}

	public bool IsRecoveryRequired
	{
	    // True while any job remains in the list.
	    get { return recoveryList.Count > 0; }
	}

	/// <summary>
	/// Jobs that are still listed and have an action other than NoneRequired are set to
	/// NoneRequired, saved and dropped from both dictionaries.
	/// </summary>
	public void DisableRecovery()
	{
	    foreach (BackupJob job in new List<BackupJob>(recoveryList.Keys))
	    {
		ExmergeJobTransients transients = transientLookup[job];

		if (transients.Sep09RecoveryAction != MailboxRecoveryAction.NoneRequired)
		{
		    transients.Sep09RecoveryAction = MailboxRecoveryAction.NoneRequired;
		    transients.Save();
		    recoveryList.Remove(job);
		    transientLookup.Remove(job);
		}
	    }
	}

	/// <summary>
	/// Only PerformRecovery jobs are saved again. With runNow set, each one is queued with
	/// a 6-hour run-now configuration. expectedExecutionKey keeps the first key returned.
	/// </summary>
	public void PerformRecovery(bool runNow, out string expectedExecutionKey)
	{
	    expectedExecutionKey = null;
	    string executionKey = null;
	    // Jobs whose action is not PerformRecovery are left untouched and stay in both
	    // dictionaries.
	    foreach (BackupJob job in new List<BackupJob>(recoveryList.Keys))
	    {
		ExmergeJobTransients transients = transientLookup[job];
		if (transients.Sep09RecoveryAction == MailboxRecoveryAction.PerformRecovery)
		{
		    transients.Sep09RecoveryAction = MailboxRecoveryAction.PerformRecovery;
		    transients.Save();

		    if (runNow)
		    {
			// Each queued run gets its own destination object with ExportCurrentPeriod set.
			ExchangeMailboxDirectoryLocation destination = new ExchangeMailboxDirectoryLocation();		    
			destination.ExportCurrentPeriod = true;

	            RunNowConfiguration configuration =  ExmergeSchemeHelpers.ConfigureRunNow(TimeSpan.FromHours(6), destination);
	            FlexibleBADaemonProxy.Instance.Jobs.UpdateJobForRunNowForConfiguration(job.Key, configuration, out executionKey);
	            // The ?? keeps the first non-null key. If the returned keys are null, k2 and k3 in
	            // that order, the result is k2.
	            expectedExecutionKey = expectedExecutionKey ?? executionKey;
		    }
		}
	    }
	}

	/// <summary>
	/// Keyed by the same jobs as transientLookup. Every removal drops the job from both, because
	/// the methods look up transientLookup[job] for each key of this one.
	/// </summary>
	private Dictionary<BackupJob, ExmergeEngine> recoveryList = new Dictionary<BackupJob, ExmergeEngine>();
	private Dictionary<BackupJob, ExmergeJobTransients> transientLookup = new Dictionary<BackupJob, ExmergeJobTransients>();
    }

    public class PreV7CatalogueUpgrader
    {
	/// <summary>
	/// Returns false without opening the catalogue if BackupSummary.FromFileCatalogue yields any
	/// summary for the file. Otherwise it builds a summary and returns true.
	/// </summary>
	public static bool UpgradeCatalogue(Traverser.Path fullPath)
	{
	    BackupSummary summary;
	    foreach (var existingSummary in BackupSummary.FromFileCatalogue(fullPath))
		return false;	    

	    FileCatalogue.FileCatalogue fileCatalogue = new FileCatalogue.FileCatalogue(fullPath.LogicalPath, false);
	    fileCatalogue.Open(new NullPasswordPrompter<CatalogueID>());
	    summary = new BackupSummary(fileCatalogue);
	    
	    // Reset positions the catalogue before GetDirectoryRecord is read until it returns an
	    // empty record. Only records that are volume roots add their root, and each root is added
	    // once.
	    fileCatalogue.Reset();
	    DirectoryRecord directory;
	    List<Traverser.Path> rootList = new List<Traverser.Path>();
	    
	    while (!(directory = fileCatalogue.GetDirectoryRecord()).IsEmpty)
	    {
		Traverser.Path volumeRoot = Traverser.Path.FromString(directory.Name);
		if (volumeRoot.IsVolumeRoot && !rootList.Contains(volumeRoot.VolumeRoot))
		{
		    rootList.Add(volumeRoot.VolumeRoot);
		}
	    }
	    
	    foreach (Traverser.Path path in rootList)
	    {
		Console.WriteLine(path.LogicalPath);
	    }

	    // Only components that were backed up and succeeded are asked for. A null collection adds
	    // no VSS writers.
	    VssFactory.GetMetadataOptions options = new VssFactory.GetMetadataOptions();
	    options.IncludeOnlyBackedUpComponents = true;
	    options.IncludeOnlySuccessfulComponents = true;
	    WriterMetadataCollection metaCollection = VssFactory.GetBackedUpMetadata(fileCatalogue, options);
	    
	    if (metaCollection != null)
	    {
		foreach (WriterMetadata meta in metaCollection.Writers)
		{
		    // Writer ID, Writer Name, System State ID.
		    summary.AddVssApp(meta.WriterId, meta.WriterName, meta.IsSystemStateWriter);
		}
	    }

	    if(!String.IsNullOrEmpty(fileCatalogue.ExchangeMetadataXML))
	    {
		// Exchange servers are added only when the catalogue carries Exchange metadata that loads
		// to a non-null object.
		MailboxJobRestoreInfo mailboxInfo = MailboxJobRestoreInfo.LoadFromSerializedData(fileCatalogue.ExchangeMetadataXML);

		if (mailboxInfo != null)
		{
		    foreach (WelmeVio.SupportedApplications.ServerInfo servInfo in mailboxInfo.Servers.Select(s => s.Server))
		    {
			summary.AddExchangeServer(servInfo);
		    }
		}
	    }

	    // Summaries of embedded catalogues are merged into this one, read from each embedded
	    // catalogue's BAC file path.
	    foreach (FileCatalogue.FileCatalogue embeddedCatalogue in fileCatalogue.EmbeddedCSVBackupCatalogue)
	    {
		foreach (BackupSummary subSummary in BackupSummary.FromFileCatalogue(embeddedCatalogue.BACFilePath))
		{
		    summary.Merge(subSummary);
		}
	    }

	    summary.Update();
	    fileCatalogue.Close(null);
	    summary.PreV7Catalogue = true;
	    // The execution key is built after Update and Close, from the summary's job key.
	    summary.ExecutionKey = GenerateUniqueExecutionKey(summary.JobKey);
	    int length;
	    // length from SaveToXml is passed to CorrectLengthInCatalogue once the XML has been stored
	    // as the zip comment.
	    string xml = summary.SaveToXml(out length);

	    AbstractFile file = new DiskFile(fullPath.LogicalPath);
	    // The .bac file is opened as a zip archive, and the summary XML becomes its archive
	    // comment.
	    ZipArchive zip = new ZipArchive(file);
	    zip.Comment = xml;

	    BackupSummary.CorrectLengthInCatalogue(length, fullPath);
	    return true;
	}

	public static void UpgradeCatalogueRepository(Traverser.Path destDir)
	{
	    // Matches *.bac case-insensitively among the files found under destDir. Each match is
	    // passed to UpgradeCatalogue, whose return value is ignored. An exception stops the
	    // remaining files.
	    Traverser.Filter filter = new FilePathFilterWildcard("*.bac", RegexOptions.IgnoreCase);
	    Traverser.Traverser directoryTraverser = new FilesystemTraverser(destDir); 
	    directoryTraverser = new FilterTraverser(filter, directoryTraverser);

	    foreach (Traverser.Path file in directoryTraverser.GetAllFiles())
	    {
		UpgradeCatalogue(file);
	    }
	}

	#region Privates

	/// <summary>
	/// Appends the last dot-separated part of a random file name to the job key. For a random name
	/// ending in .x7q and job key J1, the result is J1.x7q. A name without a dot contributes the
	/// whole name.
	/// </summary>
	private static string GenerateUniqueExecutionKey(string jobKey)
	{
	    string fileName = PathHandler.GetRandomFileName("CU01");
	    string executionKey = fileName.Split('.').Last();
	    return String.Format("{0}.{1}", jobKey, executionKey);
	}

	#endregion
    }
    #region Event Args and Delegates

    /// <summary>
    /// Two read/write flags that both start false.
    /// </summary>
    [Serializable]
    public class RunMigratorUIEventArgs : EventArgs
    {
	private bool runMigrator;
	public bool RunMigrator
	{
	    get { return runMigrator; }
	    set { runMigrator = value; }
	}

	private bool dontShowThisAgain;
	public bool DontShowThisAgain
	{
	    get { return dontShowThisAgain; }
	    set { dontShowThisAgain = value; }
	}

	public RunMigratorUIEventArgs()
	{
	    runMigrator = false;
	    dontShowThisAgain = false;
	}
    }

    /// <summary>
    /// Adds a readonly V4Details. The base constructor still sets both flags to false.
    /// </summary>
    [Serializable]
    public class RunV4ToV5MigratorUIEventArgs : RunMigratorUIEventArgs
    {
	public readonly V4Details V4Details;
	public RunV4ToV5MigratorUIEventArgs(V4Details v4Details)
	{
	    this.V4Details = v4Details;
	}
    }
    
    #endregion
}
