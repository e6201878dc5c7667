/*
 * Copies the InstantBoot application from the installation folder into an InstantBoot subfolder of
 * a backup destination. The public copy method builds the file list and creates the folder, then
 * calls CopyFiles twice: once for required files, whose failure fails the whole copy, and once for
 * an optional config file, whose result is ignored. CopyFiles only overwrites a destination file
 * that is older than its source, so running it again on an up-to-date folder copies nothing.
 */
using WelmeVio.ErrorHandling;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeVio.BA.BackupEngines
{
    public static class InstantBootHelper
    {
        public const string InstantBootFolderName = "InstantBoot";

        /// <summary>
        /// For example, "D:\Backups" gives "D:\Backups\InstantBoot".
        /// </summary>
        public static string GetInstantBootFolder(string backupRootDirectory)
        {
            var instantBootFolder = Path.Combine(backupRootDirectory, InstantBootFolderName);
            return instantBootFolder;
        }

        /// <summary>
        /// Returns true only when every required file was copied or was already up to date. Any
        /// unexpected exception is logged as critical and turned into false.
        /// </summary>
        public static bool CopyInstantBootApplicationToDestination(string backupRootDirectory)
        {
            var exeFiles = new List<string> { "vm-instant-boot.exe", "vm-instant-boot.exe.config", "VMInstantBootUI.exe", "VMInstantBootUI.exe.config" };
            var configFiles = new List<string> { "WelmeVio.Core.dll.config" };
            try
            {
                var sourceFolder = BasicPreferences.GetInstance().InstallationPath;

                // Add the dlls
                var dlls = Directory.GetFiles(sourceFolder, "*.dll", SearchOption.TopDirectoryOnly).Select(file => Path.GetFileName(file)).ToArray();
                exeFiles.AddRange(dlls);

                var instantBootFolder = GetInstantBootFolder(backupRootDirectory);
                DirectoryEx.CreateDirectoryWithRetry(instantBootFolder);

                // Required files go first. If any of them fails, the method returns before the
                // optional config file is attempted.
                if (!CopyFiles(sourceFolder, instantBootFolder, exeFiles, false))
                {
                    return false;
                }

                // The config file is optional: if it is missing the copy still succeeds, and a
                // failed copy is only logged as a warning inside CopyFiles.
                CopyFiles(sourceFolder, instantBootFolder, configFiles, true);

                return true;
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Critical, "CopyInstantBootApplicationToDestination", string.Empty, "Unexpected error copying InstantBoot application to destination", e);
                return false;
            }
        }
        

        /// <summary>
        /// Works through every name even after one fails, so a single pass attempts all files; the
        /// return value is false if any file failed.
        /// </summary>
        private static bool CopyFiles(string sourceDirectory, string destinationDirectory, IList<string> filesToCopy, bool optional)
        {
            bool isSuccess = true;
            foreach (var fileToCopy in filesToCopy)
            {
                var sourceFile = Path.Combine(sourceDirectory, fileToCopy);
                var destFile = Path.Combine(destinationDirectory, fileToCopy);
                try
                {
                    if (File.Exists(sourceFile))
                    {
                        // Copying is the default, so a missing destination file, or a failure to
                        // read either timestamp, leads to a copy.
                        bool shouldCopy = true;
                        try
                        {
                            if (File.Exists(destFile))
                            {
                                var sourceLastWriteTime = File.GetLastWriteTime(sourceFile);
                                var destLastWriteTime = File.GetLastWriteTime(destFile);
                                // For example, a source written at 10:05 and a destination at
                                // 10:00 give a positive comparison, so the file is copied; equal
                                // times skip the copy.
                                shouldCopy = sourceLastWriteTime.CompareTo(destLastWriteTime) > 0;
                            }
                        }
                        catch (Exception e)
                        {
                            e.LogError(string.Format("Unable to get modified time for {0}", fileToCopy), ErrorLevel.Warning);
                        }

                        if (shouldCopy)
                        {
                            // Tries the overwrite four times a second apart, for example while the
                            // destination file is briefly locked; a final failure is caught below
                            // and marks the copy unsuccessful.
                            Retry.Do(() => { FileRoutines.UnSafeFileOverwriteWithStreams(sourceFile, destFile); }, null, TimeSpan.FromSeconds(1), 4);
                        }
                    } else
                    {
                        // A missing optional source file is skipped without logging, while a
                        // missing required one marks the result as failed.
                        if (!optional)
                        {
                            isSuccess = false;
                            EventLog.LogError(ErrorLevel.Critical, "CopyFiles", string.Empty, string.Format("Unable to copy {0}", fileToCopy));
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on this file is logged and recorded, and the loop moves on to the
                    // next file.
                    isSuccess = false;
                    e.LogError(string.Format("Unable to copy {0}", fileToCopy), ErrorLevel.Warning);
                }
            }

            return isSuccess;
        }
    }
}
