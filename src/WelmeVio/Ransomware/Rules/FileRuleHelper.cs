using System;
using System.IO;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Facades.Logging;

namespace WelmeVio.Ransomware.Rules
{
    public static class FileRuleHelper
    {
        /// <summary>
        /// Gets the read stream for a file or returns null if unable to open.
        /// </summary>
        /// <param name="file">File to open.</param>
        /// <param name="loggingFacade">Optional logging facade.</param>
        /// <returns>A read stream for the passed file or null if unable to open.</returns>
        public static Stream GetStreamOrNull(this IFileInfoAdapter file, ILoggingFacade loggingFacade = null)
        {
            // The cached flag skips opening a file that already failed once, so each file is
            // attempted at most once per scan. Callers must handle null.
            if (file.IsUnableToOpen())
            {
                return null;
            }

            try
            {
                return File.Open(file.FullName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                loggingFacade?.Log($"Unexpected exception when open the file '{file.FullName}' - {ex}");

                // Marks the file so later rules skip it and the unable-to-open percentage counts
                // it.
                file.SetUnableToOpen(true);
                return null;
            }
        }
    }
}
