/*
 * Chooses the Restorer that will carry out a set of restore selections. The static constructor
 * builds one shared instance holding an ordered list of factory delegates. Create asks each
 * delegate in turn and takes the first non-null result; if every delegate declines, it uses a file
 * replication restorer when the backup location holds a Path. The built-in delegates look at the
 * location's medium type, path and destination. Two of them wrap an inner restorer inside an outer
 * one, and the mailbox case builds its inner restorer by calling Create again. Callers can add or
 * remove delegates, and added ones run after the built-ins.
 */
#region

using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.WinImage;
using WelmeVio.FileCatalogue;
using WelmeVio.Preferences;
using static WelmeVio.Replicator.VssFactory.VssApplicationSupport;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;

#endregion

namespace WelmeVio.Restore
{
    public sealed class RestorerFactory
    {
        #region Static members ------------------------------------------------------------------------------------------
        /// <summary>
        /// Shared by every caller of Instance; the Instance setter can replace it.
        /// </summary>
        private static RestorerFactory instance;

        static RestorerFactory()
        {
            instance = new RestorerFactory();
        }
        #endregion Type members

        #region Delegates -----------------------------------------------------------------------------------------------
        /// <summary>
        /// A delegate returns null to decline the selections, which passes them on to the next
        /// delegate in the list.
        /// </summary>
        public delegate Restorer RestorerFactoryMethod(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter, bool hasEmbeddedExchangeEngine);
        #endregion

        #region Instance members ----------------------------------------------------------------------------------------
        /// <summary>
        /// List order is priority order: the first delegate to return a restorer wins.
        /// </summary>
        private List<RestorerFactoryMethod> _restorerFactoryMethods;
        #endregion Instance members

        #region Constructors --------------------------------------------------------------------------------------------
        private RestorerFactory()
        {
            _restorerFactoryMethods = new List<RestorerFactoryMethod>();
            InitializeFactoryMethods();
        }
        #endregion Constructors

        #region Properties ----------------------------------------------------------------------------------------------
        /// <summary>
        /// The setter swaps the shared factory for every later caller of Instance.
        /// </summary>
        public static RestorerFactory Instance { get { return instance; } set { instance = value; } }
        #endregion Properties

        #region Methods -------------------------------------------------------------------------------------------------
        public Restorer Create(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            // Passes hasEmbeddedExchangeEngine as false, which makes the first built-in delegate
            // always decline.
            return Create(selections, false, passwordPrompter);
        }

        public Restorer Create(RestoreSelections selections, bool hasEmbeddedExchangeEngine, IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            Restorer ret = null;
            // For a Tape medium with a Path location, the ZIP delegate declines (the medium is not
            // ZIP), the rsync delegate declines (the location is a Path), and the tape delegate
            // returns a ZipTapeRestorer.
            foreach (var restorerFactoryMethode in _restorerFactoryMethods)
            {
                ret = restorerFactoryMethode(selections, passwordPrompter, hasEmbeddedExchangeEngine);
                if (ret != null)
                {
                    break;
                }
            }

            // If no restorer had been created - fallback to default file restorer
            if (ret == null)
            {
                // Reached only when every delegate declined; the fallback applies only if the
                // location holds a Path value.
                var path = selections.BackupLocationInfo.Path.FromMaybe(null) as Path;
                if (path != null)
                {
                    ret = new FileReplicationRestorer(selections, false);
                }
            }
            // Returns null when no delegate matched and the location holds no Path.
            return ret;
        }

        public void RegisterRestorerFactoryMethod(RestorerFactoryMethod restorerFactoryMethod)
        {
            // Null and already-registered delegates are ignored; new ones are appended, so they
            // run only after every earlier delegate declines.
            if(restorerFactoryMethod != null && !_restorerFactoryMethods.Contains(restorerFactoryMethod))
            {
                _restorerFactoryMethods.Add(restorerFactoryMethod);
            }
        }

        public void UnregisterRestorerFactoryMethod(RestorerFactoryMethod restorerFactoryMethod)
        {
            if (_restorerFactoryMethods.Contains(restorerFactoryMethod))
            {
                _restorerFactoryMethods.Remove(restorerFactoryMethod);
            }
        }

        /// <summary>
        /// Builds a MailboxRestorer that gets its PST files from an inner file restorer. That inner
        /// restorer writes into a temp path, which is also set as the mailbox restorer's
        /// PstTempPath.
        /// </summary>
        private Restorer GetMailboxRestorerWithInnerRestorer(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            var mailboxRestorer = new MailboxRestorer(selections);

            // A temp file name from the preferences, using the prefix "RF01"; both restorers share
            // it.
            var path = Path.FromString(BasicPreferences.GetInstance().GetTempFileName("RF01"));
            mailboxRestorer.PstTempPath = path;

            var allPsts = new List<string>();

            // Collect all Pst paths from tasks
            foreach (var task in mailboxRestorer.Tasks)
            {
                // Each PST path of each matching output on each task becomes one file selection
                // below.
                foreach (var matchingOutput in (task as MailboxRestoreTask).MatchingOutputs)
                {
                    allPsts.Add(matchingOutput.PstPath);
                }
            }

            // Create inner FileSelections with pst selections
            var fileSelections = new FileSelections();
            foreach (var pstPath in allPsts)
            {
                var selection = new FileSelection(pstPath, true, false);
                fileSelections.AddSelection(selection);
            }

            // Create the selections for the inner restorer
            var innerSelections = new RestoreSelections(selections.Traverser, fileSelections);

            // Create the inner restorer
            var innerRestorer = Create(innerSelections, passwordPrompter);
            // This inner restorer came from the two-argument Create, so hasEmbeddedExchangeEngine
            // was false and the mailbox delegate declined instead of recursing. Its destination is
            // pointed at the same temp path the mailbox restorer reads.
            innerRestorer.RestoreDestination = new SpecificPathRestoreDestination(path);

            mailboxRestorer.InnerRestorer = innerRestorer;

            return mailboxRestorer;
        }

        private Restorer GetWinImageRestorerWithEmbeddedCSVBackup(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            var winImageRestorer = new WinImageFileRestorer(selections);
            // Each embedded CSV catalogue gets fresh selections and a new traverser. Each pass
            // replaces InnerRestorer, so the restorer for the last catalogue is the one kept.
            foreach (var csvCatalogue in selections.Traverser.FileCatalogue.EmbeddedCSVBackupCatalogue)
            {
                var embeddedCSVSelections = selections.GetSelectionsOnCSV();
                embeddedCSVSelections.Traverser = new FileCatalogueTraverser(csvCatalogue, passwordPrompter);

                Restorer innerRestorer = new FileReplicationRestorer(embeddedCSVSelections, false);

                winImageRestorer.InnerRestorer = innerRestorer;
            }
            return winImageRestorer;
        }

        /// <summary>
        /// Only the first root path is examined. A Path maps to ZIP, WinImage or file copy by
        /// medium type, and any other root type maps to rsync. With no root paths, the result falls
        /// back to Tape (ZIP), an FTP destination (ZIP), Exmerge, or INVALID.
        /// </summary>
        private WelmeVio.BA.BackupEngines.BackupEngineType DetermineEngineTypeFromFileCatalogue(BackupLocationInfo backupLocationInfo)
        {
            foreach (var rootPath in backupLocationInfo.Path)
            {
                var rootPathAsPath = rootPath as Path;
                if (rootPathAsPath != null)
                {
                    if (backupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.ZIP)
                    {
                        return BackupEngineType.ZIPEngine;
                    }
                    if (backupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.WinImage)
                    {
                        return BackupEngineType.WinImageEngine;
                    }
                    return BackupEngineType.FileCopyEngine;
                }
                return BackupEngineType.RsyncEngine;
            }

            if (backupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.Tape)
            {
                return BackupEngineType.ZIPEngine;
            }
            if (backupLocationInfo.BackupDestination is FTPServerForFile)
            {
                return BackupEngineType.ZIPEngine;
            }
            if (backupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.Exmerge)
            {
                return BackupEngineType.ExmergeEngine;
            }
            return BackupEngineType.INVALID;
        }

        private void InitializeFactoryMethods()
        {
            // Keeps the built-ins from being added twice.
            if (_restorerFactoryMethods.Any())
            {
                return;
            }

            // MailboxRestorer with inner restorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // Runs only when the caller reports an embedded Exchange engine and mailbox items
                // are selected.
                if (!hasEmbeddedExchangeEngine || !selections.MailboxSelections.HasActiveSelections)
                {
                    return null;
                }
                return GetMailboxRestorerWithInnerRestorer(selections, passwordPrompter);
            });

            // WinImage restorer with embedded csv backup
            _restorerFactoryMethods.Add(WinImageRestorerWithEmbeddedCSVBackupFactory);

            // WinImage restorer catalogue selected
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // Reached only after the embedded-CSV delegate declined, so a WinImage medium
                // without a matching CSV case gets a plain WinImageFileRestorer.
                if (selections.BackupLocationInfo.MediumType != FileCatalogue.FileCatalogue.MediumType.WinImage)
                {
                    return null;
                }
                return new WinImageFileRestorer(selections);
            });

            // ZipFileRestorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // All three conditions must hold: the path is not empty, it holds a Path, and the
                // medium is ZIP.
                if (!selections.BackupLocationInfo.Path.IsEmpty
                   && selections.BackupLocationInfo.Path.FromMaybe(null) is Path
                   && selections.BackupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.ZIP)
                {
                    return new ZipFileRestorer(selections, passwordPrompter, selections.BackupLocationInfo.Path.FromMaybe(null) as Path);
                }
                return null;
            });

            // RsyncRestorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // A location whose root is something other than a Path goes to rsync, whatever its
                // medium type.
                if (!selections.BackupLocationInfo.Path.IsEmpty
                   && !(selections.BackupLocationInfo.Path.FromMaybe(null) is Path))
                {
                    return new RsyncRestorer(selections);
                }
                return null;
            });

            // ZipTapeRestorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                if (selections.BackupLocationInfo.MediumType != FileCatalogue.FileCatalogue.MediumType.Tape)
                {
                    return null;
                }
                return new ZipTapeRestorer(selections, passwordPrompter);
            });

            // ZipFTPRestorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // An FTP backup destination is restored through ZIP, as in the engine mapping
                // above.
                if (!(selections.BackupLocationInfo.BackupDestination is FTPServerForFile))
                {
                    return null;
                }
                return new ZipFTPRestorer(selections, passwordPrompter);
            });

            // MailboxRestorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // The Exmerge (mailbox) medium is split in two by whether mailbox items are selected. This
                // method takes the case with selections, and the next one takes the case without.
                if (selections.BackupLocationInfo.MediumType != FileCatalogue.FileCatalogue.MediumType.Exmerge)
                {
                    return null;
                }
                if (!selections.MailboxSelections.HasActiveSelections)
                {
                    return null;
                }
                return new MailboxRestorer(selections);
            });

            // FileReplicationRestorer
            _restorerFactoryMethods.Add((selections, passwordPrompter, hasEmbeddedExchangeEngine) =>
            {
                // An Exmerge medium with no active mailbox selections is restored as plain files.
                if (selections.BackupLocationInfo.MediumType != FileCatalogue.FileCatalogue.MediumType.Exmerge)
                {
                    return null;
                }
                if (selections.MailboxSelections.HasActiveSelections)
                {
                    return null;
                }
                return new FileReplicationRestorer(selections, false);
            });
        }

        /// <summary>
        /// Two routes lead to the embedded-CSV restorer. The first is a CSV catalogue present with
        /// the Hyper-V writer selected. The second is a CSV catalogue present and a selected path
        /// lying under a CSV base path. In every other case the delegate declines.
        /// </summary>
        private Restorer WinImageRestorerWithEmbeddedCSVBackupFactory(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter, bool hasEmbeddedExchangeEngine)
        {
            // Check if the winimage is backup of a Hyper-V system and if we recognized a CSV backup in hyperv
            if (selections.Traverser.FileCatalogue.EmbeddedCSVBackupCatalogue.Any() &&
                selections.VssSelections.IsWriterSelected(WriterGuids.HyperV))
            {
                return GetWinImageRestorerWithEmbeddedCSVBackup(selections, passwordPrompter);
            }

            // WE MIGHT NOT HAVE SELECTED THE HYPERV VSS WRITER....
            // IN THIS CASE WE WANT TO HANDLE IT AS WE DID BEFORE...
            if (selections.Traverser.FileCatalogue.EmbeddedCSVBackupCatalogue.Any())
            {
                // We are in a windows image backup and there are csv backups embedded.
                // Check if the user has selected a path from this backup
                var winImageBasePath = false;
                // The first selected path with a non-empty CSV base path is enough; the loop stops
                // there.
                foreach (var pathSelection in selections.GetPathSelections())
                {
                    var csvBasePath = selections.Traverser.FileCatalogue.GetCSVBasePath(pathSelection.Path);
                    if (!csvBasePath.IsEmpty)
                    {
                        winImageBasePath = true;
                        break;
                    }
                }
                if (winImageBasePath)
                {
                    return GetWinImageRestorerWithEmbeddedCSVBackup(selections, passwordPrompter);
                }
            }
            return null;
        }
        #endregion Instance methods
    }
}
