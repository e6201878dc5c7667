/*
 * Finds stored integrity info by file name and reports new database creation.
 */
namespace WelmeVio.BA.IntegrityData {
  public interface IBackupIntegrityDbContext {
    bool CreatedNewDatabase { get; }
    FileIntegrityInfo FindIntegrityInfo(string fileName);
  }
}
