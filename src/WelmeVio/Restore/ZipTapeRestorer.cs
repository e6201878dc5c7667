/*
 * Restores a zip backup from a directly attached tape drive. Setting the backup location opens the
 * tape and copies three files into a new temp folder: the zip central directory, the backup
 * catalogue and an optional auxiliary zip. It also copies the catalogue's zip metadata into a
 * parameter object. The base class then calls OpenStream, which rewinds and finds the data zip by
 * name and serial, and OpenZipFile, which combines that stream with the extracted central
 * directory and the parameters. So SetBackupLocation must run before either of them. After the
 * restore, the temp folders are deleted.
 */
using System;
using System.IO;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Tape;
using WelmeVio.Traverser;
using WelmeVio.Zip;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupDestinations.Portable;
using Path = System.IO.Path;
using FileInfo = System.IO.FileInfo;

namespace WelmeVio.Restore
{
    class ZipTapeRestorer : ZipRestorer
    {
        /// <summary>
        /// Filled from catalogue metadata in LoadAdditionalFiles and handed to every ZipFile built
        /// by OpenZipFile.
        /// </summary>
        private ZipFileParameters zipFileParameters;
        private DirectTapeDrive tapeDrive;
        private WelmeVio.Tape.Tape tape;
        /// <summary>
        /// Random file inside the temp folder that receives the extracted central directory; it
        /// stays null until LoadAdditionalFiles runs.
        /// </summary>
        private string pathCentralDirectory;
        /// <summary>
        /// Only ever set to true, and only when the destination's append mode is above
        /// NoAppendToTape.
        /// </summary>
        private bool appendEnabled;
        /// <summary>
        /// Catalogue temp paths, each kept once; PostRestoreHook deletes the parent folder of each
        /// one.
        /// </summary>
        private List<Traverser.Path> loadedCataloguesList;
        private Maybe<Traverser.Path> catalogueTempPath = Maybe<Traverser.Path>.Nothing;

        public ZipTapeRestorer(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter)
            : base(selections, passwordPrompter)
        {
            zipFileParameters = new ZipFileParameters();
            loadedCataloguesList = new List<Traverser.Path>();
        }

        /// <summary>
        /// Tape extraction runs straight away, so a tape that fails to open surfaces here as an
        /// exception.
        /// </summary>
        public override void SetBackupLocation(FileCatalogueTraverser fcTrav)
        {
            backupTraverser = fcTrav;
            LoadAdditionalFiles();
        }

        /// <summary>
        /// Passes only when the tape opens and then reports a nonzero block size; the error details
        /// are always empty.
        /// </summary>
        public sealed override bool TestConnection(out IEnumerable<string> notUsedErrorDetails)
        {
            notUsedErrorDetails = Enumerable.Empty<string>();
            if (!OpenTape())
            {
                return false;
            }

            bool result = true;
            try
            {
                if (Tape.TapeBlockSize == 0)
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the block size is logged and counts as a failed
                // test.
                OnLogMessage("Tape drive error : " + ex);
                result = false;
            }
            return result;
        }

        public sealed override Traverser.Traverser BackupLocationTraverser
        {
            get
            {
                return new EmptyTraverser();
            }
        }

        private void LoadAdditionalFiles()
        {
            string baseFileName = Catalogue.Name + ".bac";

            var directTapeDrive = (BackupLocationInfo.BackupDestination as DirectTapeDrive);
            if (directTapeDrive != null)
            {
                // Compares enum values by their order, so every mode ranked above NoAppendToTape
                // turns append handling on.
                if (directTapeDrive.AppendMode > DirectTapeDrive.TapeAppendMode.NoAppendToTape)
                {
                    appendEnabled = true;
                }
            }

            // The tape is opened when it is not open yet, which also covers a Tape object created
            // on this first access.
            bool tapeDriveOpened = true;
            if (Tape == null)
            {
                tapeDriveOpened = OpenTape();
            }
            else
            {
                if (!Tape.IsOpen)
                {
                    tapeDriveOpened = OpenTape();
                }
            }

            if (!tapeDriveOpened)
            {
                throw new Exception("Unable to open tape drive");
            }

            // All extracted files go into one fresh temp folder, so a later delete of that folder
            // removes them together.
            var tempPath = Traverser.Path.GetRandomTempFilePath("ZTR01");
            pathCentralDirectory = Path.Combine(tempPath.LogicalPath, PathHandler.GetRandomFileName("ZTR02"));
            Directory.CreateDirectory(tempPath.LogicalPath);

            var tempPathCatalogue = Traverser.Path.FromString(tempPath.LogicalPath) / (Traverser.Path.Component)baseFileName;
            catalogueTempPath = Maybe<Traverser.Path>.Just(tempPathCatalogue);

            if (tapeDriveOpened)
            {
                long posAppendedCatalogue = 0;

                if (appendEnabled)
                {
                    Tape.Rewind();
                    // In append mode the tape is searched from its start for the central directory
                    // file matching this catalogue's name and serial. A returned position of 0
                    // counts as not found.
                    posAppendedCatalogue = TapeUtil.ExtractSpecificFile(Catalogue.Name + ".zip" + DefaultConstants.ZipCentralDirectoryFileExtension, (uint)Catalogue.catalogueMetadata.Serial, pathCentralDirectory, Tape);                    
                }

                // Fallback when append is off or the search found nothing: rewind, skip six
                // filemarks, and treat the next file as the central directory.
                if (!appendEnabled || (appendEnabled && posAppendedCatalogue == 0))
                {
                    Tape.Rewind();
                    Tape.MoveToFilemarksRelative(6);
                    TapeUtil.ExtractToFile(pathCentralDirectory, Tape);
                }

                EventLog.AlternateLog(nameof(ZipTapeRestorer), "Zip central directory extracted");

                byte[] result;

                // skip rogue filemarks
                result = Tape.ReadBlock();
                // These two block reads are discarded; they only advance the tape past the
                // filemarks before the catalogue file.
                result = Tape.ReadBlock();

                TapeUtil.ExtractToFile(tempPathCatalogue.LogicalPath, Tape);

                EventLog.AlternateLog(nameof(ZipTapeRestorer), "Backup catalogue extracted");

                // The zip end-record values come from the catalogue metadata, not from the tape;
                // OpenZipFile passes them to ZipFile.
                zipFileParameters.TotalBackupSizeInBytes = Catalogue.catalogueMetadata.TotalBackupSizeInBytes;
                zipFileParameters.ZipNumberOfDiskWithStartOfCentralDirectory = Catalogue.catalogueMetadata.ZipNumberOfDiskWithStartOfCentralDirectory;
                zipFileParameters.ZipNumberOfThisDisk = Catalogue.catalogueMetadata.ZipNumberOfThisDisk;
                zipFileParameters.ZipOffsetOfStartOfCentralDirectory = Catalogue.catalogueMetadata.ZipOffsetOfStartOfCentralDirectory;
                zipFileParameters.ZipSizeOfCentralDirectory = Catalogue.catalogueMetadata.ZipSizeOfCentralDirectory;
                zipFileParameters.ZipSizeOfZip64EndOfCentralDirectoryRecord = Catalogue.catalogueMetadata.ZipSizeOfZip64EndOfCentralDirectoryRecord;
                zipFileParameters.ZipTotalNumberOfEntriesInCentralDirectory = Catalogue.catalogueMetadata.ZipTotalNumberOfEntriesInCentralDirectory;
                zipFileParameters.ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk = Catalogue.catalogueMetadata.ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk;
                zipFileParameters.ZipVersionMadeBy = Catalogue.catalogueMetadata.ZipVersionMadeBy;
                zipFileParameters.ZipVersionNeededToExtract = Catalogue.catalogueMetadata.ZipVersionNeededToExtract;
                zipFileParameters.ZipZipFileCommentLength = Catalogue.catalogueMetadata.ZipZipFileCommentLength;

                if (!loadedCataloguesList.Contains(tempPathCatalogue))
                {
                    loadedCataloguesList.Add(tempPathCatalogue);
                }

                var auxZipTempPath = Path.Combine(tempPath.LogicalPath, Catalogue.Name + ".zip" + AuxiliaryZip.Extension);

                // Same skip of two blocks before the auxiliary zip file.
                result = Tape.ReadBlock();
                result = Tape.ReadBlock();

                TapeUtil.ExtractToFile(auxZipTempPath, Tape);
                // The auxiliary zip is used only if the file exists, is not empty, is not the
                // dummy placeholder and passes the zip check. An empty file or a dummy leaves
                // auxZipDetected unchanged.
                if (File.Exists(auxZipTempPath))
                {
                    FileInfo fInfo = new FileInfo(auxZipTempPath);
                    if (fInfo.Length > 0)
                    {
                        bool checkIsDummy;
                        using (var stream = new FileStream(auxZipTempPath, FileMode.Open, FileAccess.Read))
                        {
                            checkIsDummy = DummyAuxZipForTape.CheckIsDummy(stream);                            
                        }
                        if (!checkIsDummy) {
                            if (DummyAuxZipForTape.CheckIsValidZip(auxZipTempPath)) {
                                EventLog.AlternateLog(nameof(ZipTapeRestorer), "AuxZip extracted");
                                this.auxZipDetected = true;
                                this.auxZip = new AuxiliaryZipRead(auxZipTempPath);
                            } else {
                                this.auxZipDetected = false;
                            }
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// Each call rewinds and searches again from the start of the tape for the data zip with
        /// this catalogue's serial. An invalid result raises FileNotFoundInTapeError instead of
        /// returning a stream.
        /// </summary>
        protected sealed override Stream OpenStream()
        {
            string baseFileName = Catalogue.Name + ".zip";
            if (!Tape.IsOpen)
            {
                Tape.Open();
            }
            Tape.Rewind();
            Stream stream = new TapeStreamReadAuto(Tape, baseFileName, (uint)Catalogue.catalogueMetadata.Serial, false);
            if (!((TapeStreamReadAuto)stream).IsValid)
            {
                throw new FileNotFoundInTapeError(baseFileName, Catalogue.catalogueMetadata.Serial);
            }
            EventLog.AlternateLog(nameof(ZipTapeRestorer) + " OpenStream()", "Zip tape stream opened.");
            return stream;
        }

        /// <summary>
        /// Created lazily on first access from the destination's symbolic name and cached after
        /// that. The cast throws when the destination is not a DirectTapeDrive.
        /// </summary>
        private WelmeVio.Tape.Tape Tape
        {
            get
            {
                if (tape != null)
                {
                    return tape;
                }

                tapeDrive = (DirectTapeDrive)BackupLocationInfo.BackupDestination;
                tape = new WelmeVio.Tape.Tape(tapeDrive.SymbolicName);
                return tape;
            }
        }

        /// <summary>
        /// Turns any open failure into a logged false so callers can choose between reporting and
        /// throwing.
        /// </summary>
        private bool OpenTape()
        {
            bool tapeDriveOpened = true;
            try
            {
                Tape.Open();
            }
            catch (Exception ex)
            {
                tapeDriveOpened = false;
                EventLog.AlternateLog(nameof(ZipTapeRestorer) + " OpenTape() error.", ex.ToString());
            }
            return tapeDriveOpened;
        }

        /// <summary>
        /// Depends on pathCentralDirectory and zipFileParameters, which are only set after
        /// SetBackupLocation has run.
        /// </summary>
        protected sealed override ZipFile OpenZipFile(Stream stream)
        {
            var zipFile = new ZipFile(stream, false, pathCentralDirectory, zipFileParameters);
            return zipFile;
        }

        protected override GenericMedium getExpectedMedium(BackupLocationInfo backupLocationInfo, string label)
        {
            // The expected medium is identified by the drive's symbolic name only; the label
            // argument is not used.
            DirectTapeDrive tapeDrive = backupLocationInfo.BackupDestination as DirectTapeDrive;

            WelmeVio.BA.BackupDestinations.Portable.Tape tape = new BA.BackupDestinations.Portable.Tape(tapeDrive.SymbolicName);
            return tape;
        }

        /// <summary>
        /// Runs the base hook first, then deletes each catalogue's parent temp folder recursively,
        /// along with the central directory and auxiliary zip stored there. Delete failures are
        /// swallowed so the restore still completes.
        /// </summary>
        protected override void PostRestoreHook()
        {
            base.PostRestoreHook();

            foreach (var p in loadedCataloguesList)
            {
                try
                {
                    System.IO.Directory.Delete(p.Parent.LogicalPath, true);
                }
                catch
                {
                }
            }
        }
    }
}
