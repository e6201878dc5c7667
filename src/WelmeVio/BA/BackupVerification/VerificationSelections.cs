using System.Collections.Generic;
using WelmeVio.Traverser.BackupSelections;

namespace WelmeVio.BA.BackupVerification
{
    /// <summary>
    /// What a verifier tests: the selected files and directories (only includes are verified) and
    /// the scopes that limit which files are verified.
    /// </summary>
    public class VerificationSelections
    {
        public IEnumerable<ITraverserSelection> FileSelections { get; set; }

        public IEnumerable<IBackupVerificationScope> VerificationScope { get; set; }
    }
}
