/*
 * Copies open files into an OpenFiles folder under a working directory, keeping each source path's
 * shape below it, and reports which copies worked. CopyFiles walks the list, and CopyFile maps
 * each name through GetWorkingLocationForOpenFile and updates the counters and lists. The report
 * gets one entry per file, and the counters, lists and report all accumulate across calls on the
 * same instance.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.IO;
using WelmeVio.Logging;
using Microsoft.Win32;
using WelmeVio.Core;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.OpenFileManagers
{
    [Serializable]
    public class BasicFileCopyManager
    {
        int numFilesCopied;
        int numFilesLocked;
        private String workingDirectory = String.Empty;
        private ArrayList filesCopied;
        private ArrayList filesLocked;
        private OpenFileCopySection report;

        public BasicFileCopyManager(String openFileWorkingDirectory)
        {
            // Trailing backslashes are removed, for example "D:\Work\\" becomes "D:\Work".
            // Creation failures are ignored here because CopyFile creates each target directory
            // itself.
            workingDirectory = openFileWorkingDirectory.TrimEnd(@"\".ToCharArray());
            try
            {
                DirectoryEx.CreateDirectoryWithRetry(OpenFilesFolder);
            }
            catch
            {
            }

            this.report = new OpenFileCopySection();

            numFilesCopied = 0;
            numFilesLocked = 0;
            filesCopied = new ArrayList();
            filesLocked = new ArrayList();
        }

        #region accessors
        public int NumFilesCopied
        {
            get { return numFilesCopied; }
        }
        public int NumFilesLocked
        {
            get { return numFilesLocked; }
        }
        public System.Collections.ICollection FilesCopied
        {
            // Returns a new String array on each read, so callers cannot change the internal list
            // through it.
            get { return filesCopied.ToArray(typeof(String)); }
        }
        public System.Collections.ICollection FilesLocked
        {
            get { return filesLocked.ToArray(typeof(String)); }
        }
        public String WorkingDirectory
        {
            get { return workingDirectory; }
        }
        public OpenFileCopySection Report
        {
            get
            {
                return report;
            }
        }
        #endregion

        public String OpenFilesFolder
        {
            get { return Path.Combine(workingDirectory, "OpenFiles"); }
        }

        private bool CopyFile(String filename)
        {
            bool success;
            String newFilename = GetWorkingLocationForOpenFile(filename);

            try
            {
                DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(newFilename));
                directory.Create();
                // Overwrites any copy already at the target; any exception counts the file as
                // locked and is logged.
                File.Copy(filename, newFilename, true);
                success = true;
                numFilesCopied++;
                filesCopied.Add(filename);
            }
            catch (Exception ex)
            {
                EventLog.UnsavedLog(ex.ToString());
                success = false;
                numFilesLocked++;
                filesLocked.Add(filename);
            }

            return success;
        }

        private String GetWorkingLocationForOpenFile(String filename)
        {
            String newFilename;

            // Needs at least two characters. A drive path such as "C:\Data\a.txt" drops the colon
            // and becomes "C\Data\a.txt" under OpenFilesFolder. Any other path loses its first two
            // characters, for example "\\host\share\a.txt" becomes "host\share\a.txt".
            if(filename.Substring(1, 1) == ":")
            {
                newFilename = filename.Substring(0, 1) + filename.Substring(2);
            }
            else
            {
                newFilename = filename.Substring(2);
            }

            newFilename = Path.Combine(OpenFilesFolder, newFilename);

            return newFilename;
        }

        /// <summary>
        /// Synchronized on the instance, so concurrent calls do not interleave counter, list and
        /// report updates. Any failed copy sets the status to MinorWarnings. The method returns
        /// true in every case, so callers read Report.Status for the outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool CopyFiles(ArrayList openFiles)
        {
            BackupReportStatus reportStatus = BackupReportStatus.Success;

            foreach (String file in openFiles)
            {
                if (CopyFile(file))
                {
                    report.AddSuccessful(file);
                }
                else
                {
                    report.AddUnsuccessful(file);
                    reportStatus = BackupReportStatus.MinorWarnings;
                }
            }

            report.Status = reportStatus;

            return true;
        }

        public void PurgeWorkingDirectory()
        {
            DirectoryInfo directory = new DirectoryInfo(OpenFilesFolder);
            // Recursive delete; DirectoryInfo.Delete throws if the folder does not exist.
            directory.Delete(true);
        }
    }
}
