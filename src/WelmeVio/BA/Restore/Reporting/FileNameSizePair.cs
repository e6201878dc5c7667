/*
 * Serializable pair of a file name and an unsigned 64-bit size; both are set once by the
 * constructor and can only be read afterwards.
 */
using System;
namespace WelmeVio.BA.Restore.Reporting
{
    [Serializable ()]
    public class FileNameSizePair
    {
        string fileName;
        public string FileName
        {
            get { return fileName; }
        }
        ulong size;
        public ulong Size
        {
            get { return size; }
        }
        public FileNameSizePair(string fileName, ulong size)
        {
            this.fileName = fileName;
            this.size = size;
        }
    }
}
