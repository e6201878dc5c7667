using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using PrineRexRestore.Data;
using Path = WelmeVio.Traverser.Path;

namespace PrineRexRestore.Controls
{
    /// <summary>
    /// The browse view's controller: the backup picked in the job list, opened through its
    /// catalogue, with a directory picker over it in which the files to restore are ticked.
    /// </summary>
    public class SelectJobController : IProvideRestoreObject, IDisposable
    {
        private readonly RestoreUIDataProvider data;
        private FileCatalogueTraverser traverser;
        private DirectoryPickerController directoryPickerController;
        private CatalogueMetadata selectedMetadata;

        public event EventHandler SelectedBackupChanged;
        public event EventHandler SelectionsChanged;

        public SelectJobController(RestoreUIDataProvider data)
        {
            this.data = data;
            data.repositoryUpdated += (sender, e) => SelectBackup(null);
            MainFormController.Instance.RegisterRestoreObjectProvider(this);
        }

        public RestoreUIDataProvider Data
        {
            get { return data; }
        }

        public bool BackupAvailable
        {
            get { return traverser != null; }
        }

        public string SelectedJobName
        {
            get { return selectedMetadata == null ? string.Empty : selectedMetadata.JobName; }
        }

        public string SelectedDateTimeString
        {
            get { return selectedMetadata == null ? string.Empty : selectedMetadata.JobRunTime.ToLocalTime().ToString("g"); }
        }

        public WelmeVio.FileCatalogue.FileCatalogue FileCatalogue
        {
            get { return traverser == null ? null : traverser.FileCatalogue; }
        }

        public DirectoryPickerController DirectoryPickerController
        {
            get { return directoryPickerController; }
        }

        /// <summary>
        /// The metadata of the backups loaded whose key is the one given.
        /// </summary>
        public IEnumerable<CatalogueMetadata> FindMetadata(CatalogueKey key)
        {
            return data.Catalogues.Select(id => data.Metadata.GetMetadataByID(id)).Where(m => m.GetCatalogueKey() == key);
        }

        /// <summary>
        /// Opens the backup of the catalogue (none: closes the one open) and sets the directory
        /// picker over its files.
        /// </summary>
        public void SelectBackup(CatalogueID id)
        {
            CleanUpTemporaryFiles();
            if (id != null)
            {
                traverser = new FileCatalogueTraverser(id.Name, id.Directory, MainFormController.PasswordPrompterInstance);
                selectedMetadata = data.Metadata.GetMetadataByID(id);
                directoryPickerController = new DirectoryPickerController(traverser, new WriterMetadataCollection());
                directoryPickerController.DriveInfoProvider = new DriveInfoProvider();
                directoryPickerController.GlobalNetworkSelections = GlobalSelections.Instance;
                directoryPickerController.HasChangedChanged += (sender, e) => OnSelectionsChanged();
            }
            if (SelectedBackupChanged != null)
                SelectedBackupChanged(this, EventArgs.Empty);
            OnSelectionsChanged();
        }

        private void OnSelectionsChanged()
        {
            if (SelectionsChanged != null)
                SelectionsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the path of every file the open backup holds, one a line.
        /// </summary>
        public void SaveBackedUpFilesList(Path fileName)
        {
            WelmeVio.FileCatalogue.FileCatalogue catalogue = FileCatalogue;
            using (var writer = new StreamWriter(fileName.LogicalPath))
            {
                foreach (FileRecord record in catalogue.FilterFileRecords(new FilePathFilterWildcard("*")))
                {
                    writer.WriteLine((Path.FromString(catalogue.GetDirectoryFromFileRecord(record).Name) / new Path.Component(record.Name)).LogicalPath);
                }
            }
        }

        /// <summary>
        /// Closes the backup open, which drops the catalogue files it unpacked.
        /// </summary>
        public void CleanUpTemporaryFiles()
        {
            if (traverser != null)
            {
                traverser.Dispose();
            }
            traverser = null;
            selectedMetadata = null;
            directoryPickerController = null;
        }

        public RestoreModeType RestoreModeType
        {
            get { return RestoreModeType.Browse; }
        }

        public bool IsRestoreAllowed
        {
            get { return directoryPickerController != null && directoryPickerController.Selections.GetSelectionsCollections().HasActiveSelections(); }
        }

        public IRestoreObject GetRestoreObject()
        {
            var selections = new RestoreSelections(traverser, directoryPickerController.Selections.GetSelectionsCollections());
            var alternate = MainFormController.Instance.GetAlternateLocationForCatalogueKey(traverser.FileCatalogue.catalogueMetadata.GetCatalogueKey());
            return new RestoreObject(selections, MainFormController.PasswordPrompterInstance, alternate);
        }

        public void Dispose()
        {
            CleanUpTemporaryFiles();
        }
    }
}
