using WelmeVio.BA.BackupEngines;
using WelmeVio.Core;

namespace WelmeVio.BA.BackupVerification
{
    /// <summary>
    /// This class is needed for automatic registration of the backup verification engine in the backup engine factory when the application starts.
    /// </summary>
    public class AssemblyInitializer : IDynamicInitializer
    {
        /// <summary>
        /// Kept public and parameterless, apparently so the initializer can be created dynamically.
        /// </summary>
        public AssemblyInitializer()
        {
            // Nothing to do here.
        }

        public void Initialize()
        {
            // The lambda is stored rather than an instance, so each verification job presumably
            // gets its own new BackupVerificationEngine.
            BackupEngineFactory.Instance
                .RegisterBackupEngineFactoryMethod(BackupEngineType.BackupVerificationEngine, () => new BackupVerificationEngine());
        }
    }
}
