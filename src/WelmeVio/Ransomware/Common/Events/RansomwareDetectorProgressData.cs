/*
 * Holds the latest file being processed and its position in the file count, behind one lock. Every
 * progress event shares one instance by reference, so readers see the current values rather than a
 * copy.
 */
using System;

namespace WelmeVio.Ransomware.Common.Events
{
    [Serializable]
    public class RansomwareDetectorProgressData
    {
        private readonly object syncLock = new object();
        private string fileProcessed = string.Empty;
        private int fileNumber = 0;
        private int totalFiles = 0;

        public string FileProcessed { get { lock (this.syncLock) { return this.fileProcessed; } } }
        public int FileNumber { get { lock (this.syncLock) { return this.fileNumber; } } }
        public int TotalFiles { get { lock (this.syncLock) { return this.totalFiles; } } }

        public void Set(string file, int? fileNumber, int? totalFiles)
        {
            lock (this.syncLock)
            {
                // Nulls are normalized here: a null file becomes an empty string and null counts
                // become 0, so the getters never return null.
                this.fileProcessed = file ?? string.Empty;
                this.fileNumber = fileNumber == null ? 0 : (int)fileNumber;
                this.totalFiles = totalFiles == null ? 0 : (int)totalFiles;
            }
        }
    }
}
