/*
 * Holds one opened catalogue for FileCatalogueCache together with traversers keyed by path and the
 * catalogue's VSS metadata. The constructor rejects a supplied catalogue whose non-empty UID does
 * not match the ID, then opens either that catalogue or one loaded from the path, using a password
 * prompter made for this ID. Because Open throws on failure, an item that exists always has an
 * opened catalogue.
 */
using System;
using System.Collections.Concurrent;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.FileCatalogue
{
    internal class FileCatalogueCacheItem : IDisposable
    {
        private string _cataloguePath;
        private FileCatalogue _fc;
        private IPasswordPrompter<CatalogueID> _passwordPrompter;

        private ConcurrentDictionary<string, Traverser.Traverser> _traverserDictionary;

        private WriterMetadataCollection _vssMetadata;

        public FileCatalogueCacheItem(string catalogueId, string cataloguePath, FileCatalogue catalogue)
        {
            Guid? fcGuid = catalogue?.BackupSummary.CatalogueUId;

            if (fcGuid.HasValue && fcGuid != Guid.Empty && fcGuid.ToString() != catalogueId)
            {
                throw new ArgumentException($"ID for catalogue ({fcGuid}) does not match provided catalogue ID ({catalogueId})", nameof(catalogue));
            }
            _cataloguePath = cataloguePath;
            _fc = catalogue ?? new FileCatalogue(_cataloguePath, false);

            _passwordPrompter = PasswordPrompterFactory.Instance.CreateCataloguePasswordPrompter(catalogueId);
            _fc.Open(_passwordPrompter); // this will throw an exception if it fails
            _traverserDictionary = new ConcurrentDictionary<string, Traverser.Traverser>();
        }

        #region Traverser

        public Traverser.Traverser GetTraverser(string path)
        {
            Traverser.Traverser result;
            if (_traverserDictionary.TryGetValue(path, out result))
            {
                return result;
            }
            return null;
        }
        public void AddOrUpdateTraverser(string path, Traverser.Traverser trav)
        {
            // A second traverser for the same path replaces the first; the replaced one is neither
            // disposed nor returned.
            _traverserDictionary.AddOrUpdate(path, trav, (key, oldTraverser) =>
            {
                return trav;                // value provided will be used to replace oldValue
            });
        }

        #endregion

        #region VSSMetadata
        public WriterMetadataCollection VssMetadata
        {
            get { return _vssMetadata; }
            set { _vssMetadata = value;  }
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // Only the catalogue is released; traversers and metadata stay referenced, and a
            // second call does nothing because the field is nulled.
            _fc?.Dispose();
            _fc = null;
        }
        #endregion
    }
}
