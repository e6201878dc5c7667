using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WelmeVio.Logging
{
    /// <summary>
    /// Writes lines to a log file in a folder. When the file has grown past its maximum size it
    /// is rotated: "Name.log" becomes "Name.1.log", "Name.1.log" becomes "Name.2.log" and so on,
    /// and the oldest beyond the number of files kept is deleted.
    /// </summary>
    [Serializable]
    public class FileLoggingService
    {
        private readonly object fileLock = new object();
        private readonly string folder;
        private readonly string baseName;
        private readonly long maxSize;
        private readonly int filesKept;

        public FileLoggingService(string folder, string baseName, long maxSize, int filesKept)
        {
            this.folder = folder;
            this.baseName = baseName;
            this.maxSize = maxSize;
            this.filesKept = filesKept;
        }

        /// <summary>The file being written.</summary>
        public string CurrentFile
        {
            get { return Path.Combine(folder, baseName + ".log"); }
        }

        private string RotatedFile(int number)
        {
            return Path.Combine(folder, baseName + "." + number + ".log");
        }

        public void WriteLine(string line)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(CurrentFile, line + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>Rotates the file when it has grown past the maximum size.</summary>
        public void CheckRotate()
        {
            lock (fileLock)
            {
                FileInfo current = new FileInfo(CurrentFile);
                if (current.Exists && current.Length > maxSize)
                    Rotate();
            }
        }

        public void Rotate()
        {
            lock (fileLock)
            {
                if (!File.Exists(CurrentFile))
                    return;
                string oldest = RotatedFile(filesKept - 1);
                if (File.Exists(oldest))
                    File.Delete(oldest);
                for (int number = filesKept - 2; number >= 1; number--)
                {
                    if (File.Exists(RotatedFile(number)))
                        File.Move(RotatedFile(number), RotatedFile(number + 1));
                }
                if (filesKept > 1)
                    File.Move(CurrentFile, RotatedFile(1));
                else
                    File.Delete(CurrentFile);
            }
        }

        /// <summary>The log files that exist, newest first.</summary>
        public string[] GetLogFiles()
        {
            List<string> files = new List<string>();
            lock (fileLock)
            {
                if (File.Exists(CurrentFile))
                    files.Add(CurrentFile);
                for (int number = 1; number < filesKept; number++)
                {
                    if (File.Exists(RotatedFile(number)))
                        files.Add(RotatedFile(number));
                }
            }
            return files.ToArray();
        }

        /// <summary>The lines of a log file; empty when it does not exist.</summary>
        public string[] ReadLines(string file)
        {
            lock (fileLock)
            {
                return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8) : new string[0];
            }
        }

        public bool DeleteAll()
        {
            lock (fileLock)
            {
                foreach (string file in GetLogFiles())
                    File.Delete(file);
            }
            return true;
        }

        public DateTime GetLastUpdatedTime()
        {
            lock (fileLock)
            {
                return File.Exists(CurrentFile) ? File.GetLastWriteTimeUtc(CurrentFile) : DateTime.MinValue;
            }
        }
    }
}
