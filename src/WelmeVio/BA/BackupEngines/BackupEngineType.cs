/*
 * Enumerates backup engine kinds; INVALID is listed first, so it has value 0 and is the default of
 * an unset field.
 */
namespace WelmeVio.BA.BackupEngines
{
  public enum BackupEngineType
  {
    INVALID,
    NTBackupEngine,
    ZIPEngine,
    FileCopyEngine,
    WinImageEngine,
    RsyncEngine,
    ExmergeEngine,
    MSSQLEngine,
    SharePointEngine,
    LazarusEngine,
    CloudCityEngine,
    CryptoScannerEngine,
    BackupVerificationEngine,
    CloudBackupVerificationEngine,
    Stress,
  }
}
