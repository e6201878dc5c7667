using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupVerification;
using WelmeVio.Core;
using WelmeVio.Lazarus.LazarusEngine.BackupVerification;
using WelmeVio.Restore;

namespace WelmeVio.Lazarus.LazarusEngine
{
    /// <summary>
    /// Host entry point that wires this engine's restorer, backup engine and integrity verifier
    /// into the shared factories.
    /// </summary>
    public class AssemblyInitializer : IDynamicInitializer
    {
        #region Constructors

        public AssemblyInitializer()
        {
        }

        #endregion


        #region Implementation of IDynamicInitializer

        public void Initialize()
        {
            // the dynamic library initializer will execute this method, registering the Lazarus engine restore factory method with the restore engine
            RestorerFactory.Instance.RegisterRestorerFactoryMethod(LazarusFileRestorerFactory.Instance.Create);

            // register the engine and verifier
            BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod(BackupEngineType.LazarusEngine, () => { return new LazarusEngine(); });
            // The verifier is keyed by the catalogue's own BackupEngineType enum, not the BA one
            // used for the engine above.
            BackupVerifierFactory.Instance.RegisterBackupVerifierFactoryMethod(FileCatalogue.BackupManagement.BackupEngineType.Lazarus,
																			   () => { return new LazarusIntegrityVerifier();});
        }

        #endregion
    }
}
