/*
 * Shows the backups found in a chosen backups folder and the instant boot folders made from them,
 * and lets the user create, delete, mount and unmount those folders. On first show the form
 * settles _selectedDirectory, then LoadBackupsHelper runs an InstantBooter listing and fills the
 * backups grid, tagging each row with its ListBackupsItem. LoadBootsHelper builds the second grid
 * only from those tags, one row per boot folder, tagged with a (backup, folder) pair. Every action
 * changes item state through InstantBootHelper or the EncryptionHelper and then calls
 * UpdateBootsHelper to rebuild both grids. Long work runs inside ShowPopup, which also reports any
 * failure.
 */
using WelmeVio.Activities;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Text;
using WelmeVio.Text.AutoEllipsis;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.PrineRex.UI.Popups;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VMInstantBoot;
using VMInstantBootUI.Properties;
using static VMInstantBoot.InstantBootLogger;

using Path = WelmeVio.Traverser.Path;

namespace VMInstantBootUI
{
    /// <summary>
    /// Main window. Both grids are read-only and filled only in code; row tags, not cell text,
    /// carry the data each action works on.
    /// </summary>
    public class MainForm : Form
    {
        #region Localized Settings

        /// <summary>
        /// Default texts for this form; the static constructor hands this type to
        /// LocalizedSettings.Load before any instance exists. Entries that name a control and a
        /// property match the controls built in InitializeComponent, and the rest are read directly
        /// by the code below.
        /// </summary>
        [TargetedLocalizedSetting("btnSelectDirectory", "Text")]
        private static string lsBtnSelectDirectoryText = "Change backup directory";

        [TargetedLocalizedSetting("MachineJobNameColumn", "HeaderText")]
        private static string lsMachineJobNameColumnHeaderText = "Backup job";

        [TargetedLocalizedSetting("DateTimeColumn", "HeaderText")]
        private static string lsDateTimeColumnHeaderText = "Backup time";

        [TargetedLocalizedSetting("BMRColumn", "HeaderText")]
        private static string lsBMRColumnHeaderText = "VM instant boot supported";

        [TargetedLocalizedSetting("EncryptedColumn", "HeaderText")]
        private static string lsEncryptedColumnHeaderText = "Encryption enabled";

        [TargetedLocalizedSetting("InstantBootColumn", "HeaderText")]
        private static string lsInstantBootColumnHeaderText = "Instant boot file exists";

        [TargetedLocalizedSetting("jobNameColumnB", "HeaderText")]
        private static string lsJobNameColumnBHeaderText = "Backup job";

        [TargetedLocalizedSetting("PathColumn", "HeaderText")]
        private static string lsPathColumnHeaderText = "Instant boot path";

        [TargetedLocalizedSetting("SizeColumn", "HeaderText")]
        private static string lsSizeColumnHeaderText = "Data size";

        [TargetedLocalizedSetting("StatusColumn", "HeaderText")]
        private static string lsStatusColumnHeaderText = "Status";

        [TargetedLocalizedSetting("EncryptionColumn", "HeaderText")]
        private static string lsEncryptionColumnHeaderText = "Encryption";

        [TargetedLocalizedSetting("Text")]
        public static string lsText = "VM instant boot";

        /// <summary>
        /// Left empty because LoadBackupsHelper sets this label at run time from
        /// lsBackupsFolderLabel.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("dirLabel", "Text")]
        private static string lsDirLabelText = "";

        [TargetedLocalizedSetting("btnInstantBoot", "Text")]
        private static string lsBtnInstantBootText = "Create instant boot";

        [TargetedLocalizedSetting("btnRefreshBackups", "Text")]
        private static string lsBtnRefreshBackupsText = "Refresh backup list";

        [TargetedLocalizedSetting("btnRefreshCleanup", "Text")]
        private static string lsBtnRefreshCleanupText = "Refresh VHDX list";

        [TargetedLocalizedSetting("btnDeleteVhdx", "Text")]
        private static string lsBtnDeleteVhdxText = "Delete selected VHDX";

        /// <summary>
        /// Left empty because dgvCleanup_SelectionChanged switches this button between
        /// lsMountEncrypted and lsUnmountEncrypted.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("btnMountUnmountEncrypted", "Text")]
        private static string lsBtnMountUnmountEncryptedText = "";

        [TargetedLocalizedSetting("tabBackups", "Text")]
        private static string lsTabBackupsText = "Backups";

        [TargetedLocalizedSetting("tabCleanup", "Text")]
        private static string lsTabCleanupText = "Instant boots";

        [LocalizedSetting]
        private static string lsCreatingIBFiles = "Creating instant boot files";

        [LocalizedSetting]
        private static string lsLoadBackups = "Load backups";

        [LocalizedSetting]
        private static string lsRefreshInstantBoots = "Refresh instant boots";

        [LocalizedSetting]
        private static string lsDeleteInstantBoots = "Delete instant boots";

        [LocalizedSetting]
        private static string lsNoBackupsFolderFoundMsg = "The selected directory does not appear to contain backups that can be used with VM instant boot. The correct folder should be named PrineRexBackups.";

        /// <summary>
        /// Takes exactly one format argument, the selected directory; the other strings marked with
        /// a verification of 1 also hold a single {0}.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsBackupsFolderLabel = "Backups in: {0}";

        [LocalizedSetting]
        private static string lsBackupSupportBMR = "This backup supports bare metal recovery";

        [LocalizedSetting]
        private static string lsBackupNoBMR = "This backup cannot be used for performing recoveries";

        [LocalizedSetting]
        private static string lsBackupEncrypted = "This backup is encrypted";

        [LocalizedSetting]
        private static string lsBackupNotEncrypted = "Not encrypted";

        [LocalizedSetting]
        private static string lsBackupIsBooted = "Boot files for this backup are already available";

        [LocalizedSetting]
        private static string lsBackupNotBooted = "Boot files are not yet available for this backup";

        [LocalizedSetting]
        private static string lsCantCreateIBFiles = "Can't create instant boot files for this non-BMR backup";

        [LocalizedSetting]
        private static string lsNoPasswordEntered = "No password entered, encrypted backup cannot be read.";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsUnableToDelete = "Unable to delete, error: {0}";

        [LocalizedSetting]
        private static string lsLockedUnableToDelete = "The locked instant boot folders can't be deleted.";

        [LocalizedSetting]
        private static string lsMountedUnableToDelete = "Deletion failed. One or more of the selected VHDX files is currently in use our mounted for decryption. Please ensure they are not in use before attempting to delete them.";
        
        [LocalizedSetting]
        private static string lsLockedOrMountedUnableToDelete = "The mounted or locked instant boot folders can't be deleted.";

        [LocalizedSetting]
        private static string lsMountEncrypted = "Mount encrypted backup";

        [LocalizedSetting]
        private static string lsUnmountEncrypted = "Unmount encrypted backup";

        [LocalizedSetting]
        private static string lsStatusInUse = "In use";

        [LocalizedSetting]
        private static string lsStatusNotInUse = "Not in use";

        [LocalizedSetting]
        private static string lsInstantBootsEncryptionColumnYes = "Yes";

        [LocalizedSetting]
        private static string lsInstantBootsEncryptionColumnNo = "No";

        [LocalizedSetting]
        private static string lsInstantBootsEncryptionColumnMounted = "Yes (mounted for decryption)";

        [LocalizedSetting]
        private static string lsMountInstantBoot = "Mount instant boot";

        [LocalizedSetting]
        private static string lsUnmountInstantBoot = "Unmount instant boot";

        [LocalizedSetting]
        private static string lsLockedUnableToUnmount = "The locked instant boot folders can't be unmounted.";

        [LocalizedSetting]
        private static string lsMessageForSelectingLocation = "Select or type a new location (e.g. \\\\server\\folder)";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsPathNotFound = "{0} does not exist.";

        [LocalizedSetting]
        private static string lsDeleteSelectedPermanently = "Delete the selected VHDX permanently?";

        [LocalizedSetting]
        public static string lsPasswordPrompt = "The backup you are trying to access is password protected.";

        #endregion

        /// <summary>
        /// Shared by every InstantBooter this form creates and used for mount, unmount and the
        /// close check; it may be null, which FormClosing allows for.
        /// </summary>
        private readonly EncryptionHelper _encryptionHelper;
        /// <summary>
        /// Null or empty until a backups folder is chosen. Only InitSelectedDirectory and
        /// SelectDirectory set it, and LoadBackupsHelper reads it on every load.
        /// </summary>
        private string _selectedDirectory;

        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel;
        private FlowLayoutPanel flowLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel3;
        private TabControl tabControl;
        private TabPage tabBackups;
        private Button btnInstantBoot;
        private Button btnSelectDirectory;
        private Button btnRefreshBackups;
        private Button btnRefreshCleanup;
        private Button btnDeleteVhdx;
        private Button btnMountUnmountEncrypted;
        private DataGridView dgvBackups;
        private DataGridView dgvCleanup;
        private TabPage tabCleanup;
        private Label dirLabel;
        private DataGridViewTextBoxColumn MachineJobNameColumn;
        private DataGridViewTextBoxColumn DateTimeColumn;
        private DataGridViewImageColumn BMRColumn;
        private DataGridViewImageColumn EncryptedColumn;
        private DataGridViewImageColumn InstantBootColumn;
        private DataGridViewTextBoxColumn jobNameColumnB;
        private DataGridViewTextBoxColumn PathColumn;
        private DataGridViewTextBoxColumn SizeColumn;
        private DataGridViewTextBoxColumn StatusColumn;
        private DataGridViewTextBoxColumn EncryptionColumn;

        static MainForm()
        {
            // Runs once per process, before the first constructor call, so the ls fields already
            // hold loaded values when LocalizeControl runs.
            LocalizedSettings.Load(typeof(MainForm));
        }

        public MainForm(EncryptionHelper encryptionHelper, string selectedDirectory)
        {
            _encryptionHelper = encryptionHelper;
            _selectedDirectory = selectedDirectory;

            // The controls must exist before LocalizeControl can apply the targeted texts, so the
            // designer texts set here are replaced right after.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(MainForm));

            // Header heights grow to fit longer header texts, and headers are centered; both grids
            // get the same setup.
            dgvBackups.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvBackups.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dgvCleanup.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvCleanup.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// The form is disabled while the directory is settled. A false result, meaning no usable
        /// folder was chosen, skips loading, and the finally still re-enables the form. If an
        /// exception is caught, the error is shown and LoadBackups still runs; with an empty
        /// directory it only updates the label and disables the refresh button.
        /// </summary>
        internal void MainForm_Shown(object sender, EventArgs e)
        {
            Activate();
            Enabled = false;
            try
            {
                if (!InitSelectedDirectory())
                    return;
            }
            catch (Exception ex)
            {
                LogError(ex);
                ShowError(string.Format("INIT - {0}", ex.Message));
            }
            finally
            {
                Enabled = true;
            }

            LoadBackups();
        }

        /// <summary>
        /// While the encryption helper reports a handler, a close by the user only hides the
        /// window, so handlers stay alive. Closes for any other reason go ahead, and a null helper
        /// counts as having no handler.
        /// </summary>
        internal void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if ((_encryptionHelper?.AnyHandler() ?? false) && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Order of precedence: a directory passed to the constructor, then the default backups
        /// folder if InstantBooter accepts it, then the folder dialog. Returns false only when the
        /// dialog gives no valid folder.
        /// </summary>
        private bool InitSelectedDirectory()
        {
            if (!string.IsNullOrEmpty(_selectedDirectory))
                return true;

            var defaultDir = InstantBooter.GetIBBackupsFolder(false);
            if (InstantBooter.IsBackupsFolderValid(defaultDir))
            {
                _selectedDirectory = defaultDir;
                return true;
            }

            return SelectDirectory();
        }

        private void dgvBackups_SelectionChanged(object sender, EventArgs e)
        {
            dgvBackups_SelectionChanged();
        }

        /// <summary>
        /// Called directly after the grid is rebuilt so the button matches the new selection. No
        /// selection gives a null item, and that disables the button.
        /// </summary>
        private void dgvBackups_SelectionChanged()
        {
            var selectedItem = GetSelectedBackup();
            btnInstantBoot.Enabled = selectedItem?.IsBMR ?? false;
        }

        /// <summary>
        /// dgvBackups has MultiSelect off, so at most one row is selected; a row without a
        /// ListBackupsItem tag yields null.
        /// </summary>
        private ListBackupsItem GetSelectedBackup()
        {
            if (dgvBackups.SelectedRows.Count == 0)
                return null;

            return dgvBackups.SelectedRows[0].Tag as ListBackupsItem;
        }

        /// <summary>
        /// Disables the whole form for the load and reports any exception with a LOAD prefix; the
        /// form is re-enabled in every case.
        /// </summary>
        private void LoadBackups()
        {
            Enabled = false;
            try
            {
                LoadBackupsHelper();
            }
            catch (Exception ex)
            {
                LogError(ex);
                ShowError(string.Format("LOAD - {0}", ex.Message));
            }
            finally
            {
                Enabled = true;
            }
        }

        private void LoadBackupsHelper()
        {
            // The label is updated even when no directory is set, in which case it shows the
            // format with an empty argument.
            dirLabel.Text = StringHelper.FormatWith(lsBackupsFolderLabel, new object[] { _selectedDirectory });
            btnRefreshBackups.Enabled = !string.IsNullOrEmpty(_selectedDirectory);

            if (string.IsNullOrEmpty(_selectedDirectory))
                return; 

            // The listing runs inside the progress popup. A failed run has already been reported
            // by ShowPopup, and the grid keeps its old rows.
            var instantBooter = new InstantBooter(_encryptionHelper, new CommandLineOptions { Verbose = true, ToList = true }, _selectedDirectory, false, false);
            var genericResult = ShowPopup(lsLoadBackups, instantBooter.Run);
            if (!genericResult.Success)
                return;

            // A successful listing must be a ListBackupsResult; anything else throws and is
            // reported by LoadBackups.
            var result = genericResult as ListBackupsResult;
            if (result == null)
                throw new InvalidOperationException("unexpected");

            dgvBackups.Rows.Clear();
            foreach (var item in result.GoodBackups)
            {
                // Image cells are added as null and then replaced by new image cells, so each one
                // can carry its own tooltip. Columns are found by column object, not by a fixed
                // index.
                var index = dgvBackups.Rows.Add(item.MachineJobName, item.DateTime, null, null, null);
                dgvBackups.Rows[index].Tag = item;
                var cell = new DataGridViewImageCell { Value = item.IsBMR ? Resource1.Success16 : Resource1.s, ToolTipText = item.IsBMR ? lsBackupSupportBMR : lsBackupNoBMR };
                dgvBackups.Rows[index].Cells[dgvBackups.Columns.IndexOf(BMRColumn)] = cell;
                cell = new DataGridViewImageCell { Value = item.IsEncrypted ? Resource1.Success16 : Resource1.s, ToolTipText = item.IsEncrypted ? lsBackupEncrypted : lsBackupNotEncrypted };
                dgvBackups.Rows[index].Cells[dgvBackups.Columns.IndexOf(EncryptedColumn)] = cell;
                UpdateBootedColumn(dgvBackups.Rows[index]);
            }

            // Selecting the first row and calling the handler directly enables or disables the
            // instant boot button for it.
            if (dgvBackups.Rows.Count > 0)
            {
                dgvBackups.Rows[0].Selected = true;
                dgvBackups_SelectionChanged();
            }

            // The boot folder grid is rebuilt from the new row tags, so it always follows a backup
            // reload.
            LoadBootsHelper();
        }

        /// <summary>
        /// Uses the item's cached folder state, which
        /// InstantBootHelper.RefreshInstantBootDataFolders updates. A row without a ListBackupsItem
        /// tag throws.
        /// </summary>
        private void UpdateBootedColumn(DataGridViewRow row)
        {
            var tag = row.Tag as ListBackupsItem;
            if (tag == null)
                throw new InvalidOperationException("unexpected");

            var isBooted = tag.IsInstantBootDataFoldersNonEmpty;
            var cell = new DataGridViewImageCell { Value = isBooted ? Resource1.Success16 : Resource1.s, ToolTipText = isBooted ? lsBackupIsBooted : lsBackupNotBooted };
            row.Cells[dgvBackups.Columns.IndexOf(InstantBootColumn)] = cell;
        }

        /// <summary>
        /// Refreshes the folder lists of every loaded backup, then rebuilds both grids. With no
        /// backups loaded nothing is refreshed and the boot grid keeps its rows.
        /// </summary>
        private void LoadBoots()
        {
            Enabled = false;
            try
            {
                // The items are taken out of the grid before the popup, so the refresh lambda
                // touches only this list, never the grid rows.
                var backupItems = dgvBackups.Rows.Cast<DataGridViewRow>().Select(r => r.Tag as ListBackupsItem).Where(i => i != null).ToList();
                if (backupItems.Count > 0)
                {
                    var result = ShowPopup(lsRefreshInstantBoots, (ct, changeTitle) =>
                    {
                        backupItems.ForEach(i => InstantBootHelper.RefreshInstantBootDataFolders(i));
                        return new CommandResult { Success = true };
                    });
                    // Runs whatever the popup returned, so the grids show the state the items hold
                    // after the refresh attempt.
                    UpdateBootsHelper();
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                ShowError(string.Format("LOAD VHDXs - {0}", ex.Message));
            }
            finally
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Expects the items to be refreshed already. It rebuilds the boot grid first, then redraws
        /// each backup's booted icon, then re-checks the instant boot button.
        /// </summary>
        private void UpdateBootsHelper()
        {
            LoadBootsHelper();

            dgvBackups.Rows.Cast<DataGridViewRow>().ToList().ForEach(r => UpdateBootedColumn(r));
            dgvBackups_SelectionChanged();
        }

        /// <summary>
        /// Emits one row per folder for each backup whose folder list is non-empty, in backup
        /// order. Columns are job name, folder friendly name, usage, in-use status and encryption
        /// text, and each row's tag keeps the backup and folder pair for later actions.
        /// </summary>
        private void LoadBootsHelper()
        {
            dgvCleanup.Rows.Clear();
            if (dgvBackups.Rows.Count <= 0)
                return;

            foreach (DataGridViewRow row in dgvBackups.Rows)
            {
                var backupItem = row.Tag as ListBackupsItem;
                if (backupItem == null || !backupItem.IsInstantBootDataFoldersNonEmpty)
                    continue;

                foreach (var folder in backupItem.InstantBootDataFolders)
                {
                    var index = dgvCleanup.Rows.Add(backupItem.MachineJobName, folder.FriendlyName, folder.Usage, GetFolderStatus(folder), GenEncryptionStatus(backupItem, folder));
                    SetDgvCleanupTag(dgvCleanup.Rows[index], backupItem, folder);
                }
            }

            if (dgvCleanup.Rows.Count > 0)
            {
                dgvCleanup.Rows[0].Selected = true;
                dgvCleanup_SelectionChanged();
            }
        }

        /// <summary>
        /// A null folder counts as not in use.
        /// </summary>
        private string GetFolderStatus(InstantBootDataFolder folder)
        {
            return folder != null && folder.InUse ? lsStatusInUse : lsStatusNotInUse;
        }

        /// <summary>
        /// Three outcomes: "No" for a missing item or folder or an unencrypted backup, the mounted
        /// text for a mounted folder of an encrypted backup, and plain "Yes" otherwise.
        /// </summary>
        private string GenEncryptionStatus(ListBackupsItem backupItem, InstantBootDataFolder folder)
        {
            if (folder != null && backupItem != null && backupItem.IsEncrypted)
                return folder.IsMounted ? lsInstantBootsEncryptionColumnMounted : lsInstantBootsEncryptionColumnYes;
            else
                return lsInstantBootsEncryptionColumnNo;
        }

        private void SetDgvCleanupTag(DataGridViewRow row, ListBackupsItem backupItem, InstantBootDataFolder folder)
        {
            row.Tag = Tuple.Create(backupItem, folder);
        }

        /// <summary>
        /// Returns null for rows without a (backup, folder) tag; callers skip or filter such rows.
        /// </summary>
        private Tuple<ListBackupsItem, InstantBootDataFolder> GetDgvCleanupTag(DataGridViewRow row)
        {
            return row.Tag as Tuple<ListBackupsItem, InstantBootDataFolder>;
        }

        private void btnSelectDirectory_Click(object sender, EventArgs e)
        {
            if (SelectDirectory())
                LoadBackups();
        }

        /// <summary>
        /// Returns true only after setting _selectedDirectory. A cancelled dialog, an empty path or
        /// a path beginning with "::" returns false, and every path except a cancel shows an error.
        /// </summary>
        private bool SelectDirectory()
        {
            var folderBrowserDialog = new FolderBrowser(0, lsMessageForSelectingLocation, FolderBrowserFlags.ShowTextBox | FolderBrowserFlags.ValidateDirectoryAsYouTypePath);
            if (folderBrowserDialog.Show(this))
            {
                if (string.IsNullOrEmpty(folderBrowserDialog.Path) || folderBrowserDialog.Path.StartsWith("::"))
                {
                    ShowError(FolderBrowser.lsInvalidSelection);
                    return false;
                }

                var converted = folderBrowserDialog.Path;
                // A bare drive such as "D:" becomes "D:\" so it names the drive root.
                if (converted.EndsWith(":"))
                    converted = converted + "\\";
                Path path = null;
                try
                {
                    // Any exception during UNC conversion, parsing or the existence check is
                    // reported the same way as a missing path.
                    converted = PathHandler.GetUNCPathFromMappedDrive(converted);
                    path = Path.FromString(converted);
                    if (!new FilesystemTraverser(path).DirectoryExists())
                    {
                        ShowError(string.Format(lsPathNotFound, converted));
                        return false;
                    }
                }
                catch 
                {
                    ShowError(string.Format(lsPathNotFound, converted));
                    return false;
                }

                // Walks up from the chosen folder to the first valid backups folder. For "C:\a\b"
                // it checks "C:\a\b", "C:\a" and "C:\"; GetDirectoryName returns null at the root,
                // which ends the loop.
                var check = path.NormalPath;
                do
                {
                    if (InstantBooter.IsBackupsFolderValid(check))
                    {
                        _selectedDirectory = check;
                        return true;
                    }

                    check = System.IO.Path.GetDirectoryName(check);
                } while (check != null);

                ShowError(lsNoBackupsFolderFoundMsg);
            }
            return false;
        }

        /// <summary>
        /// Unencrypted items pass unchanged. For encrypted items a cancelled prompt shows an error
        /// and returns false, so the caller must stop; otherwise the password is copied into the
        /// options and KeepRunning is set.
        /// </summary>
        private bool UpdateEncryptedOptions(ListBackupsItem item, CommandLineOptions options)
        {
            if (item.IsEncrypted)
            {
                var passwordPrompt = new IBPasswordPrompter();
                if (!passwordPrompt.PromptForPassword())
                {
                    ShowError(lsNoPasswordEntered);
                    return false;
                }
                options.Password = passwordPrompt.CurrentPassword();
                options.KeepRunning = true;
            }
            return true;
        }

        private void btnInstantBoot_Click(object sender, EventArgs e)
        {
            if (dgvBackups.SelectedRows.Count == 0)
                return;

            var selectedRow = dgvBackups.SelectedRows[0];
            var item = selectedRow.Tag as ListBackupsItem;
            if (!item.IsBMR)
            {
                ShowError(lsCantCreateIBFiles);
                return;
            }

            var folder = item.InstantBootDataFolderPrefix;
            var suffix = 1;
            // Picks the first free name among the prefix and "prefix (1)" to "prefix (5)". If the
            // prefix and "(1)" exist, the loop stops at "prefix (2)". If all six exist, it ends on
            // "prefix (5)", which exists, so folderExisted is true.
            while(Directory.Exists(folder) && suffix <= 5)
            {
                folder = string.Format("{0} ({1})", item.InstantBootDataFolderPrefix, suffix);
                ++suffix;
            }
            var folderExisted = Directory.Exists(folder);

            // ListId selects the backup by catalogue id, and InstantBoot is the target folder
            // chosen above.
            var options = new CommandLineOptions { Verbose = true, ToMakeBoot = true, ListId = item.CatalogueId, InstantBoot = folder };
            if (!UpdateEncryptedOptions(item, options))
                return;

            var ib = new InstantBooter(_encryptionHelper, options, _selectedDirectory, true, true);
            // Refreshing the folder list inside the worker, even after a failed run, lets the
            // failure branch below find the folder the run just created.
            Func<CancellationToken, Action<string>, CommandResult> func = (ct, changeTitle) =>
            {
                var result = ib.Run(ct, changeTitle);

                InstantBootHelper.RefreshInstantBootDataFolders(item);

                return result;
            };

            var genericResult = ShowPopup(lsCreatingIBFiles, func, true);
            // A failed or cancelled run may leave a partly written folder with the name chosen
            // above. Only that one folder is removed, and only if it did not exist before the run,
            // compared without regard to case, so older boot folders of the same backup are kept.
            if (!genericResult.Success)
            {
                foreach (var tempFolder in item.InstantBootDataFolders)
                {
                    if (!folderExisted && string.Compare(tempFolder.Name, folder, true) == 0)
                    {
                        DeleteBootFolders(new[] { Tuple.Create(item, tempFolder) });
                        break;
                    }
                }

                return;
            }

            // For encrypted backups, records the mounted path from the run on the new folder entry
            // so the grid can show it as mounted.
            if (item.IsEncrypted)
                InstantBootHelper.UpdateEncryptedInstantBootDataFolder(item, folder, (genericResult as MakeBootResult).MountedPath);

            // The grids are rebuilt before the jump so the new folder's row exists and can be
            // selected.
            UpdateBootsHelper();
            GotoBootForBackup(item, folder);
        }

        private void dgvCleanup_SelectionChanged(object sender, EventArgs e)
        {
            dgvCleanup_SelectionChanged();
        }

        /// <summary>
        /// Delete works on any selection. Mount/unmount needs exactly one selected row of an
        /// encrypted backup, and its text shows "Unmount" only when that folder is mounted.
        /// </summary>
        private void dgvCleanup_SelectionChanged()
        {
            btnDeleteVhdx.Enabled = dgvCleanup.SelectedRows.Count > 0;

            if (dgvCleanup.SelectedRows.Count == 1)
            {
                var tag = GetFirstSelectedEncryptedCleanup();
                btnMountUnmountEncrypted.Enabled = tag != null;
                btnMountUnmountEncrypted.Text = tag == null || !tag.Item2.IsMounted ? lsMountEncrypted : lsUnmountEncrypted;
            }
            else
            {
                btnMountUnmountEncrypted.Enabled = false;
                btnMountUnmountEncrypted.Text = lsMountEncrypted;
            }
        }

        /// <summary>
        /// Keeps only selected rows whose backup is encrypted and returns the first, in
        /// SelectedRows order; with one row selected it is that row or null.
        /// </summary>
        private Tuple<ListBackupsItem, InstantBootDataFolder> GetFirstSelectedEncryptedCleanup()
        {
            if (dgvCleanup.SelectedRows.Count == 0)
                return null;

            var candidates = dgvCleanup.SelectedRows.Cast<DataGridViewRow>().Select(row => GetDgvCleanupTag(row)).Where(tag => tag?.Item1?.IsEncrypted == true).ToList();
            if (candidates.Count == 0)
                return null;

            return candidates[0];
        }

        /// <summary>
        /// Switches to the boot folder tab and selects the rows of the given backup, matched by
        /// catalogue id. With a folder name, only the row whose folder Name matches it, ignoring
        /// case, stays selected; rows of other backups stay cleared.
        /// </summary>
        private void GotoBootForBackup(ListBackupsItem backup, string instantBootDataFolder = null)
        {
            dgvCleanup.ClearSelection();
            tabControl.SelectedTab = tabCleanup;

            var rows = new DataGridViewRow[dgvCleanup.RowCount];
            dgvCleanup.Rows.CopyTo(rows, 0);
            rows.ToList().ForEach(row =>
            {
                var tag = GetDgvCleanupTag(row);
                if (tag == null)
                    return;

                var tagBackup = tag.Item1;
                if (tagBackup?.CatalogueId == backup.CatalogueId)
                    row.Selected = string.IsNullOrEmpty(instantBootDataFolder) || string.Compare(tag.Item2.Name, instantBootDataFolder, true) == 0;
            });
        }

        /// <summary>
        /// The confirmation defaults to No, so pressing Enter keeps the files.
        /// </summary>
        private void btnDeleteVhdx_Click(object sender, EventArgs e)
        {
            if (dgvCleanup.SelectedRows.Count == 0)
                return;

            var bootFolders = dgvCleanup.SelectedRows.Cast<DataGridViewRow>().Select(row => GetDgvCleanupTag(row)).ToList();
            if (bootFolders.Count <= 0)
                return;

            var result = MessageBox.Show(lsDeleteSelectedPermanently, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.No)
                return;

            DeleteBootFolders(bootFolders);
        }

        /// <summary>
        /// Folders that are in use or mounted are skipped and counted; the rest are removed inside
        /// the popup. The flags are captured by the lambda and read after ShowPopup returns, which
        /// happens once the dialog has closed.
        /// </summary>
        private void DeleteBootFolders(IEnumerable<Tuple<ListBackupsItem, InstantBootDataFolder>> bootFolders)
        {
            if (bootFolders == null || bootFolders.Count() <= 0)
                return;

            var atLeastOneMounted = false;
            var atLeastOneLocked = false;
            var atLeastOneDeleted = false;
            var inUseChanged = false;

            ShowPopup(lsDeleteInstantBoots, (ct, changeTitle) =>
            {
                string errorMsg = null;
                var success = true;
                foreach (var item in bootFolders)
                {
                    // In-use state is re-read first so the skip decision uses the current state; a
                    // changed state alone still triggers a grid rebuild.
                    if (InstantBootHelper.RefreshInUse(item.Item2))
                        inUseChanged = true;

                    if (item.Item2.InUse)
                        atLeastOneLocked = true;
                    else if (item.Item2.IsMounted)
                        atLeastOneMounted = true;
                    else
                    {
                        try
                        {
                            // Any reported issue marks the run as failed, and only the first
                            // message is kept, from an issue's error code or from an exception.
                            var issues = WelmeVio.Replicator.DirectoryRemover.RemoveDirectoryWithErrorList(Path.FromStringPath(item.Item2.Name), true);
                            if (issues?.Count > 0)
                            {
                                if (string.IsNullOrEmpty(errorMsg))
                                    errorMsg = StringHelper.FormatWith(lsUnableToDelete, new object[] { issues[0].ErrorCode });

                                success = false;
                            }
                            else
                            {
                                atLeastOneDeleted = true;
                                // Only the owning backup's folder list is refreshed after a
                                // delete; the grids are rebuilt later in one pass.
                                InstantBootHelper.RefreshInstantBootDataFolders(item.Item1);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError(ex);

                            if (string.IsNullOrEmpty(errorMsg))
                                errorMsg = ex.Message;

                            success = false;
                        }
                    }
                }

                return new CommandResult { Success = success, ErrorMsg = errorMsg };
            });

            // One message covers both skip reasons; ShowPopup has already reported any removal
            // errors.
            if (atLeastOneLocked && atLeastOneMounted)
                ShowError(lsLockedOrMountedUnableToDelete);
            else if (atLeastOneLocked)
                ShowError(lsLockedUnableToDelete);
            else if (atLeastOneMounted)
                ShowError(lsMountedUnableToDelete);

            // The grids are rebuilt only when something on disk or in the in-use state changed.
            if (atLeastOneDeleted || inUseChanged)
                UpdateBootsHelper();
        }

        /// <summary>
        /// The button is enabled only when GetFirstSelectedEncryptedCleanup returns a pair, so a
        /// null here is treated as an error.
        /// </summary>
        private void btnMountUnmountEncrypted_Click(object sender, EventArgs e)
        {
            var tag = GetFirstSelectedEncryptedCleanup();
            if (tag == null)
                throw new InvalidOperationException("unexpected");

            if (tag.Item2.IsMounted)
            {
                // A mounted folder still in use is not unmounted; if the refresh changed its
                // in-use state, the grids are rebuilt to show it.
                var inUseChanged = InstantBootHelper.RefreshInUse(tag.Item2);
                if (tag.Item2.InUse)
                {
                    ShowError(lsLockedUnableToUnmount);
                    if (inUseChanged)
                        UpdateBootsHelper();
                    return;
                }

                try
                {
                    var generic = ShowPopup(lsUnmountInstantBoot, (ct, changeTitle) =>
                    {
                        try
                        {
                            // Releases the job folder's handler and then clears the folder's
                            // mounted path by passing null.
                            _encryptionHelper.ReleaseHandler(tag.Item1.JobFolder);
                            InstantBootHelper.UpdateEncryptedInstantBootDataFolder(tag.Item1, tag.Item2.Name, null);
                            return new CommandResult { Success = true };
                        }
                        catch (Exception ex)
                        {
                            LogError(ex);
                            return new CommandResult { ErrorMsg = ex.Message };
                        }
                    });
                    if (generic.Success)
                        UpdateBootsHelper();
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    ShowError(string.Format("UNMOUNT - {0}", ex.Message));
                }
            }
            else
            {
                try
                {
                    // Mounting needs the password again; cancelling the prompt returns before the
                    // buttons are re-checked.
                    var options = new CommandLineOptions();
                    if (!UpdateEncryptedOptions(tag.Item1, options))
                        return;

                    var generic = ShowPopup(lsMountInstantBoot, (ct, changeTitle) =>
                    {
                        // Gets a mounted path for the folder with the entered password and records
                        // it on the folder entry.
                        var path = _encryptionHelper.GetPath(options.Password, tag.Item1.JobFolder, tag.Item2.Name, false, true, false);
                        InstantBootHelper.UpdateEncryptedInstantBootDataFolder(tag.Item1, tag.Item2.Name, path);
                        return new CommandResult { Success = true };
                    });
                    if (generic.Success)
                        UpdateBootsHelper();
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    ShowError(string.Format("MOUNT - {0}", ex.Message));
                }
            }

            // Re-checks the buttons so the mount/unmount text follows the new mounted state.
            dgvCleanup_SelectionChanged();
        }

        private void btnRefreshBackups_Click(object sender, EventArgs e)
        {
            LoadBackups();
        }

        private void btnRefreshCleanup_Click(object sender, EventArgs e)
        {
            LoadBoots();
        }

        /// <summary>
        /// A double click on the header row (index -1) is ignored. Otherwise the row is selected
        /// first, so GetSelectedBackup returns it, and the form jumps to its boot folders only if
        /// it has any.
        /// </summary>
        private void dgvBackups_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            dgvBackups.Rows[e.RowIndex].Selected = true;
            var item = GetSelectedBackup();
            if (item?.IsInstantBootDataFoldersNonEmpty == true)
                GotoBootForBackup(item);
        }        

        /// <summary>
        /// Runs func inside a modal ProgressPopup2 and shows any error itself, so callers only
        /// check Success. A token source exists only when cancel is enabled; otherwise the worker
        /// gets CancellationToken.None. Title updates from the worker go through BeginInvoke when
        /// InvokeRequired is true.
        /// </summary>
        private CommandResult ShowPopup(string title, Func<CancellationToken, Action<string>, CommandResult> func, bool cancelEnabled = false)
        {
            if (func == null)
                throw new ArgumentNullException("func");

            using (var cts = cancelEnabled ? new CancellationTokenSource() : null)
            {
                var cancelToken = cts?.Token ?? CancellationToken.None;
                try
                {
                    CommandResult result = null;
                    using (var popup = new ProgressPopup2 { ProgressState = new ProgressState(), MethodToRun = new Action<ProgressPopup2>(p => result = func(cancelToken, new Action<string>(msg =>
                    {
                        if (this.InvokeRequired)
                        {
                            p.BeginInvoke(new Action(() =>
                            {
                                p.Title = msg;
                            }));
                        }
                        else
                            p.Title = msg;
                    }))), Text = lsText, Title = title, CancelEnabled = cancelEnabled, ProgressBarStyle = ProgressBarStyle.Marquee, CancellationTokenSource = cts })
                    {
                        // ShowDialog blocks until the popup closes, so the result and any flags
                        // set by func are final below.
                        popup.ShowDialog(this, popup);

                        // A cancelled run returns a fresh CommandResult without showing any error,
                        // not the worker's result.
                        if(cancelToken.IsCancellationRequested)
                            return new CommandResult();

                        if (popup.LastError != null)
                        {
                            ShowError(popup.LastError.Message);
                            // A popup error overrides a successful or missing worker result, so
                            // callers never see success after an error.
                            if (result?.Success ?? true)
                                result = new CommandResult();
                        }
                        else if (!result.Success)
                            ShowError(string.IsNullOrEmpty(result?.ErrorMsg) ? string.Format("ERROR - {0}", title) : result.ErrorMsg);

                        return result;
                    }
                }
                finally
                {
                    cts?.Dispose();
                }
            }
        }

        private void ShowError(string error)
        {
            MessageBox.Show(this, error, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Column 1 is PathColumn. The cell is painted without its text, then the text is shortened
        /// from the start so the end of the path stays visible. Shortening uses the full cell
        /// width, but drawing uses an area 1 pixel narrower on each side, so text that still
        /// doesn't fit is right-aligned and its end stays in view. Handled stops the default text
        /// paint.
        /// </summary>
        private void dgvCleanup_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 1)
            {
                var area = e.CellBounds;
                area.Inflate(-1, 0);

                e.Paint(e.CellBounds, DataGridViewPaintParts.All & ~(DataGridViewPaintParts.ContentForeground));

                var value = string.Format("{0}", e.FormattedValue);
                value = Ellipsis.Compact(value, e.Graphics, e.CellBounds.Width, e.CellStyle.Font, EllipsisFormat.Start);
                var textSize = TextRenderer.MeasureText(value, e.CellStyle.Font);
                var alignment = TextFormatFlags.Default;
                if (textSize.Width > area.Width)
                    alignment = TextFormatFlags.Right;
                TextRenderer.DrawText(e.Graphics, value, e.CellStyle.Font, area, e.CellStyle.ForeColor, alignment | TextFormatFlags.VerticalCenter);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the layout. Code elsewhere relies on a few settings made here: dgvBackups has
        /// MultiSelect off, PathColumn is column 1 of dgvCleanup, and the action buttons start
        /// disabled until the selection handlers enable them. The texts set here are replaced by
        /// the localized ones in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            var dataGridViewCellStyle1 = new DataGridViewCellStyle();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.btnSelectDirectory = new Button();
            this.dirLabel = new Label();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.btnRefreshBackups = new Button();
            this.btnInstantBoot = new Button();
            this.flowLayoutPanel3 = new FlowLayoutPanel();
            this.btnRefreshCleanup = new Button();
            this.btnDeleteVhdx = new Button();
            this.btnMountUnmountEncrypted = new Button();
            this.statusStrip1 = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.tabControl = new TabControl();
            this.tabBackups = new TabPage();
            this.dgvBackups = new DataGridView();
            this.tabCleanup = new TabPage();
            this.dgvCleanup = new DataGridView();
            this.MachineJobNameColumn = new DataGridViewTextBoxColumn();
            this.DateTimeColumn = new DataGridViewTextBoxColumn();
            this.BMRColumn = new DataGridViewImageColumn();
            this.EncryptedColumn = new DataGridViewImageColumn();
            this.InstantBootColumn = new DataGridViewImageColumn();
            this.jobNameColumnB = new DataGridViewTextBoxColumn();
            this.PathColumn = new DataGridViewTextBoxColumn();
            this.SizeColumn = new DataGridViewTextBoxColumn();
            this.StatusColumn = new DataGridViewTextBoxColumn();
            this.EncryptionColumn = new DataGridViewTextBoxColumn();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabBackups.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.dgvBackups).BeginInit();
            this.tabCleanup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.dgvCleanup).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.btnSelectDirectory);
            this.flowLayoutPanel1.Controls.Add(this.dirLabel);
            this.flowLayoutPanel1.Dock = DockStyle.Top;
            this.flowLayoutPanel1.Location = new Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(770, 36);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // btnSelectDirectory
            // 
            this.btnSelectDirectory.Location = new Point(3, 3);
            this.btnSelectDirectory.Name = "btnSelectDirectory";
            this.btnSelectDirectory.Size = new Size(184, 30);
            this.btnSelectDirectory.TabIndex = 0;
            this.btnSelectDirectory.Text = "Change Backup Directory";
            this.btnSelectDirectory.Click += new EventHandler(this.btnSelectDirectory_Click);
            // 
            // dirLabel
            // 
            this.dirLabel.Anchor = AnchorStyles.Left;
            this.dirLabel.AutoSize = true;
            this.dirLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.dirLabel.Location = new Point(193, 8);
            this.dirLabel.Name = "dirLabel";
            this.dirLabel.Size = new Size(95, 20);
            this.dirLabel.TabIndex = 1;
            this.dirLabel.Text = "Backups in: ";
            this.dirLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.btnRefreshBackups);
            this.flowLayoutPanel2.Controls.Add(this.btnInstantBoot);
            this.flowLayoutPanel2.Dock = DockStyle.Bottom;
            this.flowLayoutPanel2.Location = new Point(3, 394);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(770, 36);
            this.flowLayoutPanel2.TabIndex = 2;
            // 
            // btnRefreshBackups
            // 
            this.btnRefreshBackups.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRefreshBackups.AutoSize = true;
            this.btnRefreshBackups.Enabled = false;
            this.btnRefreshBackups.Location = new Point(3, 3);
            this.btnRefreshBackups.Name = "btnRefreshBackups";
            this.btnRefreshBackups.Size = new Size(150, 30);
            this.btnRefreshBackups.TabIndex = 0;
            this.btnRefreshBackups.Text = "Refresh Backup List";
            this.btnRefreshBackups.Click += new EventHandler(this.btnRefreshBackups_Click);
            // 
            // btnInstantBoot
            // 
            this.btnInstantBoot.AutoSize = true;
            this.btnInstantBoot.Enabled = false;
            this.btnInstantBoot.Location = new Point(159, 3);
            this.btnInstantBoot.Name = "btnInstantBoot";
            this.btnInstantBoot.Size = new Size(150, 30);
            this.btnInstantBoot.TabIndex = 1;
            this.btnInstantBoot.Text = "Create Instant Boot";
            this.btnInstantBoot.Click += new EventHandler(this.btnInstantBoot_Click);
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.Controls.Add(this.btnRefreshCleanup);
            this.flowLayoutPanel3.Controls.Add(this.btnDeleteVhdx);
            this.flowLayoutPanel3.Controls.Add(this.btnMountUnmountEncrypted);
            this.flowLayoutPanel3.Dock = DockStyle.Bottom;
            this.flowLayoutPanel3.Location = new Point(3, 394);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new Size(770, 36);
            this.flowLayoutPanel3.TabIndex = 0;
            // 
            // btnRefreshCleanup
            // 
            this.btnRefreshCleanup.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRefreshCleanup.AutoSize = true;
            this.btnRefreshCleanup.Location = new Point(3, 3);
            this.btnRefreshCleanup.Name = "btnRefreshCleanup";
            this.btnRefreshCleanup.Size = new Size(150, 30);
            this.btnRefreshCleanup.TabIndex = 0;
            this.btnRefreshCleanup.Text = "Refresh VHDX List";
            this.btnRefreshCleanup.Click += new EventHandler(this.btnRefreshCleanup_Click);
            // 
            // btnDeleteVhdx
            // 
            this.btnDeleteVhdx.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnDeleteVhdx.AutoSize = true;
            this.btnDeleteVhdx.Enabled = false;
            this.btnDeleteVhdx.Location = new Point(159, 3);
            this.btnDeleteVhdx.Name = "btnDeleteVhdx";
            this.btnDeleteVhdx.Size = new Size(150, 30);
            this.btnDeleteVhdx.TabIndex = 1;
            this.btnDeleteVhdx.Text = "Delete Selected VHDX";
            this.btnDeleteVhdx.Click += new EventHandler(this.btnDeleteVhdx_Click);
            // 
            // btnMountUnmountEncrypted
            // 
            this.btnMountUnmountEncrypted.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnMountUnmountEncrypted.AutoSize = true;
            this.btnMountUnmountEncrypted.Enabled = false;
            this.btnMountUnmountEncrypted.Location = new Point(315, 3);
            this.btnMountUnmountEncrypted.Name = "btnMountUnmountEncrypted";
            this.btnMountUnmountEncrypted.Size = new Size(166, 30);
            this.btnMountUnmountEncrypted.TabIndex = 2;
            this.btnMountUnmountEncrypted.Text = "Mount Encrypted Backup";
            this.btnMountUnmountEncrypted.Click += new EventHandler(this.btnMountUnmountEncrypted_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new Size(34, 34);
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.statusLabel });
            this.statusStrip1.Location = new Point(0, 459);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(784, 22);
            this.statusStrip1.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(0, 17);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabBackups);
            this.tabControl.Controls.Add(this.tabCleanup);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(784, 459);
            this.tabControl.TabIndex = 0;
            // 
            // tabBackups
            // 
            this.tabBackups.Controls.Add(this.flowLayoutPanel1);
            this.tabBackups.Controls.Add(this.dgvBackups);
            this.tabBackups.Controls.Add(this.flowLayoutPanel2);
            this.tabBackups.Location = new Point(4, 22);
            this.tabBackups.Name = "tabBackups";
            this.tabBackups.Padding = new Padding(3);
            this.tabBackups.Size = new Size(776, 433);
            this.tabBackups.TabIndex = 0;
            this.tabBackups.Text = "Backups";
            this.tabBackups.UseVisualStyleBackColor = true;
            // 
            // dgvBackups
            // 
            this.dgvBackups.AllowUserToAddRows = false;
            this.dgvBackups.AllowUserToDeleteRows = false;
            this.dgvBackups.AllowUserToResizeRows = false;
            this.dgvBackups.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvBackups.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvBackups.Columns.AddRange(new DataGridViewColumn[] { this.MachineJobNameColumn, this.DateTimeColumn, this.BMRColumn, this.EncryptedColumn, this.InstantBootColumn });
            this.dgvBackups.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.dgvBackups.Location = new Point(3, 48);
            this.dgvBackups.MultiSelect = false;
            this.dgvBackups.Name = "dgvBackups";
            this.dgvBackups.ReadOnly = true;
            this.dgvBackups.RowHeadersVisible = false;
            this.dgvBackups.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvBackups.Size = new Size(770, 340);
            this.dgvBackups.TabIndex = 1;
            this.dgvBackups.CellDoubleClick += new DataGridViewCellEventHandler(this.dgvBackups_CellDoubleClick);
            this.dgvBackups.SelectionChanged += new EventHandler(this.dgvBackups_SelectionChanged);
            // 
            // tabCleanup
            // 
            this.tabCleanup.Controls.Add(this.flowLayoutPanel3);
            this.tabCleanup.Controls.Add(this.dgvCleanup);
            this.tabCleanup.Location = new Point(4, 22);
            this.tabCleanup.Name = "tabCleanup";
            this.tabCleanup.Padding = new Padding(3);
            this.tabCleanup.Size = new Size(776, 433);
            this.tabCleanup.TabIndex = 1;
            this.tabCleanup.Text = "Instant Boots";
            this.tabCleanup.UseVisualStyleBackColor = true;
            // 
            // dgvCleanup
            // 
            this.dgvCleanup.AllowUserToAddRows = false;
            this.dgvCleanup.AllowUserToDeleteRows = false;
            this.dgvCleanup.AllowUserToResizeRows = false;
            this.dgvCleanup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvCleanup.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvCleanup.Columns.AddRange(new DataGridViewColumn[] { this.jobNameColumnB, this.PathColumn, this.SizeColumn, this.StatusColumn, this.EncryptionColumn });
            this.dgvCleanup.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.dgvCleanup.Location = new Point(3, 3);
            this.dgvCleanup.Name = "dgvCleanup";
            this.dgvCleanup.ReadOnly = true;
            this.dgvCleanup.RowHeadersVisible = false;
            this.dgvCleanup.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvCleanup.Size = new Size(770, 385);
            this.dgvCleanup.TabIndex = 1;
            this.dgvCleanup.CellPainting += new DataGridViewCellPaintingEventHandler(this.dgvCleanup_CellPainting);
            this.dgvCleanup.SelectionChanged += new EventHandler(this.dgvCleanup_SelectionChanged);
            // 
            // MachineJobNameColumn
            // 
            this.MachineJobNameColumn.FillWeight = 317F;
            this.MachineJobNameColumn.HeaderText = "Backup Job";
            this.MachineJobNameColumn.MinimumWidth = 30;
            this.MachineJobNameColumn.Name = "MachineJobNameColumn";
            this.MachineJobNameColumn.ReadOnly = true;
            // 
            // DateTimeColumn
            // 
            this.DateTimeColumn.FillWeight = 150F;
            this.DateTimeColumn.HeaderText = "Backup Time";
            this.DateTimeColumn.MinimumWidth = 30;
            this.DateTimeColumn.Name = "DateTimeColumn";
            this.DateTimeColumn.ReadOnly = true;
            // 
            // BMRColumn
            // 
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.NullValue = Resource1.s;
            this.BMRColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.BMRColumn.HeaderText = "VM Instant Boot Supported";
            this.BMRColumn.MinimumWidth = 30;
            this.BMRColumn.Name = "BMRColumn";
            this.BMRColumn.ReadOnly = true;
            // 
            // EncryptedColumn
            // 
            this.EncryptedColumn.HeaderText = "Encryption Enabled";
            this.EncryptedColumn.MinimumWidth = 30;
            this.EncryptedColumn.Name = "EncryptedColumn";
            this.EncryptedColumn.ReadOnly = true;
            // 
            // InstantBootColumn
            // 
            this.InstantBootColumn.HeaderText = "Instant Boot File Exists";
            this.InstantBootColumn.MinimumWidth = 30;
            this.InstantBootColumn.Name = "InstantBootColumn";
            this.InstantBootColumn.ReadOnly = true;
            // 
            // jobNameColumnB
            // 
            this.jobNameColumnB.HeaderText = "Backup Job";
            this.jobNameColumnB.MinimumWidth = 30;
            this.jobNameColumnB.Name = "jobNameColumnB";
            this.jobNameColumnB.ReadOnly = true;
            // 
            // PathColumn
            // 
            this.PathColumn.FillWeight = 367F;
            this.PathColumn.HeaderText = "Instant Boot Path";
            this.PathColumn.MinimumWidth = 30;
            this.PathColumn.Name = "PathColumn";
            this.PathColumn.ReadOnly = true;
            // 
            // SizeColumn
            // 
            this.SizeColumn.HeaderText = "Data size";
            this.SizeColumn.MinimumWidth = 30;
            this.SizeColumn.Name = "SizeColumn";
            this.SizeColumn.ReadOnly = true;
            // 
            // StatusColumn
            // 
            this.StatusColumn.HeaderText = "Status";
            this.StatusColumn.MinimumWidth = 30;
            this.StatusColumn.Name = "StatusColumn";
            this.StatusColumn.ReadOnly = true;
            // 
            // EncryptionColumn
            // 
            this.EncryptionColumn.HeaderText = "Encryption";
            this.EncryptionColumn.MinimumWidth = 30;
            this.EncryptionColumn.Name = "EncryptionColumn";
            this.EncryptionColumn.ReadOnly = true;
            // 
            // MainForm
            // 
            this.ClientSize = new Size(784, 481);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.statusStrip1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(640, 480);
            this.Name = "MainForm";
            this.Text = "VM Instant Boot";
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tabBackups.ResumeLayout(false);
            this.tabBackups.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.dgvBackups).EndInit();
            this.tabCleanup.ResumeLayout(false);
            this.tabCleanup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.dgvCleanup).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
