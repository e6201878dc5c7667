/*
 * Wraps a ZipArchive opened over a disk file in static one-call operations that list, add, extract
 * and remove entries. Each operation checks its arguments, opens the archive, and splits every
 * item string into a folder path and a file mask, then applies the mask to that folder. The adding
 * and removing operations do this between BeginUpdate and an EndUpdate placed in a finally block.
 * Overloads that take a DiskRequiredCallback register the shared OnDiskRequired handler on a
 * ZipEvents object and pass the callback with its user object as a two-element array, which the
 * handler unpacks. Library FileSystemExceptions are rethrown as QuickZipException with the
 * original exception as the inner one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Zip.Sfx;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
    /// <summary>
    /// Every method is static and the private constructor keeps instances from being created, so
    /// calls share no in-memory state.
    /// </summary>
    public class QuickZip
    {
        /// <summary>
        /// Private, so the class can only be used through its static methods.
        /// </summary>
        private QuickZip()
        {
        }

        //
        // GetZipContents
        //

        public static QuickZipItem[] GetZipContents(string zipFileName, params string[] fileMasks)
        {
            // An empty fileMasks array takes the single-mask branch and passes zero filter
            // arguments to GetFiles.
            try
            {
                if (zipFileName == null)
                    throw new ArgumentNullException("zipFileName");

                // Listing requires an existing file, and the check runs before ZipArchive is built
                // over it.
                DiskFile archiveFile = new DiskFile(zipFileName);
                if (!archiveFile.Exists)
                    throw new ArgumentException("The zip file must exist.", "zipFileName");

                // The archive is opened without a ZipEvents proxy, so no disk-request callback
                // takes part in listing.
                ZipArchive archive = new ZipArchive(archiveFile);

                AbstractFile[] files = null;

                // archive.GetFiles does not work with multiple masks.
                if (fileMasks.Length > 1)
                    files = archive.GetFiles(true, new OrFilter(fileMasks));
                else
                    files = archive.GetFiles(true, (object[])fileMasks);

                // The result keeps the length and order of the GetFiles result; the cast throws
                // InvalidCastException for any item that is not a ZippedFile.
                QuickZipItem[] contents = new QuickZipItem[files.Length];
                for (int i = 0;i < files.Length;i++)
                    contents[i] = new QuickZipItem((ZippedFile)files[i]);

                return contents;
            }
            catch (FileSystemException ex)
            {
                // Only FileSystemException is wrapped, so the ArgumentException and
                // ArgumentNullException thrown above reach the caller unchanged.
                throw new QuickZipException("An error occurred while getting the contents of the zip file.", ex);
            }
        }

        //
        // Zip
        //

        public delegate bool DiskRequiredCallback(string zipFileName, int diskNumber, object userParams);
        /// <summary>
        /// This is the simplest form: no password, EncryptionMethod.Compatible, and
        /// replaceExistingFiles, recursive and preservePaths all set to true.
        /// </summary>
        public static void Zip(string zipFileName, params string[] filesToZip)
        {
            Zip(zipFileName, String.Empty, EncryptionMethod.Compatible, true, true, true, filesToZip);
        }
        /// <summary>
        /// This form uses no password and EncryptionMethod.Compatible, and the caller picks the
        /// three copy flags.
        /// </summary>
        public static void Zip(string zipFileName, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip)
        {
            Zip(zipFileName, String.Empty, EncryptionMethod.Compatible, replaceExistingFiles, recursive, preservePaths, filesToZip);
        }
        /// <summary>
        /// This form takes a password and keeps EncryptionMethod.Compatible.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip)
        {
            Zip(zipFileName, encryptionPassword, EncryptionMethod.Compatible, replaceExistingFiles, recursive, preservePaths, filesToZip);
        }
        /// <summary>
        /// This variant works without events: the archive gets no ZipEvents proxy, AllowSpanning
        /// and the split settings are never set, and DiskNumber is not read. It otherwise runs the
        /// same item loop as the internal worker.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToZip)
        {
            try
            {
                if (zipFileName == null)
                    throw new ArgumentNullException("zipFileName");
                // Only null is rejected here; the password-less overloads pass String.Empty.
                if (encryptionPassword == null)
                    throw new ArgumentNullException("encryptionPassword");
                // Enum.IsDefined rejects integers cast to the enum that match no named member,
                // such as (EncryptionMethod)99.
                if (!Enum.IsDefined(typeof(EncryptionMethod), encryptionMethod))
                    throw new ArgumentException("Unknown encryption method.");
                if (filesToZip == null)
                    throw new ArgumentNullException("filesToZip");

                // Unlike GetZipContents, there is no Exists check on the target file here.
                DiskFile archiveFile = new DiskFile(zipFileName);

                ZipArchive archiveWriter = new ZipArchive(archiveFile);
                archiveWriter.DefaultEncryptionPassword = encryptionPassword;
                archiveWriter.DefaultEncryptionMethod = encryptionMethod;
                archiveWriter.DefaultEncryptionStrength = 256;

                // This opens the update session; every copy in the loop happens inside it, and the
                // finally block closes it.
                archiveWriter.BeginUpdate();
                // Wrapping a FullNameFilter for the archive's own full path in a NotFilter drops
                // the archive file from every source listing. Zipping a folder that holds the
                // target therefore does not add the target to itself.
                FullNameFilter archiveFilter = new FullNameFilter(archiveFile.FullName);
                NotFilter notArchiveFilter = new NotFilter(archiveFilter);
                try
                {
                    foreach (string sourceItem in filesToZip)
                    {
                        bool noPath = false;
                        // This splits each item into a folder and a mask. For example,
                        // @"C:\Data\*.txt" gives sourcePath @"C:\Data" and sourceMask "*.txt",
                        // while "notes.txt" gives an empty directory name, which is handled next.
                        string sourcePath = Path.GetDirectoryName(sourceItem);
                        string sourceMask = Path.GetFileName(sourceItem);

                        // An empty or null directory name means the item named no folder. The flag
                        // keeps the current directory from becoming an entry folder, while "."
                        // still lets GetFullPath find the folder to read from.
                        if (sourcePath == null || sourcePath == String.Empty)
                        {
                            noPath = true;
                            sourcePath = ".";
                        }
                        // An item that ends in a separator, such as @"C:\Data\", yields an empty
                        // file name, so every file in that folder matches.
                        if (sourceMask == null || sourceMask == String.Empty)
                            sourceMask = "*";

                        // Relative paths resolve against the process's current directory, so "sub"
                        // becomes the current directory followed by "sub".
                        string sourceFolderPath = Path.GetFullPath(sourcePath);
                        DiskFolder sourceFolder = new DiskFolder(sourceFolderPath);
                        // A missing folder stops the whole call with ArgumentException, but the
                        // finally block still closes the update that holds the items copied so
                        // far.
                        if (!sourceFolder.Exists)
                            throw new ArgumentException("The source folder does not exist: " + sourceFolderPath, "filesToZip");

                        if (preservePaths)
                        {
                            // Note: The relative path the the folder, minus the drive specifier is used to string
                            // the zip file so that the folder structure is reproduced without specifying any top
                            // folder on the target of Unzip.

                            // GetFullPath on an empty string returns the current working directory. We need to
                            // ensure that we don't add the current working directory if no path was specified
                            // as part of the full file name.
                            string entryDirectoryRelative;
                            AbstractFolder entryDirectory;

                            if (noPath)
                                entryDirectoryRelative = String.Empty;
                            else
                            {
                                // This strips everything up to and including the first colon, so
                                // @"C:\Data\Sub" becomes @"\Data\Sub". A relative "Data\Sub" has
                                // no colon and is kept as the caller wrote it, not as the resolved
                                // full path.
                                int firstColon = sourcePath.IndexOf(':');
                                entryDirectoryRelative = (firstColon == -1 ? sourcePath : sourcePath.Substring(firstColon + 1));
                            }
                            // An empty relative path puts files at the archive root, because the
                            // ZipArchive object itself serves as the root folder; otherwise
                            // GetFolder returns the archive folder for that path.
                            entryDirectory = (entryDirectoryRelative == String.Empty ? archiveWriter : archiveWriter.GetFolder(entryDirectoryRelative));

                            // This copies the files in sourceFolder that pass the mask and the
                            // self-exclusion filter into entryDirectory, going into subfolders
                            // when recursive is true.
                            sourceFolder.CopyFilesTo(entryDirectory, recursive, replaceExistingFiles, sourceMask, notArchiveFilter);
                        }
                        else
                        {
                            // Without preservePaths, each matching file, including files found in
                            // subfolders, is copied straight into the archive root. Two files with
                            // the same name from different folders then target the same entry, and
                            // replaceExistingFiles is passed to each copy.
                            AbstractFile[] filesToUpdate = sourceFolder.GetFiles(recursive, sourceMask, notArchiveFilter);
                            foreach (AbstractFile fileToUpdate in filesToUpdate)
                                fileToUpdate.CopyTo(archiveWriter, replaceExistingFiles);
                        }
                    }
                }
                finally
                {
                    // This runs even when the loop throws, so BeginUpdate is always paired with
                    // EndUpdate, including after a missing-folder ArgumentException.
                    archiveWriter.EndUpdate();
                }
            }
            catch (FileSystemException ex)
            {
                // A FileSystemException thrown by EndUpdate in the finally block is also caught
                // and wrapped here.
                throw new QuickZipException("An error occurred while adding files to the zip file.", ex);
            }
        }

        /// <summary>
        /// This split-only form passes no callback, so the worker leaves spanning off.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, params string[] filesToZip)
        {
            Zip(zipFileName, encryptionPassword, EncryptionMethod.Compatible, replaceExistingFiles, recursive, preservePaths, splitSize, splitNameFormat, null, null, filesToZip);
        }

        /// <summary>
        /// This is the same split-only form, with the caller choosing the encryption method.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, params string[] filesToZip)
        {
            Zip(zipFileName, encryptionPassword, encryptionMethod, replaceExistingFiles, recursive, preservePaths, splitSize, splitNameFormat, null, null, filesToZip);
        }

        /// <summary>
        /// This spanning-only form passes splitSize 0 and SplitNameFormat.None, which pass the
        /// worker's split check.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip)
        {
            Zip(zipFileName, encryptionPassword, EncryptionMethod.Compatible, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, diskRequiredCallback, userParams, filesToZip);
        }

        /// <summary>
        /// This is the same spanning-only form, with an explicit encryption method.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip)
        {
            Zip(zipFileName, encryptionPassword, encryptionMethod, replaceExistingFiles, recursive, preservePaths, 0, SplitNameFormat.None, diskRequiredCallback, userParams, filesToZip);
        }

        /// <summary>
        /// This is the shared worker for the split and spanning overloads; being internal, it is
        /// reached from outside the assembly only through the public overloads.
        /// </summary>
        internal static void Zip(string zipFileName, string encryptionPassword, EncryptionMethod encryptionMethod, bool replaceExistingFiles, bool recursive, bool preservePaths, long splitSize, SplitNameFormat splitNameFormat, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip)
        {
            try
            {
                if (zipFileName == null)
                    throw new ArgumentNullException("zipFileName");
                if (encryptionPassword == null)
                    throw new ArgumentNullException("encryptionPassword");
                if (!Enum.IsDefined(typeof(EncryptionMethod), encryptionMethod))
                    throw new ArgumentException("Unknown encryption method.");
                if (filesToZip == null)
                    throw new ArgumentNullException("filesToZip");
                // A positive split size needs a naming scheme, while a splitSize of 0 or less is
                // accepted with any format, None included.
                if (splitSize > 0 && splitNameFormat == SplitNameFormat.None)
                    throw new ArgumentException("The splitNameFormat cannot be None if splitSize is greater than 0.", "splitNameFormat");

                // The proxy is always created and handed to the archive, but it gets a
                // DiskRequired handler only when a callback is given. userData then holds the
                // callback and userParams in the order OnDiskRequired reads them.
                ZipEvents eventProxy = new ZipEvents();
                object[] userData = null;
                if (diskRequiredCallback != null)
                {
                    eventProxy.DiskRequired += new DiskRequiredEventHandler(OnDiskRequired);
                    userData = new object[] { diskRequiredCallback, userParams };
                }

                DiskFile archiveFile = new DiskFile(zipFileName);

                ZipArchive archiveReader = new ZipArchive(eventProxy, userData, archiveFile);
                // An existing archive that reports more than one disk is rejected right after
                // opening, before any update begins.
                if (archiveReader.DiskNumber > 1)
                    throw new NotSupportedException("QuickZip does not support updating spanned or split zip files.");

                // Spanning is enabled exactly when a callback exists to answer disk requests.
                archiveReader.AllowSpanning = (diskRequiredCallback != null);
                archiveReader.DefaultEncryptionPassword = encryptionPassword;
                archiveReader.DefaultEncryptionMethod = encryptionMethod;
                archiveReader.DefaultEncryptionStrength = 256;

                archiveReader.BeginUpdate();

                // The split settings are assigned only after BeginUpdate has opened the session.
                archiveReader.SplitNameFormat = splitNameFormat;
                archiveReader.SplitSize = splitSize;

                // This is the same self-exclusion filter as in the event-less Zip overload.
                FullNameFilter archiveFilter = new FullNameFilter(archiveFile.FullName);
                NotFilter notArchiveFilter = new NotFilter(archiveFilter);

                try
                {
                    // Item parsing and copying match the event-less overload step for step.
                    foreach (string sourceItem in filesToZip)
                    {
                        bool noPath = false;
                        string sourcePath = Path.GetDirectoryName(sourceItem);
                        string sourceMask = Path.GetFileName(sourceItem);

                        if (sourcePath == null || sourcePath == String.Empty)
                        {
                            noPath = true;
                            sourcePath = ".";
                        }
                        if (sourceMask == null || sourceMask == String.Empty)
                            sourceMask = "*";

                        string sourceFolderPath = Path.GetFullPath(sourcePath);
                        DiskFolder sourceFolder = new DiskFolder(sourceFolderPath);
                        if (!sourceFolder.Exists)
                            throw new ArgumentException("The source folder does not exist: " + sourceFolderPath, "filesToZip");

                        if (preservePaths)
                        {
                            // Note: The relative path the the folder, minus the drive specifier is used to string
                            // the zip file so that the folder structure is reproduced without specifying any top
                            // folder on the target of Unzip.

                            // GetFullPath on an empty string returns the current working directory. We need to
                            // ensure that we don't add the current working directory if no path was specified
                            // as part of the full file name.
                            string entryDirectoryRelative;
                            AbstractFolder entryDirectory;

                            if (noPath)
                                entryDirectoryRelative = String.Empty;
                            else
                            {
                                int firstColon = sourcePath.IndexOf(':');
                                entryDirectoryRelative = (firstColon == -1 ? sourcePath : sourcePath.Substring(firstColon + 1));
                            }
                            entryDirectory = (entryDirectoryRelative == String.Empty ? archiveReader : archiveReader.GetFolder(entryDirectoryRelative));

                            sourceFolder.CopyFilesTo(entryDirectory, recursive, replaceExistingFiles, sourceMask, notArchiveFilter);
                        }
                        else
                        {
                            AbstractFile[] filesToUpdate = sourceFolder.GetFiles(recursive, sourceMask, notArchiveFilter);
                            foreach (AbstractFile fileToUpdate in filesToUpdate)
                                fileToUpdate.CopyTo(archiveReader, replaceExistingFiles);
                        }
                    }
                }
                finally
                {
                    // EndUpdate gets the same proxy and userData, so disk requests raised while
                    // the archive is written also go through OnDiskRequired.
                    archiveReader.EndUpdate(eventProxy, userData);
                }
            }
            catch (FileSystemException ex)
            {
                throw new QuickZipException("An error occurred while adding files to the zip file.", ex);
            }
        }

        /// <summary>
        /// This self-extracting form takes no disk callback.
        /// </summary>
        public static void Zip(string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, XceedSfxPrefix sfx, params string[] filesToZip)
        {
            Zip(zipFileName, encryptionPassword, replaceExistingFiles, recursive, preservePaths, sfx, null, null, filesToZip);
        }

        public static void Zip(string zipFileName, string encryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, XceedSfxPrefix sfx, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToZip)
        {
            // This self-extracting variant sets only the default password, leaving the encryption
            // method and strength as ZipArchive sets them, and it does not read DiskNumber.
            try
            {
                if (zipFileName == null)
                    throw new ArgumentNullException("zipFileName");
                if (encryptionPassword == null)
                    throw new ArgumentNullException("encryptionPassword");
                // The prefix is required, and a null prefix fails before the archive is opened.
                if (sfx == null)
                    throw new ArgumentNullException("sfx");
                if (filesToZip == null)
                    throw new ArgumentNullException("filesToZip");

                ZipEvents eventProxy = new ZipEvents();
                object[] userData = null;
                if (diskRequiredCallback != null)
                {
                    eventProxy.DiskRequired += new DiskRequiredEventHandler(OnDiskRequired);
                    userData = new object[] { diskRequiredCallback, userParams };
                }

                DiskFile archiveFile = new DiskFile(zipFileName);

                ZipArchive archiveReader = new ZipArchive(eventProxy, userData, archiveFile);
                // As in the split worker, spanning is turned on only when a callback is present.
                archiveReader.AllowSpanning = (diskRequiredCallback != null);
                archiveReader.DefaultEncryptionPassword = encryptionPassword;

                archiveReader.BeginUpdate();

                // The prefix is assigned after BeginUpdate, like the split settings in the worker.
                archiveReader.SfxPrefix = sfx;

                FullNameFilter archiveFilter = new FullNameFilter(archiveFile.FullName);
                NotFilter notArchiveFilter = new NotFilter(archiveFilter);

                try
                {
                    // Items are handled as in the other Zip overloads, with the same
                    // self-exclusion filter.
                    foreach (string sourceItem in filesToZip)
                    {
                        bool noPath = false;
                        string sourcePath = Path.GetDirectoryName(sourceItem);
                        string sourceMask = Path.GetFileName(sourceItem);

                        if (sourcePath == null || sourcePath == String.Empty)
                        {
                            noPath = true;
                            sourcePath = ".";
                        }
                        if (sourceMask == null || sourceMask == String.Empty)
                            sourceMask = "*";

                        string sourceFolderPath = Path.GetFullPath(sourcePath);
                        DiskFolder sourceFolder = new DiskFolder(sourceFolderPath);
                        if (!sourceFolder.Exists)
                            throw new ArgumentException("The source folder does not exist: " + sourceFolderPath, "filesToZip");

                        if (preservePaths)
                        {
                            // Note: The relative path the the folder, minus the drive specifier is used to string
                            // the zip file so that the folder structure is reproduced without specifying any top
                            // folder on the target of Unzip.

                            // GetFullPath on an empty string returns the current working directory. We need to
                            // ensure that we don't add the current working directory if no path was specified
                            // as part of the full file name.
                            string entryDirectoryRelative;
                            AbstractFolder entryDirectory;

                            if (noPath)
                                entryDirectoryRelative = String.Empty;
                            else
                            {
                                int firstColon = sourcePath.IndexOf(':');
                                entryDirectoryRelative = (firstColon == -1 ? sourcePath : sourcePath.Substring(firstColon + 1));
                            }
                            entryDirectory = (entryDirectoryRelative == String.Empty ? archiveReader : archiveReader.GetFolder(entryDirectoryRelative));

                            sourceFolder.CopyFilesTo(entryDirectory, recursive, replaceExistingFiles, sourceMask, notArchiveFilter);
                        }
                        else
                        {
                            AbstractFile[] filesToUpdate = sourceFolder.GetFiles(recursive, sourceMask, notArchiveFilter);
                            foreach (AbstractFile fileToUpdate in filesToUpdate)
                                fileToUpdate.CopyTo(archiveReader, replaceExistingFiles);
                        }
                    }
                }
                finally
                {
                    // EndUpdate again receives the proxy and userData so that disk requests reach
                    // the callback.
                    archiveReader.EndUpdate(eventProxy, userData);
                }
            }
            catch (FileSystemException ex)
            {
                throw new QuickZipException("An error occurred while adding files to the zip file.", ex);
            }
        }

        //
        // Unzip
        //

        public static void Unzip(string zipFileName, string destinationFolder, params string[] filesToUnzip)
        {
            // This extracts with no password, and with replacing, recursion and paths all enabled.
            Unzip(zipFileName, destinationFolder, String.Empty, true, true, true, null, null, filesToUnzip);
        }

        public static void Unzip(string zipFileName, string destinationFolder, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToUnzip)
        {
            // This form uses no password and no disk callback.
            Unzip(zipFileName, destinationFolder, String.Empty, replaceExistingFiles, recursive, preservePaths, null, null, filesToUnzip);
        }

        public static void Unzip(string zipFileName, string destinationFolder, string decryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToUnzip)
        {
            // This form takes a password but no disk callback.
            Unzip(zipFileName, destinationFolder, decryptionPassword, replaceExistingFiles, recursive, preservePaths, null, null, filesToUnzip);
        }

        public static void Unzip(string zipFileName, string destinationFolder, string decryptionPassword, bool replaceExistingFiles, bool recursive, bool preservePaths, DiskRequiredCallback diskRequiredCallback, object userParams, params string[] filesToUnzip)
        {
            // Here, item paths name folders inside the archive rather than on disk.
            try
            {
                if (zipFileName == null)
                    throw new ArgumentNullException("zipFileName");
                if (decryptionPassword == null)
                    throw new ArgumentNullException("decryptionPassword");
                // An empty array is rejected with the same ArgumentNullException as null, so at
                // least one item is needed; "*" selects every file under the archive root.
                if (filesToUnzip == null || filesToUnzip.Length == 0)
                    throw new ArgumentNullException("filesToUnzip");

                DiskFile archiveFile = new DiskFile(zipFileName);
                if (!archiveFile.Exists)
                    throw new ArgumentException("The zip file must exist.", "zipFileName");

                ZipEvents eventProxy = new ZipEvents();
                object[] userData = null;
                if (diskRequiredCallback != null)
                {
                    eventProxy.DiskRequired += new DiskRequiredEventHandler(OnDiskRequired);
                    userData = new object[] { diskRequiredCallback, userParams };
                }

                ZipArchive archiveReader = new ZipArchive(eventProxy, userData, archiveFile);
                // The password applies to every entry read through this archive object.
                archiveReader.DefaultDecryptionPassword = decryptionPassword;

                // The destination is not checked here; each copy below receives it as the target
                // folder.
                DiskFolder targetFolder = new DiskFolder(destinationFolder);
                foreach (string sourceItem in filesToUnzip)
                {
                    string sourcePath = Path.GetDirectoryName(sourceItem);
                    string sourceMask = Path.GetFileName(sourceItem);

                    // Archive paths are rooted at "/", so an item with no folder, such as "*.txt",
                    // searches the archive root.
                    if (sourcePath == null || sourcePath == String.Empty)
                        sourcePath = "/";
                    // A trailing slash is appended when missing, so "docs" becomes "docs/", and a
                    // path already ending in either separator character is left alone.
                    if (!(sourcePath.EndsWith(Path.DirectorySeparatorChar.ToString()) || sourcePath.EndsWith(Path.AltDirectorySeparatorChar.ToString())))
                        sourcePath = sourcePath + "/";
                    if (sourceMask == null || sourceMask == String.Empty)
                        sourceMask = "*";

                    AbstractFolder sourceFolder = archiveReader.GetFolder(sourcePath);
                    // A missing archive folder stops extraction, and files already written for
                    // earlier items stay on disk.
                    if (!sourceFolder.Exists)
                        throw new ArgumentException("The source folder does not exist in the zip file: " + sourcePath, "filesToUnzip");

                    // The proxy and userData go with each copy, so disk requests during extraction
                    // reach OnDiskRequired.
                    if (preservePaths)
                        sourceFolder.CopyFilesTo(eventProxy, userData, targetFolder, recursive, replaceExistingFiles, sourceMask);
                    else
                    {
                        // In flattened extraction, each matching file from any depth, when
                        // recursive, is copied straight into targetFolder.
                        AbstractFile[] filesToUpdate = sourceFolder.GetFiles(recursive, sourceMask);
                        foreach (AbstractFile fileToUpdate in filesToUpdate)
                            fileToUpdate.CopyTo(eventProxy, userData, targetFolder, replaceExistingFiles);
                    }
                }
            }
            catch (FileSystemException ex)
            {
                // Argument errors above are not wrapped, because only FileSystemException is
                // caught.
                throw new QuickZipException("An error occurred while extracting files from the zip file.", ex);
            }
        }

        //
        // Remove
        //

        public static void Remove(string zipFileName, params string[] filesToRemove)
        {
            // This is recursive by default, so masks also match files in subfolders of the named
            // folder.
            Remove(zipFileName, true, filesToRemove);
        }

        public static void Remove(string zipFileName, bool recursive, params string[] filesToRemove)
        {
            // All deletions happen in one update session, and this path takes no disk callback.
            try
            {
                if (zipFileName == null)
                    throw new ArgumentNullException("zipFileName");
                if (filesToRemove == null || filesToRemove.Length == 0)
                    throw new ArgumentNullException("filesToRemove");

                DiskFile archiveFile = new DiskFile(zipFileName);
                if (!archiveFile.Exists)
                    throw new ArgumentException("The zip file must exist.", "zipFileName");

                ZipArchive archiveReader = new ZipArchive(archiveFile);
                // Multi-disk archives are rejected before the update opens.
                if (archiveReader.DiskNumber > 1)
                    throw new NotSupportedException("QuickZip does not support removing files from a spanned or split zip file.");

                archiveReader.BeginUpdate();
                try
                {
                    foreach (string sourceItem in filesToRemove)
                    {
                        string sourcePath = Path.GetDirectoryName(sourceItem);
                        string sourceMask = Path.GetFileName(sourceItem);

                        // Folder and mask parsing matches Unzip: no folder means the archive root,
                        // and a trailing slash is ensured.
                        if (sourcePath == null || sourcePath == String.Empty)
                            sourcePath = "/";
                        if (!(sourcePath.EndsWith(Path.DirectorySeparatorChar.ToString()) || sourcePath.EndsWith(Path.AltDirectorySeparatorChar.ToString())))
                            sourcePath = sourcePath + "/";
                        if (sourceMask == null || sourceMask == String.Empty)
                            sourceMask = "*";

                        AbstractFolder sourceFolder = archiveReader.GetFolder(sourcePath);
                        if (!sourceFolder.Exists)
                            throw new ArgumentException("The folder does not exist in the zip file: " + sourcePath, "filesToRemove");

                        // The array is fixed before any Delete runs, so removing entries does not
                        // change the list being walked.
                        AbstractFile[] filesToDelete = sourceFolder.GetFiles(recursive, sourceMask);
                        foreach (AbstractFile fileToDelete in filesToDelete)
                        {
                            try
                            {
                                fileToDelete.Delete();
                            }
                            catch (ItemDoesNotExistException)
                            {
                                // Note: When deleting empty folders, we can get this exception
                                // because the files within the folder are already deleted.
                            }
                        }
                    }
                }
                finally
                {
                    // This closes the session even after a missing folder or a delete that fails
                    // with any exception other than ItemDoesNotExistException.
                    archiveReader.EndUpdate();
                }
            }
            catch (FileSystemException ex)
            {
                throw new QuickZipException("An error occurred while removing files from the zip file.", ex);
            }
        }

        //
        // Helper
        //

        private static void OnDiskRequired(object sender, DiskRequiredEventArgs e)
        {
            // Disk requests raised while deleting keep whatever action the archive set.
            if (e.Reason != DiskRequiredReason.Deleting)
            {
                // The callback is consulted only when the pending action is Cancel or the archive
                // is being updated, and any other request keeps its current action.
                if (e.Action == DiskRequiredAction.Cancel || e.Reason == DiskRequiredReason.Updating)
                {
                    // UserData is the array built by the caller, with the callback at index 0 and
                    // the caller's object at index 1; it is non-null here because the handler is
                    // only attached alongside it.
                    object[] userData = (object[])e.UserData;
                    DiskRequiredCallback callback = (DiskRequiredCallback)userData[0];
                    object callbackUserData = userData[1];
                    // The callback receives the zip file's full name and the requested disk
                    // number; true sets Continue and false sets Cancel.
                    e.Action = (callback(e.ZipFile.FullName, e.DiskNumber, callbackUserData) ? DiskRequiredAction.Continue : DiskRequiredAction.Cancel);
                }
            }
        }
    }
}
