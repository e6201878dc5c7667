/*
 * Lets a verification engine return the scopes it will verify, as an enumerable.
 */
using System.Collections.Generic;
using WelmeVio.BA.BackupVerification;

namespace WelmeVio.BA.BackupEngines
{
  public interface IBackupVerificationEngine
  {
    IEnumerable<IBackupVerificationScope> GetBackupVerificationScope();
  }
}
