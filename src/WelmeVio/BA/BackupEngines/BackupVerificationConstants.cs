namespace WelmeVio.BA.BackupEngines
{
  /// <summary>
  /// The fake path is a fixed string and is not translated.
  /// </summary>
  public static class BackupVerificationConstants
  {
    //fake path not to be translated
    public const string TestRestoreFakePath = @"X:\Test restore";
  }
}
