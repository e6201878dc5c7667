using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Restore;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.Restore.Reporting
{
    /// <summary>
    /// The list of the files a restore put back or failed to, written line by line to a temporary
    /// file while the restore runs; Finalise closes it and gives its path.
    /// </summary>
    public class RestoreFileList : IDisposable
    {
        readonly Path listPath;
        StreamWriter writer;

        public RestoreFileList()
        {
            listPath = Path.GetRandomTempFilePath("RL01");
            writer = new StreamWriter(listPath.LogicalPath);
        }

        public void AddSuccessfulFile(Path path)
        {
            writer.WriteLine(path.LogicalPath);
        }

        public void AddSuccessfulFiles(IEnumerable<Path> paths)
        {
            foreach (var path in paths)
                AddSuccessfulFile(path);
        }

        public void AddUnsuccessfulFile(Path path, RestoreError error)
        {
            writer.WriteLine("{0}\t{1}", path.LogicalPath, error == null ? string.Empty : error.Message);
        }

        public Path Finalise()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
            return listPath;
        }

        /// <summary>
        /// Closes the list and removes the temporary file.
        /// </summary>
        public void Dispose()
        {
            Finalise();
            if (File.Exists(listPath.LogicalPath))
                File.Delete(listPath.LogicalPath);
        }
    }
}
