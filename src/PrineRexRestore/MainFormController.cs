using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Restore.Passwords;
using WelmeVio.Windows.Forms.Popups;
using PrineRexRestore.Confirmation;
using PrineRexRestore.Confirmation.Controls;
using PrineRexRestore.Data;
using PrineRexRestore.Sources.Controls;
using Path = WelmeVio.Traverser.Path;

namespace PrineRexRestore
{
    /// <summary>
    /// The restore console's one controller: it holds the backups loaded (RUIDP), loads them
    /// from the catalogues folder, a folder the user picks or the tape drives, knows which view
    /// (browse or search) gives the restore its files, and runs the restore through the
    /// confirmation form. The console's arguments are the execution keys of the backups to open.
    /// </summary>
    public class MainFormController
    {
        private static MainFormController instance;
        private static readonly IPasswordPrompter<CatalogueID> passwordPrompter = new CachingPasswordPrompter<CatalogueID>(new CataloguePasswordPrompter());

        private readonly RestoreUIDataProvider ruidp = new RestoreUIDataProvider(passwordPrompter);
        private readonly Dictionary<RestoreModeType, IProvideRestoreObject> providers = new Dictionary<RestoreModeType, IProvideRestoreObject>();
        private readonly Dictionary<CatalogueKey, IBackupDestinationForFileCatalogues> alternateLocations = new Dictionary<CatalogueKey, IBackupDestinationForFileCatalogues>();
        private RestoreModeType restoreMode;

        public event EventHandler selectionsChanged;
        public event EventHandler repositoryUpdated;

        private MainFormController()
        {
            Args = new string[0];
            ruidp.repositoryUpdated += (sender, e) =>
            {
                if (repositoryUpdated != null)
                    repositoryUpdated(this, e);
            };
        }

        public static MainFormController Instance
        {
            get { return instance ?? (instance = new MainFormController()); }
        }

        public static IPasswordPrompter<CatalogueID> PasswordPrompterInstance
        {
            get { return passwordPrompter; }
        }

        public string[] Args { get; set; }

        public Form Owner { get; set; }

        public RestoreUIDataProvider RUIDP
        {
            get { return ruidp; }
        }

        public bool HasExecutionKeys
        {
            get { return Args != null && Args.Length > 0; }
        }

        public RestoreModeType RestoreMode
        {
            get { return restoreMode; }
            set
            {
                restoreMode = value;
                OnSelectionsChanged(this, EventArgs.Empty);
            }
        }

        public bool IsRestoreAllowed
        {
            get
            {
                IProvideRestoreObject provider;
                return providers.TryGetValue(restoreMode, out provider) && provider.IsRestoreAllowed;
            }
        }

        /// <summary>
        /// The view that gives the restore its files in its mode.
        /// </summary>
        public void RegisterRestoreObjectProvider(IProvideRestoreObject provider)
        {
            IProvideRestoreObject old;
            if (providers.TryGetValue(provider.RestoreModeType, out old))
                old.SelectionsChanged -= OnSelectionsChanged;
            providers[provider.RestoreModeType] = provider;
            provider.SelectionsChanged += OnSelectionsChanged;
        }

        private void OnSelectionsChanged(object sender, EventArgs e)
        {
            if (selectionsChanged != null)
                selectionsChanged(this, e);
        }

        /// <summary>
        /// Restores what the current view has picked, confirmed (destination, options) and run
        /// in the confirmation form.
        /// </summary>
        public void Restore()
        {
            IProvideRestoreObject provider;
            if (!providers.TryGetValue(restoreMode, out provider) || !provider.IsRestoreAllowed)
                return;
            var controller = new ConfirmationController(provider.GetRestoreObject());
            controller.Owner = Owner;
            using (var form = new ConfirmationForm(controller))
            {
                form.ShowDialog(Owner);
            }
        }

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsBackupsLoaded = "{0} backups loaded";

        [LocalizedSetting]
        static string lsLoadingBackups = "Loading backups";

        [LocalizedSetting]
        static string lsBrowseForCatalogues = "Select the folder holding the backups' catalogues (.bac files)";

        public string GetBackupLoadedString()
        {
            return string.Format(lsBackupsLoaded, ruidp.NumberOfCatalogs);
        }

        public void ShowLoadCataloguesForm()
        {
            using (var form = new FindCatalogueForm(this))
            {
                form.ShowDialog(Owner);
            }
        }

        /// <summary>
        /// Runs the loading in a progress popup over the console while it shows, else at once.
        /// </summary>
        private void Load(Action<ProgressState> load)
        {
            if (Owner == null || !Owner.Visible)
            {
                load(new ProgressState());
                return;
            }
            using (var popup = new ProgressPopup())
            {
                popup.ProgressState.CancelEnabled = true;
                popup.ProgressState.ProgressEnabled = true;
                popup.Title = lsLoadingBackups;
                popup.DisplayAndRun((args, progressState) => load(progressState), "", Owner);
            }
        }

        private IEnumerable<string> ExecutionKeys
        {
            get { return HasExecutionKeys ? Args : null; }
        }

        /// <summary>
        /// The newest backups of the catalogues folder (those of the execution keys when the
        /// console was started with some).
        /// </summary>
        public void CataloguesLoadKnown(int numToLoad)
        {
            Load(progress => ruidp.LoadCatalogues(Path.FromString(BasicPreferences.GetInstance().CataloguesPath), true, numToLoad, progress, ExecutionKeys));
        }

        /// <summary>
        /// Every backup of the catalogues folder, those of jobs deleted since included.
        /// </summary>
        public void CataloguesLoadKnownAndDeleted(int numToLoad)
        {
            Load(progress => ruidp.LoadCatalogues(Path.FromString(BasicPreferences.GetInstance().CataloguesPath), true, numToLoad, progress, null));
        }

        /// <summary>
        /// The backups whose catalogues are in a folder the user picks (a backup's ".catalogues"
        /// folder, a copy of the catalogues folder).
        /// </summary>
        public void CataloguesBrowseAndLoad(int numToLoad)
        {
            using (var dialog = new FolderBrowserDialog { Description = lsBrowseForCatalogues })
            {
                if (dialog.ShowDialog(Owner) != DialogResult.OK)
                    return;
                Path folder = Path.FromString(dialog.SelectedPath);
                Load(progress => ruidp.LoadCatalogues(folder, true, numToLoad, progress, null));
            }
        }

        /// <summary>
        /// The catalogues each tape drive's tape holds, read off the tape (drives \\.\tape0,
        /// \\.\tape1... until one can't be opened).
        /// </summary>
        public void LoadCataloguesFromTapeDrives()
        {
            Load(progress =>
            {
                for (int drive = 0; ; drive++)
                {
                    IEnumerable<string> catalogues;
                    try
                    {
                        catalogues = TapeUtilities.RestoreCataloguesFromTape(drive);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    foreach (string catalogue in catalogues)
                        ruidp.LoadCatalogues(Path.FromString(catalogue).Parent, false, int.MaxValue, progress, null);
                }
            });
        }

        public void ClearCatalogues()
        {
            alternateLocations.Clear();
            ruidp.Clear();
        }

        /// <summary>
        /// Where a backup is now when it isn't where its catalogue says: a catalogue loaded from
        /// a backup's own ".catalogues" folder has its backup beside that folder. On success the
        /// path becomes that folder's and it is kept as the backup's alternate location.
        /// </summary>
        public bool TryFindBackupPathFromPath(ref string filePath, WelmeVio.FileCatalogue.FileCatalogue catalogue)
        {
            Path catalogueDirectory = catalogue.CatalogueDirectory;
            if (catalogueDirectory.IsEmpty || catalogueDirectory.FileName.Name != ".catalogues")
                return false;
            Path folder = catalogueDirectory.Parent;
            string backup = System.IO.Path.Combine(folder.LogicalPath, catalogue.BackupLocation ?? string.Empty);
            if (!File.Exists(backup) && !Directory.Exists(backup))
                return false;
            filePath = folder.LogicalPath;
            alternateLocations[catalogue.catalogueMetadata.GetCatalogueKey()] = SourceHelper.GetDestinationFromPath(filePath, catalogue.Medium, catalogue.BackupDestination);
            return true;
        }

        /// <summary>
        /// The location a backup was found at instead of its own; null when none was.
        /// </summary>
        public IBackupDestinationForFileCatalogues GetAlternateLocationForCatalogueKey(CatalogueKey key)
        {
            IBackupDestinationForFileCatalogues location;
            return alternateLocations.TryGetValue(key, out location) ? location : null;
        }

        public void ClearAlternateCatalogueLocations()
        {
            alternateLocations.Clear();
        }
    }
}
