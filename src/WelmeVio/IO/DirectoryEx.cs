using System;
using System.IO;
using System.Threading;

namespace WelmeVio.IO
{
    /// <summary>
    /// Directory creation that rides out passing failures (a path briefly locked by a scanner or
    /// another writer) by trying again a few times.
    /// </summary>
    public static class DirectoryEx
    {
        const int Attempts = 5;
        static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Creates the directory and its parents; throws the last failure when every attempt failed.
        /// </summary>
        public static void CreateDirectoryWithRetry(string path)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.CreateDirectory(path);
                    return;
                }
                catch (IOException) when (attempt < Attempts)
                {
                }
                catch (UnauthorizedAccessException) when (attempt < Attempts)
                {
                }
                Thread.Sleep(RetryDelay);
            }
        }

        /// <summary>
        /// Creates the directory with every missing parent (as CreateDirectoryWithRetry does).
        /// </summary>
        public static void CreateEntireDirectory(string path)
        {
            CreateDirectoryWithRetry(path);
        }

        /// <summary>
        /// Creates the directory and its parents; false when it could not be made.
        /// </summary>
        public static bool CreateDirectoryWithRetryNoException(string path)
        {
            try
            {
                CreateDirectoryWithRetry(path);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
        }
    }
}
