/*
 * Drives a restore session that the command line configures. The constructor parses the switches
 * into the catalogue path, VSS writer GUID, Hyper-V guest ID, virtual disk root file and flags.
 * Initialize builds the lazily opened catalogue, the traverser factory and the catalogue
 * traverser, then calls SetUpDirectoryPickerController. That method picks the traverser, filters
 * the backed-up VSS writer metadata and builds the directory picker. SetupProgressController
 * passes the picker's selections and the traversers to a progress controller, and CleanUp disposes
 * the traverser and unmounts the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Restore;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using GRT.GRTProgress;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.IO;
using WelmeVio.Restore.Passwords;
using WelmeVio.BA.BackupDestinations;
using Path = WelmeVio.Traverser.Path;
using VssApplicationSupport = WelmeVio.Replicator.VssFactory.VssApplicationSupport;

namespace GRT
{
    /// <summary>
    /// Initialize must run before Catalogue, BackupIsEncrypted, UpdateBackupDestination,
    /// SetupProgressController, GetPasswordForEncryptedBackup or CleanUp, because the lazy fields
    /// they read stay null until then.
    /// </summary>
    public class GRTMainFormController
    {
        #region Localized strings

        /// <summary>
        /// The {0} placeholder receives CatalogueFullPath when the catalogue file is missing.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsCatalogueNotFound = "Cannot locate the catalogue file.\n\n{0}";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        public static string lsOpeningBackup = "Opening backup {0}...\nIt may take a while. Please wait.";

        #endregion

        /// <summary>
        /// A static constructor runs once before the type is first used, so the settings load
        /// happens before any instance formats these strings.
        /// </summary>
        static GRTMainFormController()
        {
            LocalizedSettings.Load(typeof(GRTMainFormController));
        }

        /// <summary>
        /// Rebuilt on each SetUpDirectoryPickerController call, and null until Initialize has run.
        /// </summary>
        private DirectoryPickerController dpController;
        /// <summary>
        /// Opening the catalogue is deferred until the first access of Value, which also triggers
        /// any password prompt.
        /// </summary>
        private Lazy<FileCatalogue> fileCatalogue;
        /// <summary>
        /// Created through traverserFactory on first access, so CleanUp and SetupProgressController
        /// may be the first to build it.
        /// </summary>
        private Lazy<FileCatalogueTraverser> catalogueTraverser;        
        private ISaveFileAsPrompter saveFileAsPrompter;
        private TraverserFactory traverserFactory;
        /// <summary>
        /// Either a Hyper-V guest traverser, the catalogue traverser, or null when the requested
        /// guest is not in the backup summary.
        /// </summary>
        private Traverser traverser;

        private bool enableVSS = true;
        private bool warnAboutSkippingReparsePoints = true;

        private string productName = Properties.Resources.AppName;

        /// <summary>
        /// Only the file name, without its folder, is shown in the usage text.
        /// </summary>
        private string exeName = System.IO.Path.GetFileName(Application.ExecutablePath);
        private string catalugueFullPath = "";

        #region Command line switches

        /// <summary>
        /// All switches are matched as case-insensitive prefixes, and those ending in a colon carry
        /// their value directly after it.
        /// </summary>
        private static readonly string param_Catalogue          = "-catalog:";
        private static readonly string param_NoVSS              = "-novss";
        private static readonly string param_Help               = "-?";
        private static readonly string param_IgnoreReparsePoints= "-ignore_reparsepoints";
        private static readonly string param_Writer             = "-writer:";
        private static readonly string param_Guest              = "-guest:";
        private static readonly string param_VirtuaDisk         = "-vd:";

        //We expose writerID for VSSApplication restore so a new UI can interact with
        //the restore UI. Other Backup engines (like VSSWriter) should have their GUIDs
        //exposed here as well.
        private static readonly string value_HyperVGuid = VssApplicationSupport.WriterGuids.HyperV.ToString();

        /// <summary>
        /// Every instance starts with the catalogue password prompter, and the public constructor
        /// chains here before parsing arguments.
        /// </summary>
        private GRTMainFormController()
        {
            PasswordPrompter = new CataloguePasswordPrompter();
        }

        /// <summary>
        /// Arguments are parsed here, but nothing is opened until Initialize.
        /// </summary>
        public GRTMainFormController(IWin32Window owner, string[] commandLineArgs)
            : this()
		{
            OwnerWindow = owner;
            ParseCommandLineArguments(commandLineArgs);
		}

        public string VSSWriterGuid
        {
            get;
            private set;
        }

        public string HyperVGuestID
        {
            get;
            private set;
        }

        public string HyperVGuestVirtualDiskRootFile
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// The owner window passed to this controller on instantiation.
        /// </summary>
        public IWin32Window OwnerWindow
        {
            get;
            private set;
        }

        /// <summary>
        /// The catalogue loaded from a file
        /// </summary>
        public FileCatalogue Catalogue
        {
            get { return fileCatalogue.Value; }
        }

        /// <summary>
        /// The full path to the catalogue backup file that will be restored from.
        /// </summary>
        public string CatalogueFullPath
        {
            get { return catalugueFullPath; }
            protected set { catalugueFullPath = value; }
        }

        /// <summary>
        /// When set to true the catalogue will perform a VSS Backup. 
        /// Otherwise the catalogue backup will not use VSS.
        /// </summary>
        public bool EnableVSS
        {
            get { return enableVSS; }
            set { enableVSS = value; }
        }

        /// <summary>
        /// This can be overridden by third parties using the Restore.exe, e.g. NetVault, Tivoli
        /// </summary>
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        public bool WarnAboutSkippingReparsePoints
        {
            get { return warnAboutSkippingReparsePoints; }
            set { warnAboutSkippingReparsePoints = value; }
        }

        /// <summary>
        /// When a VSS writer is named, the first and third arguments are false, and otherwise they
        /// are true. The remaining arguments are the same in both cases.
        /// </summary>
        public DirectoryPickerDisplayProperties DirectoryPickerDisplayProperties
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(VSSWriterGuid))
                {
                    return new DirectoryPickerDisplayProperties(false, true, false, true, true, false, true);
                }
                else
                {
                    return new DirectoryPickerDisplayProperties(true, true, true, true, true, false, true);
                }
            }
        }

        /// <summary>
        /// Builds the target tree, and allows user to select which files
        /// to restore.
        /// 
        /// </summary>
        public DirectoryPickerController DirectoryPickerController
        {
            get { return dpController;  }
        }

        /// <summary>
        /// The factory receives this prompter's value at Initialize, while the lazy catalogue reads
        /// the property when it opens, so a replacement should be set before Initialize.
        /// </summary>
        public IPasswordPrompter<CatalogueID> PasswordPrompter
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true if the Full Backup folder within the
        /// backup destination is encrypted.
        /// </summary>
        public bool BackupIsEncrypted
        {
            get { return Catalogue.BackupIsEncrypted; }
        }

        #region Public Methods

        /// <summary>
        /// Only checks that the catalogue file exists, and shows an error box before returning
        /// false when it does not.
        /// </summary>
        public bool ValidateCommandLineArguments(bool showErrors)
		{
            if (!File.Exists(CatalogueFullPath))
            {
                MessageBox.Show(OwnerWindow, string.Format(lsCatalogueNotFound, CatalogueFullPath), Properties.Resources.AppName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            return true;
		}

        /// <summary>
        /// The catalogue lambda is not run here. Because SetUpDirectoryPickerController reads
        /// fileCatalogue.Value, the catalogue is still opened before this method returns.
        /// </summary>
        public void Initialize()
        {
            fileCatalogue = new Lazy<FileCatalogue>(() =>
            {
                var fc = new FileCatalogue( CatalogueFullPath, false );
                fc.Open( PasswordPrompter );
                return fc;
            });
            // Save-as prompts default to the desktop folder and are given a random temporary file
            // path.
            saveFileAsPrompter = new SimpleSaveFileAsPrompter(null, true, new Path(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)), Path.GetRandomTempFilePath());
            // The factory is bound to the catalogue path and prompter as they are at this moment.
            traverserFactory = new TraverserFactory(Path.FromString(CatalogueFullPath), saveFileAsPrompter, PasswordPrompter);
            catalogueTraverser = new Lazy<FileCatalogueTraverser>(() =>
            {
                return traverserFactory.CreateFileCatalogueTraverser();
            });
            SetUpDirectoryPickerController();
        }

        private bool IsVSSWriterSpecified
        {
            get
            {
                return !string.IsNullOrWhiteSpace(VSSWriterGuid);
            }
        }

        public bool IsVSSApplicationRestore
        {
            get
            {
                return IsVSSWriterSpecified;
            }
        }

        public string VSSApplicationShortName
        {
            get
            {
                if (IsVSSWriterSpecified)
                {
                    return VssApplicationSupport.WriterGuids.GetWriterDescription(Guid.Parse(VSSWriterGuid));
                }
                return "Application";
            }
        }

        private bool HasHyperVWriter
        {
            get
            {
                return IsVSSWriterSpecified && new Guid(VSSWriterGuid) == VssApplicationSupport.WriterGuids.HyperV;
            }
        }

        /// <summary>
        /// A guest ID without the Hyper-V writer means files are browsed inside the guest's backup.
        /// A guest ID with it means the whole guest is recovered.
        /// </summary>
        public bool HyperVGuestGranularRestore
        {
            get
            {
                return IsGuestIdSpecified && !HasHyperVWriter;
            }
        }

        public bool HyperVGuestFullRecovery
        {
            get
            {
                return IsGuestIdSpecified && HasHyperVWriter;
            }
        }

        private bool IsGuestIdSpecified
        {
            get
            {
                return !string.IsNullOrWhiteSpace(HyperVGuestID);
            }
        }

        /// <summary>
        /// Each time the user tries logging into the backup location they may enter new credentials.
        /// </summary>
        /// <param name="newBackupDestination"></param>
        public void UpdateBackupDestination(IBackupDestinationForFileCatalogues newBackupDestination)
        {
            // Accessing Value opens the catalogue first if it is not already open.
            fileCatalogue.Value.SetBackupDestination(newBackupDestination);
        }

        public void SetupProgressController(RestoreProgressController progressController, RestoreOptions restoreOptions)
        {
            // The catalogue traverser and the current traverser are both passed. In a guest
            // granular restore these are different objects.
            progressController.SetupParameters(dpController.Selections.GetSelectionsCollections(), restoreOptions, catalogueTraverser.Value, PasswordPrompter, traverser);
        }

        public void ShowUsage()
        {
            //Display useful help on the command line arguments
            string appName = Properties.Resources.AppName;
            StringBuilder errorStr = new StringBuilder();
            // Lists every switch except the writer, guest and virtual disk ones, which the
            // examples below describe.
            errorStr.AppendLine(string.Format("Usage:  {0} -? | {1}<full_path_to_catalogue_file> [{2} | {3}]", exeName, param_Catalogue, param_NoVSS, param_IgnoreReparsePoints));
            errorStr.AppendLine(string.Format("{0}\tThis shows help message about command line usage.", param_Help));
            errorStr.AppendLine(string.Format("{0}<full_path_to_catalogue_file>, e.g. {1} {0}\"C:\\ProgramData\\PrineRex v9\\catalogues\\11\\Monthly.bac\"", param_Catalogue, exeName));
            errorStr.AppendLine(string.Format("{0}\tDon't create VSS snapshot of the source drives.", param_NoVSS));
            errorStr.AppendLine(string.Format("{0} Supress warnings about skipping reparse points.", param_IgnoreReparsePoints));
            errorStr.AppendLine("\nRestore VSS Application:");
            errorStr.AppendLine(string.Format("        {0} {1}<full_path_to_catalogue_file> {2}<WriterID>", exeName, param_Catalogue, param_Writer));
            errorStr.AppendLine("\nRestore Hyper-V Guest:");
            // The Hyper-V writer GUID is written into the example so the full recovery command can
            // be copied as it stands.
            errorStr.AppendLine(string.Format("        {0} {1}<full_path_to_catalogue_file> {2}{3} {4}<GuestID>", exeName, param_Catalogue, param_Writer, value_HyperVGuid, param_Guest));
            errorStr.AppendLine("\nExtract files from Hyper-V Guest backup:");
            errorStr.AppendLine(string.Format("        {0} {1}<full_path_to_catalogue_file> {2}<GuestID>", exeName, param_Catalogue, param_Guest));
            errorStr.AppendLine("\nExtract files from Hyper-V Guest backup, mounting only the specified virtual disk:");
            errorStr.AppendLine(string.Format("        {0} {1}<full_path_to_catalogue_file> {2}<GuestID> {3}<RootFileName>", exeName, param_Catalogue, param_Guest, param_VirtuaDisk));
            MessageBox.Show(errorStr.ToString(), appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public bool GetPasswordForEncryptedBackup(out string password)
        {
            // The password stays empty when the prompt is declined. Reading Catalogue opens the
            // catalogue if needed.
            password = string.Empty;

            if (PasswordPrompter.PromptForPassword(Catalogue.CatalogueID))
            {
                password =  PasswordPrompter.CurrentPassword(Catalogue.CatalogueID);
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Disposes the traverser and unmounts the backup destination.
        /// </summary>
        public void CleanUp()
        {
            // A null traverser means either that Initialize never ran or that the requested guest
            // was not found, and in both cases nothing is disposed or unmounted.
            if (traverser == null)
            {
                return;
            }

            //Cleans up any loaded traversers and ensures that any mounted backup sources are unmounted.
            if (traverser is IDisposable)
            {
                try
                {
                    (traverser as IDisposable).Dispose();
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("GRTMainFormController", "Error disposing traversers during clean up - " + ex.ToString());
                }
            }

            // The unmount goes through the catalogue traverser's catalogue even when a guest
            // traverser was in use, and only concrete BackupDestination instances are unmounted.
            // Failures in either step are logged rather than thrown, so the unmount still runs
            // after a dispose error.
            if (catalogueTraverser.Value.FileCatalogue.BackupDestination is BackupDestination)
            {
                var bd = catalogueTraverser.Value.FileCatalogue.BackupDestination as BackupDestination;
               
                try
                {
                    bd.Actions.Unmount();
                }
                catch (Exception ex)
                {
                     EventLog.AlternateLog("GRTMainFormController", "Error unmounting backup destination during clean up - " + ex.ToString());
                }
            }
        }


        #region Private/Protected Methods

        /// <summary>
        /// We need to parse all the command line arguments to tell the Restore.exe which catalogue is to be loaded
        /// and whether to use VSS or not.
        /// </summary>
        /// <param name="commandLineArgs"></param>
        private void ParseCommandLineArguments(string[] commandLineArgs)
		{
            //Examine the command line arguments
            //The names of the arguments can actually be whatever you want, but they are declared to follow
            //a MSI Windows Installer-like convention when called from the software.
            foreach (string s in commandLineArgs)
            {
                // The first matching branch wins, and a repeated switch overwrites the earlier
                // value. Unrecognised arguments are ignored. For example, "-CATALOG:D:\c.bac" sets
                // CatalogueFullPath to "D:\c.bac".
                if (s.StartsWith(param_Catalogue, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    CatalogueFullPath = s.Substring(param_Catalogue.Length);

                }
                else if (s.StartsWith(param_Writer, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    // The value is kept as text here and only parsed as a GUID where it is used.
                    VSSWriterGuid = s.Substring(param_Writer.Length);
                }
                else if (s.StartsWith(param_Guest, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    HyperVGuestID = s.Substring(param_Guest.Length);
                }
                else if (s.StartsWith(param_VirtuaDisk, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    HyperVGuestVirtualDiskRootFile = s.Substring(param_VirtuaDisk.Length);
                }
                else if (s.StartsWith(param_Help, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    showHelpAndExit = true;
                }
                else if (s.StartsWith(param_NoVSS, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    this.enableVSS = false;
                }
                else if (s.StartsWith(param_IgnoreReparsePoints, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    WarnAboutSkippingReparsePoints = false;
                }
            }
		}

        /// <summary>
        /// In a guest granular restore the guest is looked up in the backup summary by a
        /// case-sensitive comparison of its ID. When no virtual disk root file was given,
        /// Path.Empty is passed so the factory is not limited to one disk.
        /// </summary>
        private Traverser CreateTraverser()
        {
            if(HyperVGuestGranularRestore)
            {
                foreach(HyperVGuest hvGuest in fileCatalogue.Value.BackupSummary.HyperVGuest)
                {
                    if(HyperVGuestID == hvGuest.GuestID)
                    {
                        return traverserFactory.CreateForHyperVGuest(hvGuest, fileCatalogue.Value, 
                            !string.IsNullOrWhiteSpace(HyperVGuestVirtualDiskRootFile)? Path.FromString(HyperVGuestVirtualDiskRootFile) : Path.Empty, null);
                    }
                }
                // No guest matched, so the picker is built with a null traverser.
                return null;
            }
            else
            {
                // Every mode other than guest granular restore browses the catalogue itself.
                return catalogueTraverser.Value;
            }
        }

        public void SetUpDirectoryPickerController()
        {
            WriterMetadataCollection metadata;
            // The traverser must exist before the picker is built, and CleanUp relies on this
            // field.
            traverser = CreateTraverser();

            // A guest granular restore keeps this empty collection, so the picker shows no VSS
            // writers.
            metadata = new WriterMetadataCollection();
            //If this catalog is for a HyperV Guest, there's not simple way to display the VSS Writer Selections
            if (!HyperVGuestGranularRestore)
            {
                // When the catalogue holds WinImage metadata, components that did not succeed are
                // also included.
                var options = new VssFactory.GetMetadataOptions
                {
                    IncludeOnlySuccessfulComponents = !fileCatalogue.Value.HasWinImageMetadata
                };

                // The loop only tests whether CSVPaths yields at least one element.
                bool isEmbeddedCsv = false;
                foreach (Path csvPath in fileCatalogue.Value.CSVPaths)
                {
                    isEmbeddedCsv = true;
                }
                
                metadata = VssFactory.GetBackedUpMetadata(fileCatalogue.Value, options);
                // Hyper-V metadata from embedded CSV catalogues is merged only when there is at
                // least one CSV path, the catalogue has WinImage metadata, and the Hyper-V writer
                // was requested.
                if (isEmbeddedCsv && fileCatalogue.Value.HasWinImageMetadata && HasHyperVWriter)
                {
                    // Each embedded catalogue is opened with the same prompter and closed after
                    // its metadata is read.
                    foreach (var cFC in fileCatalogue.Value.EmbeddedCSVBackupCatalogue)
                    {
                        cFC.Open(PasswordPrompter);
                        var cMetadata = VssFactory.GetBackedUpMetadata(cFC, options);
                        foreach (var writerMetadata in cMetadata.Writers)
                        {
                            if (writerMetadata.WriterId == VssApplicationSupport.WriterGuids.HyperV)
                            {
                                // If the Hyper-V writer is already present, only its components
                                // are added, so the writer does not appear twice. Otherwise the
                                // whole writer entry is added.
                                if (metadata.ContainsKey(VssApplicationSupport.WriterGuids.HyperV))
                                {
                                    foreach (var componentMetadata in cMetadata.Components)
                                    {
                                        if(componentMetadata.WriterId == VssApplicationSupport.WriterGuids.HyperV)
                                        {
                                            metadata.AddComponentToExistingWriter(componentMetadata);
                                        }
                                    }
                                }
                                else
                                {
                                    metadata.Add(writerMetadata);
                                }
                            }
                        }
                        cFC.Close();
                    }
                }
                //////////////////////////////////////////////////////////////////////////////////////////////
                //Unfortunately part of any past decision is that we are modeling the Backed up
                //metadata in an XML file and passing that through the restore process.
                //The application has this information, but passing it around for a restore is an added complexity.
                //Until that gets resolved, we need to clean up the output of three specific Writers.
                var writersBackedUp = fileCatalogue.Value.BackupSummary.VSSApplications.Select(x => x.WriterId);
                // The list is materialized before removal so the collection is not modified while
                // it is being enumerated.
                var writersExcluded = metadata.Writers.Where(x => !writersBackedUp.Contains(x.WriterId)).Select(x => x.WriterId).ToList();
                foreach (var writer in writersExcluded)
                {
                    metadata.Remove(writer);
                }
                //////////////////////////////////////////////////////////////////////////////////////////////

                if (IsVSSWriterSpecified)
                {
                    Guid writerGuid;
                    if (Guid.TryParse(VSSWriterGuid, out writerGuid))
                    {
                        // Keys are copied first because entries are removed inside the loop. For
                        // example, with writers A, B and the Hyper-V writer present and Hyper-V
                        // requested, A and B are removed.
                        List<Guid> keys = new List<Guid>(metadata.Keys);

                        foreach (Guid key in keys)
                        {
                            if (key != writerGuid)
                            {
                                metadata.Remove(key);
                            }
                        }
                    }
                }
                else
                {
                    // Without a named writer, the Hyper-V, Exchange and SQL writers are hidden
                    // from the picker.
                    metadata.Remove(VssApplicationSupport.WriterGuids.HyperV);
                    metadata.Remove(VssApplicationSupport.WriterGuids.Exchange);
                    metadata.Remove(VssApplicationSupport.WriterGuids.SQL);
                }
            }

            // The picker is created after filtering, so only the remaining writers can be
            // selected.
            dpController = new DirectoryPickerController(traverser, metadata);

            // The traverser provides drive information when it implements IDriveInfoProvider, and
            // otherwise a default provider is used.
            var driveInfoProvider = traverser as IDriveInfoProvider ?? new DriveInfoProvider();
            dpController.DriveInfoProvider = driveInfoProvider;

            dpController.GlobalNetworkSelections = GlobalSelections.Instance;

            #region Special Set Up for Guest VSSWriter

            //<temp>
            //This is hacked out the way to request a _quick_ fix to Hyper-V granular and full recovery
            //Note: We don't assume that guests are explicitly backed up to VSS. Guests can be inside hard drive backups like 
            //      normal file and folders.
            if (HyperVGuestFullRecovery)
            {
                // Metadata has already been narrowed to the Hyper-V writer here. The guest's
                // component is found by a case-insensitive name match and preselected, and a
                // missing guest is only logged.
                foreach (WriterMetadata metadataWriter in metadata.Writers)
                {
                    if (metadataWriter.WriterId == VssApplicationSupport.WriterGuids.HyperV)
                    {
                        var guestComponent = metadataWriter.Components.FirstOrDefault(
                            (c) => StringHelper.EqualWithInvariantCultureIgnoringCase(c.ComponentName, HyperVGuestID));

                        if (guestComponent != null)
                        {
                            dpController.Selections.VssSelections.AddComponent(guestComponent);
                        }
                        else
                        {
                            EventLog.AlternateLog("GRTMainFormController", string.Format("Cannot find the selected guest '{0}' in Hyper-V metadata - ", HyperVGuestID));
                        }
                    }
                }
            }
            //</temp>
            #endregion
        }
        #endregion

        #region CommandLineSwitches
        /// <summary>
        /// Set by the "-?" switch during parsing.
        /// </summary>
        public bool showHelpAndExit = false;

        #endregion

    }
}
