using System;
using System.IO;

namespace WelmeVio.IO
{
    /// <summary>
    /// An open file in the form of a CreateFile call: Create opens (or makes) the file with the
    /// given access, sharing and disposition and says whether it succeeded; the open file is then
    /// read through ToFileStream and released with Close.
    /// </summary>
    public class FileHandle
    {
        private FileStream stream;

        public bool Create(string fileName, EFileAccess access, EFileShare share, ECreationDisposition disposition, EFileAttributes attributes)
        {
            Close();
            FileAccess fileAccess = 0;
            if ((access & (EFileAccess.GenericRead | EFileAccess.GenericAll)) != 0)
                fileAccess |= FileAccess.Read;
            if ((access & (EFileAccess.GenericWrite | EFileAccess.GenericAll)) != 0)
                fileAccess |= FileAccess.Write;
            if (fileAccess == 0)
                fileAccess = FileAccess.Read;

            FileMode mode;
            switch (disposition)
            {
                case ECreationDisposition.New: mode = FileMode.CreateNew; break;
                case ECreationDisposition.CreateAlways: mode = FileMode.Create; break;
                case ECreationDisposition.OpenAlways: mode = FileMode.OpenOrCreate; break;
                case ECreationDisposition.TruncateExisting: mode = FileMode.Truncate; break;
                default: mode = FileMode.Open; break;
            }

            bool existed = File.Exists(fileName);
            try
            {
                stream = new FileStream(fileName, mode, fileAccess, (FileShare)share);
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (ArgumentException) { return false; }
            catch (NotSupportedException) { return false; }

            // As with CreateFile, the attributes are given to a file only when it is made.
            if (!existed && (attributes & ~EFileAttributes.Normal) != 0)
            {
                try { File.SetAttributes(fileName, (FileAttributes)attributes); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return true;
        }

        public FileStream ToFileStream()
        {
            if (stream == null)
                throw new InvalidOperationException("The file handle is not open.");
            FileStream result = stream;
            stream = null;
            return result;
        }

        public void Close()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
