/*
 * Registers creation callbacks with shared factory singletons so later restore, backup,
 * destination and verification lookups can build this assembly's types. Initialize does all the
 * registering in one pass: a restorer, three backup engines keyed by engine type, the destination
 * factories, then an integrity verifier. The engine and verifier lambdas only construct a new
 * instance when a factory invokes them.
 */
using WelmeVio.Core;
using WelmeVio.Restore;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.CloudCity.BackupVerification;
using WelmeVio.BA.BackupEngines.CryptoSafeGuard;

namespace WelmeVio.BA.CloudCity
{
    public class AssemblyInitializer : IDynamicInitializer
    {
        #region IDynamicInitializer Members

        public void Initialize()
        {   // Register the Cloud City restorer
            // Passes the singleton's Create method as a delegate, so the restorer factory calls
            // back into it instead of holding a prebuilt restorer.
            RestorerFactory.Instance.RegisterRestorerFactoryMethod(Restore.CloudCityRestorerFactory.Instance.Create);


            // Register the Cloud City Backup Engine
            BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<CloudCityEngine>(BackupEngineType.CloudCityEngine, () => new CloudCityEngine());
            // CryptoSafeGuardEngine is keyed under CryptoScannerEngine, so lookups must use that
            // enum value.
            BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<CryptoSafeGuardEngine>(BackupEngineType.CryptoScannerEngine, () => new CryptoSafeGuardEngine());

            //Register the cloud integrity verification engine
            BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<CloudBackupVerificationEngine>(BackupEngineType.CloudBackupVerificationEngine, () => new CloudBackupVerificationEngine());

            // Register the Backup destinations
            BackupDestinationFactories.RegisterBackupDestinationFactories();

            //Register the Cloud City Backup Verifier
            BackupVerifierFactory.Instance.RegisterBackupVerifierFactoryMethod(FileCatalogue.BackupManagement.BackupEngineType.Cloud, () => new CloudIntegrityVerifier());
        }

        #endregion
    }
}
