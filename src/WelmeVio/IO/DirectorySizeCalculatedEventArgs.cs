using System;

namespace WelmeVio.IO
{
    /// <summary>
    /// Carries the directory and the size calculated for it.
    /// </summary>
    public class DirectorySizeCalculatedEventArgs : EventArgs
    {
        private string path;
        private long size;

        public DirectorySizeCalculatedEventArgs(string path, long size)
        {
            this.path = path;
            this.size = size;
        }

        public string Path
        {
            get { return path; }
        }

        public long Size
        {
            get { return size; }
        }
    }
}
