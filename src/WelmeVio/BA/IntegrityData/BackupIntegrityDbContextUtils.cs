/*
 * Holds one fixed file name constant for a directory integrity database.
 */
namespace WelmeVio.BA.IntegrityData {
  public static class BackupIntegrityDbContextUtils {
	  public const string DirectoryIntegrityDbFileName = "~$bkint.db";
	   
  }
}
