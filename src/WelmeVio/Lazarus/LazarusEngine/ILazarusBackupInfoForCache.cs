using System.Collections.Generic;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Lazarus.LazarusEngine
{
    /// <summary>
    /// This is the object model that should be passed to the local cache.
    /// The local cache should not have a line of code depending on the backup classes or anything else from Lazarus and/or this LazarusEngine DLL.
    /// Instead, it should only be using the classes and interfaces that are exposed through this file.
    /// </summary>
    public interface ILazarusBackupInfoForCache
    {
        /// <summary>
        /// Root folder of the backup, given as the Traverser Path type rather than a string.
        /// </summary>
        Path BackupBaseDirectory { get; }
        ISchemeWithBackupChains BackupScheme { get; }
        
        /// <summary>
        /// Exposed as its own interface so the cache reads the history setting without referring to
        /// a concrete scheme class.
        /// </summary>
        ISchemeWithBackupChainsOfAdjustableHistory BackupSchemeOfAdjustableHistory { get; }
        ISchemeWithReverseIncremental BackupSchemeWithReverseIncremental { get; }

        IList<BackupChainInfo> BackupChains { get; }
        /// <summary>
        /// Persists the given chain's info; the cache calls this instead of writing chain data
        /// itself.
        /// </summary>
        void SaveBackupChainInfo(BackupChainInfo backupChainInfo);
        /// <summary>
        /// Files belonging to one revision, looked up by revision number.
        /// </summary>
        IList< string > GetRevisionFiles(int backupRevision);
        string GetLocalCatalogueFile(int backupRevision);
    }
}
