/*
 * Backup cache for SQL destinations whose backup files use the .bak extension. Cleanup purges only
 * in the purge-after-main-backup mode. A keep-number-of-backups request is handed to the day-based
 * pruning with the same count.
 */
using System;
using System.Collections;
using WelmeVio.DB;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using System.Collections.Generic;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupDestinations.Fixed.SQL
{
  [Serializable]
  [ClassSetting(ClassSectionType.ByObjectState)]
  public class SQLBackupCache : BackupCache
  {

    #region Member Variables
    [StaticSetting]
    static string[] backupFileExtensions = new string[] { ".bak" };
    #endregion

    #region Accessors / Mutators

    public override string[] BackupFileExtensions
    { get { return backupFileExtensions; } }
    #endregion

    #region Constructors / Destructors	
    public SQLBackupCache() { }

    public SQLBackupCache(bool allowPurgeAfterBackupOption)
      : base(allowPurgeAfterBackupOption)
    { }

    protected SQLBackupCache(BackupCache copy)
      : base(copy)
    { }
    #endregion

    #region ISerializable Implementation
    public SQLBackupCache( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }
    #endregion

    #region CleanupCache
    /// <summary>
    /// Only PurgeAfterMainBackup does any work here; every other cache type does nothing in this
    /// override.
    /// </summary>
    public override void CleanupCache()
    {
      if (this.Type == BackupCacheType.PurgeAfterMainBackup)
        this.PurgeBackups();
    }
    #endregion

    #region Static Constructor
    static SQLBackupCache()
    {
      StaticSettings.Load(typeof(SQLBackupCache));
    }
    #endregion

    #region KeepNumberOfBackups

    #region New Custom KeepNumberOfBackups

    /// <summary>
    /// Passes the count unchanged as the argument to KeepNumberOfDaysOld, along with nextBackup.
    /// </summary>
    protected override void KeepNumberOfBackups(Maybe<Path.Component> nextBackup, int numberOfBackupsToKeep)
    {
      this.KeepNumberOfDaysOld(nextBackup, numberOfBackupsToKeep);
    }

    #endregion

    /// <summary>
    /// Walks the files in the reverse of GetBackupFilesByDate's order and counts full backups. Once
    /// the count reaches numberOfBackupsToKeep - 1, every later file in the walk is deleted. With 3
    /// and the walk F, D, F, D, F, the second F sets the flag, so the D and F after it are deleted.
    /// With 1, the first full backup sets the flag.
    /// </summary>
    protected void KeepNumberOfBackups_X(int numberOfBackupsToKeep)
    {
      IList<CacheFileInfo> _files = this.GetBackupFilesByDate();

      List<CacheFileInfo> _invList = new List<CacheFileInfo>(_files);
      _invList.Reverse();

      bool _isDeleteFiles = false;
      int _numOfFullBackupsFound = 0;

      foreach (CacheFileInfo _cfi in _invList)
      {
        if (_isDeleteFiles)
        {
          this.DeleteFile(_cfi);
          continue;
        }

        BackupFileSpecification _bFS = new BackupFileSpecification(_cfi.FullName);
        if (_bFS.Type == WelmeVio.DB.BackupType.Full)
        {
          _numOfFullBackupsFound++;
          if (_numOfFullBackupsFound >= (numberOfBackupsToKeep - 1))
            _isDeleteFiles = true;
        }
      }
    }
    #endregion
  }
}
