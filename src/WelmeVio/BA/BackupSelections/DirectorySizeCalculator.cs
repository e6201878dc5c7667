using System;
using System.IO;
using System.Threading;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Adds up the sizes of the files under a directory; CurrentTotal may be read from another
    /// thread while DirSize runs, and Abort stops the walk.
    /// </summary>
    public class DirectorySizeCalculator
    {
        private readonly DirectoryInfo directory;
        private long currentTotal;
        private volatile bool aborted;

        public DirectorySizeCalculator(DirectoryInfo directory)
        {
            this.directory = directory;
        }

        public long CurrentTotal
        {
            get { return Interlocked.Read(ref currentTotal); }
        }

        public void Abort()
        {
            aborted = true;
        }

        public long DirSize()
        {
            Interlocked.Exchange(ref currentTotal, 0);
            AddDirectory(directory);
            return CurrentTotal;
        }

        private void AddDirectory(DirectoryInfo dir)
        {
            if (aborted)
                return;
            FileInfo[] files;
            DirectoryInfo[] subDirs;
            try
            {
                files = dir.GetFiles();
                subDirs = dir.GetDirectories();
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (IOException)
            {
                return;
            }
            foreach (FileInfo file in files)
            {
                if (aborted)
                    return;
                Interlocked.Add(ref currentTotal, file.Length);
            }
            foreach (DirectoryInfo subDir in subDirs)
            {
                // Junctions and symbolic links are not followed, so no folder is counted twice.
                if ((subDir.Attributes & FileAttributes.ReparsePoint) == 0)
                    AddDirectory(subDir);
            }
        }
    }
}
