/*
 * Estimates how many bytes a backup will read from the user's file selections plus files that VSS
 * components will add, either on a BackgroundWorker or on the calling thread. GetSize merges these
 * into one FileSelections and walks each include through the recursive GetSize(path, selections),
 * which asks for a state per path: whole items are measured by GetStateTwoSize, partly excluded
 * folders are descended, and under a checked root the excluded parts found by GetNegativeSize are
 * subtracted. Running totals flow through SizeCurrent, which raises SizeCurrentUpdated; the end
 * result goes to Finished, and abortFlag is shared by all of them so Abort can stop the walk.
 */
#region using(s)

using System;
using System.IO;
using System.Timers;
using System.Collections.Generic;
using System.ComponentModel;

using WelmeVio.IO;
using WelmeVio.VSSInterop;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Replicator.Privileges;

#endregion

namespace WelmeVio.BA.BackupSelections
{
    #region class(es)

    /// <summary>
    /// calculates the size that will be backed up by the passed FileSelections.
    /// 
    /// with positive selectionts, it builds its statistics by descending every included directory that may have
    /// excluded items in it (incomplete directories). for the directories that are included and have no excluded
    /// items, it uses heuristics to determine their size, which is much faster than reading sizes of all files.   
    /// </summary>
    [Serializable]
    public class FileSelectionSizeCalculator
    {
        #region constructors

        public FileSelectionSizeCalculator(FileSelections fileSelections, VssSelections vssSelections, WriterMetadataCollection wmc)
        {
            this.fileSelections = fileSelections;
            _vssSelections = vssSelections;
            _wmc = wmc;
        }

        #endregion

        #region methods

        /// <summary>
        /// Every set, including the increments made during the walk, raises SizeCurrentUpdated, so
        /// handlers can run on the worker thread or the progress timer's thread.
        /// </summary>
        public long SizeCurrent
        {
            get { return size; }

            set
            {
                size = value;
                OnSizeCurrentUpdated(value);
            }
        }

        /// <summary>
        /// Runs GetSize on a new BackgroundWorker with the backup privilege enabled; Finished is
        /// raised from RunWorkerCompleted.
        /// </summary>
        public void GetSizeAsync()
        {
            bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler(bg_DoWork);
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Blocks until the walk ends; Finished then receives the size field, which is -1 after an
        /// abort.
        /// </summary>
        public void GetSizeInSync()
        {
            GetSize();
            OnFinished(size);
        }

        /// <summary>
        /// interrupts the calculation process in the synchronous version of the operation.
        /// </summary>
        public void Abort()
        {
            // Only sets a flag; the walk's loops and the directory-size timer poll it, so the stop
            // takes effect at the next item or timer tick.
            this.abortFlag = true;
        }

        private long GetSize()
        {
            long size_temp = 0;

            // With no VSS selections or no writer metadata, only the user's own selections are
            // measured.
            List<string> stateTwoFiles = _vssSelections == null || _wmc == null ? new List<string>() : _vssSelections.GetAllIncludedFiles(_wmc); // that will be backed up by VSS components
            FileSelections stateTwoFileSelections = new FileSelections();
            foreach (string stateTwoFile in stateTwoFiles)
            {
                WelmeVio.BA.IO.DirectoryPicker.DPTreeView.PathInfo path = new IO.DirectoryPicker.DPTreeView.PathInfo(stateTwoFile, false);
                // VSS files the user has already checked are skipped, so they are not counted
                // twice.
                if (!fileSelections.IsChecked(path))
                {
                    // add them to the file selections with a state of two and that they are additional
                    FileSelection stateTwoFileSelection = new FileSelection(path, true, false);
                    stateTwoFileSelections.AddSelection(stateTwoFileSelection);
                }
            }

            // The combined set is what the recursive walk queries for states, so it sees the VSS
            // additions and the user's own includes and excludes together.
            foreach (FileSelection fileSelection in this.fileSelections.Selections) // ADD the other file selections
            {
                stateTwoFileSelections.AddSelection(fileSelection);
            }

            foreach (FileSelection sel in stateTwoFileSelections)
            {
                if (abortFlag) // check for abort
                {
                    // The flag is cleared so a later run starts fresh, and -1 marks the result as
                    // aborted for SizeCurrentUpdated listeners and for Finished.
                    abortFlag = false;
                    SizeCurrent = -1;
                    return -1;
                }
                if (sel.IsInclude)
                {
                    size_temp += this.GetSize(sel.Path, stateTwoFileSelections);
                }
            }
            // Replaces the running progress value with the summed total, raising
            // SizeCurrentUpdated once more with the final figure.
            return this.SizeCurrent = size_temp;
        }

        /// <summary>
        /// Returns the bytes under path that the user's selections leave out: state 0 is measured
        /// whole, state 2 contributes nothing, and state 1 is descended. Only fileSelections is
        /// consulted here, not the merged VSS set.
        /// </summary>
        private long GetNegativeSize(string path)
        {
            int state = this.fileSelections.GetState(path);
            switch (state)
            {
                case 0:
                    return GetStateTwoSize(path, false);
                case 2:
                    return 0;
                case 1:
                    {
                        DirectoryInfo dir = new DirectoryInfo(path);
                        long size_temp = 0;
                        foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
                        {
                            if (abortFlag)
                            {
                                return size_temp;
                            }
                            size_temp += GetNegativeSize(fsi.FullName);

                        }
                        return size_temp;
                    }
                default:
                    throw new ApplicationException("unknown state in FileSelectionSizeCalculator.GetNegativeSize(String path): " + state);
            }
        }

        /// <summary>
        /// State 0 adds nothing, state 2 is measured whole and added to SizeCurrent at once, and
        /// state 1 is descended child by child; any other state throws.
        /// </summary>
        private long GetSize(string path, FileSelections selections)
        {
            int state = selections.GetState(path);
            switch (state)
            {
                case 0:
                    return 0;
                case 2:
                    long stateTwoSize = GetStateTwoSize(path, true);
                    this.SizeCurrent += stateTwoSize;
                    return stateTwoSize;
                case 1:
                    long size_temp = 0;
                    // A checked root in state 1 is sized as the drive's used space minus the bytes
                    // GetNegativeSize finds in its excluded items, instead of summing its included
                    // children.
                    if (WelmeVio.IO.PathHandler.isRoot(path) && selections.IsChecked(path))  // TRICK: when a root is included with state one, then we must simply take its size minus its free space.  we can't compare the size of exclusions and inclusions as they will overlap due to MFT behavior
                    {
                        DriveInfo drive = new DriveInfo(path);
                        DirectoryInfo rootDir = new DirectoryInfo(path);
                        long rootSize = drive.TotalSize - drive.TotalFreeSpace;
                        foreach (FileSystemInfo fsi in rootDir.GetFileSystemInfos())
                        {
                            if (abortFlag)
                            {
                                return size_temp;
                            }
                            long itemSize = GetNegativeSize(fsi.FullName);
                            size_temp += itemSize;
                            SizeCurrent += itemSize;
                        }
                        // Takes back the exclusion bytes added during the loop and adds the net
                        // size: with 100 GB used and 30 GB excluded, the loop added 30 and this
                        // adds 100 - 60 = 40, so SizeCurrent moves by 70, matching the return
                        // value.
                        SizeCurrent += rootSize - 2 * size_temp;
                        return rootSize - size_temp;
                    }
                    DirectoryInfo dir = new DirectoryInfo(path);
                    foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
                    {
                        if (abortFlag)
                        {
                            return size_temp;
                        }
                        long itemSize = GetSize(fsi.FullName, selections);
                        size_temp += itemSize;
                        SizeCurrent += itemSize;
                    }
                    return size_temp;
                default:
                    throw new ApplicationException("unknown state in FileSelectionSizeCalculator.GetSize(String path)" + state);
            }
        }

        /// <summary>
        /// A local drive root gives the drive's used space, and a failure reading it leaves 0.
        /// Otherwise a folder is measured by a DirectorySizeCalculator while a 2000 ms timer pushes
        /// its progress into SizeCurrent, a file gives its length, and a missing path or any
        /// exception gives 0.
        /// </summary>
        private long GetStateTwoSize(string path, bool isPositive)
        {
            long stateTwoSize = 0;
            this.stateTwoFolderProgressPositive = isPositive;
            if (WelmeVio.IO.PathHandler.isRoot(path) && !WelmeVio.IO.PathHandler.IsUNCPath(path))
            {
                try
                {
                    DriveInfo d = new DriveInfo(path);
                    stateTwoSize = d.TotalSize - d.TotalFreeSpace;
                }
                catch
                {
                    // do nothing...something bad must be happening with this PC's driver for this drive
                }
            }
            else
            {
                Timer t = new Timer(2000);
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(path);
                    if (dir.Exists)
                    {
                        stateTwoFolderCalculator = new DirectorySizeCalculator(dir);
                        t.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                        t.Start();
                        stateTwoSize = stateTwoFolderCalculator.DirSize();
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(path);
                        if (fi.Exists)
                        {
                            stateTwoSize = fi.Length;
                        }
                    }
                }
                catch
                {
                    stateTwoSize = 0;
                }
                finally
                {
                    t.Stop();
                    // Resets the delta baseline so the next folder's progress starts from zero.
                    this.stateTwoFolderProgress = 0;
                }
            }
            return stateTwoSize;
        }

        private void AddStateTwoFolderProgress()
        {
            // Adds only the growth since the last tick: totals of 10 MB and then 25 MB add 10 and
            // then 15.
            SizeCurrent += stateTwoFolderCalculator.CurrentTotal - this.stateTwoFolderProgress;
            stateTwoFolderProgress = stateTwoFolderCalculator.CurrentTotal;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AddStateTwoFolderProgress();
            if (abortFlag)
            {
                // DirSize blocks the walk while it runs, so an abort reaches the folder calculator
                // through this timer tick.
                stateTwoFolderCalculator.Abort();
            }
        }

        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // SeBackupPrivilege is held only while GetSize runs on the worker thread, so folders
            // the account could not otherwise list can still be measured.
            using (Privilege prv = new Privilege("SeBackupPrivilege"))
            {
                prv.Enable();
                GetSize();
            }
        }

        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the worker threw, Finished gets -1 instead of a partial size.
            OnFinished(e.Error != null ? -1 : size);
        }

        #endregion

        #region fields

        private bool abortFlag;
        private FileSelections fileSelections;
        // we need vss selections for this component as well
        private VssSelections _vssSelections;
        // we need this dictionary to define the relationship between filesselections and whether its earmarked for VSS
        private WriterMetadataCollection _wmc;

        private BackgroundWorker bg;
        private long size;

        /// <summary>
        /// The folder calculator in progress and how much of its total has already gone into
        /// SizeCurrent, both shared with the timer callback.
        /// </summary>
        private DirectorySizeCalculator stateTwoFolderCalculator;
        private long stateTwoFolderProgress;
        private bool stateTwoFolderProgressPositive = true;

        #endregion

        #region events

        public delegate void IntReturningEventHandler(long size);
        public event IntReturningEventHandler Finished;
        private void OnFinished(long size)
        {
            if (Finished != null)
            {
                Finished(size);
            }
        }

        public event IntReturningEventHandler SizeCurrentUpdated;
        private void OnSizeCurrentUpdated(long size)
        {
            if (SizeCurrentUpdated != null)
            {
                SizeCurrentUpdated(size);
            }
        }

        #endregion

        }

    #endregion class(es)

}
