using System;
using System.Linq;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Core;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;

namespace WelmeVio.BA.BackupEngines.BackupVerification
{
  /// <summary>
  /// Helper methods for backup verification process.
  /// </summary>
  public static class BackupVerificationUtils
  {
    /// <summary>
    /// Populates <paramref name="fileSelections"/> with directory selections corresponding to <paramref name="backupCatalogue"/>.
    /// </summary>
    /// <param name="backupCatalogue"></param>
    /// <param name="passwordPrompter"></param>
    /// <param name="fileSelections"></param>
    public static void PopulateFileSelections(FileCatalogue.FileCatalogue backupCatalogue, IPasswordPrompter<CatalogueID> passwordPrompter, FileSelections fileSelections)
    {
      // Adds one recursive include selection per directory the catalogue holds, so the selections
      // cover the whole backup.
      FileCatalogueTraverser backupCatalogueTraverser = new FileCatalogueTraverser(backupCatalogue, passwordPrompter, true);

      foreach (Path directoryPath in backupCatalogueTraverser.GetDirectoryPaths())
      {
        fileSelections.AddSelection(new FileSelection(directoryPath.NormalPath, true, true));

        LoggingHelper.LogDebug(null, string.Format("FileSelection: '{0}'", directoryPath.NormalPath), "PopulateFileSelections");
      }
    }

    private static RestoreSelections GetRestoreSelections(FileCatalogue.FileCatalogue backupCatalogue, IPasswordPrompter<CatalogueID> passwordPrompter)
    {
      // This traverser goes into the returned RestoreSelections. PopulateFileSelections builds its
      // own traverser to list the directories.
      FileCatalogueTraverser backupCatalogueTraverser = new FileCatalogueTraverser(backupCatalogue, passwordPrompter, true);
      FileSelections fileSelections = new FileSelections();

      PopulateFileSelections(backupCatalogue, passwordPrompter, fileSelections);

      return new RestoreSelections(backupCatalogueTraverser, fileSelections);
    }

    /// <summary>
    /// Initializes a <see cref="Restorer"/> object to be used in backup verification.
    /// </summary>
    /// <param name="backupCatalogue"></param>
    /// <param name="passwordPrompter">A <see cref="IPasswordPrompter{T}"/> to be used for catalog password prompting.</param>
    /// <returns>the <see cref="Restorer"/> object initialized.</returns>
    public static Restorer GetRestorer(FileCatalogue.FileCatalogue backupCatalogue, IPasswordPrompter<CatalogueID> passwordPrompter)
    {
      // The restorer is scoped to every directory in the catalogue, not to any verification
      // selection.
      RestoreSelections restoreSelections = GetRestoreSelections(backupCatalogue, passwordPrompter);
      Restorer restorer = RestorerFactory.Instance.Create(restoreSelections, passwordPrompter);

      return restorer;
    }

    /// <summary>
    /// Splits <paramref name="verificationSelections"/> to selected directories and selected files.
    /// </summary>
    /// <param name="verificationSelections"></param>
    /// <param name="selectedDirectories"></param>
    /// <param name="selectedFiles"></param>
    public static void GetSelectedDirectoriesAndFiles(VerificationSelections verificationSelections, out System.Collections.Generic.IEnumerable<Path> selectedDirectories, out System.Collections.Generic.IEnumerable<Path> selectedFiles)
    {
       // Entries that are not includes are dropped from both lists, not applied as exclusions.
       // ToList evaluates each list once, so later changes to FileSelections do not affect the out
       // values.
       selectedDirectories = verificationSelections.FileSelections.Where(fileSelection => fileSelection.IsDirectory && fileSelection.IsInclude)
                                                                   .Select(fileSelection => Path.FromString(fileSelection.Path)).ToList();

       selectedFiles = verificationSelections.FileSelections.Where(fileSelection => !fileSelection.IsDirectory && fileSelection.IsInclude)
                                                            .Select(fileSelection => Path.FromString(fileSelection.Path)).ToList();
    }

    /// <summary>
    /// Enumerates all files inside the directory path.
    /// </summary>
    /// <param name="catalogueTraverser"></param>
    /// <param name="directoryPath"></param>
    /// <returns></returns>
    public static System.Collections.Generic.IEnumerable<Path> GetAllFilesFromCatalogue(FileCatalogueTraverser catalogueTraverser, Path directoryPath)
    {
      // LookupDirectory yields a Maybe, and FromMaybe(null) turns "not found" into null. Callers
      // must pass a directory that exists in the catalogue, or the next line throws.
      var catalogueDirectoryTraverser = catalogueTraverser.LookupDirectory(directoryPath).FromMaybe(null);

      if (catalogueDirectoryTraverser == null) { throw new InvalidOperationException(string.Format("catalogueDirectoryTraverser for path '{0}' is null although the path was successfully mapped to a path in backup!", directoryPath.NormalPath)); }


      // Keeps only paths whose NormalPath starts with the directory's NormalPath, compared
      // case-insensitively under the current culture. For example, "C:\Docs" keeps
      // "c:\docs\a.txt". The result is lazy, so the filter runs again on each enumeration.
      return new FilterTraverser(new FilePathFilter(path => path.NormalPath.StartsWith(directoryPath.NormalPath, StringComparison.CurrentCultureIgnoreCase)), catalogueDirectoryTraverser)
        .GetAllFiles(true)
        .Where(path => !StringHelper.EqualWithCurrentCultureIgnoringCase(path.FileName.ToString(), "~$bkint.db")); // Excludes files backup verifier cannot restore because they are in current use.
    }

  }
}
