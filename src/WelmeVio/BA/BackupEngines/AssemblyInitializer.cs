/*
 * Registers this assembly's backup engines with the shared capability registry, engine factory and
 * verifier factory when Initialize runs. Capability types are paired with the engine classes that
 * support them. Engine types are mapped to lambdas that build a fresh engine, and three catalogue
 * engine kinds get integrity verifiers.
 */
namespace WelmeVio.BA.BackupEngines
{
  using Ninject;

  using WelmeVio.Core;
  using WelmeVio.Core.CapabilitiesManagement;

  using WelmeVio.Lazarus;



  using WelmeVio.BA.BackupEngines.Capabilities;
  using WelmeVio.BA.BackupEngines.Exmerge;
  using WelmeVio.BA.BackupEngines.FileCopy;
  using WelmeVio.BA.BackupEngines.MSSQL;
  using WelmeVio.BA.BackupEngines.Rsync;
  using WelmeVio.BA.BackupEngines.Stress;
  using WelmeVio.BA.BackupEngines.WinImage;
  using WelmeVio.BA.BackupEngines.Zip;
  using WelmeVio.BA.BackupEngines.CryptoSafeGuard;

  using WelmeVio.BA.BackupVerification;
  using WelmeVio.BA.BackupEngines.BackupVerification;


  /// <summary>
  /// Keeps no state of its own. Its whole effect is the registrations Initialize makes through the
  /// static registry and the two factory singletons.
  /// </summary>
  public class AssemblyInitializer: IDynamicInitializer
  {
    #region CONSTRUCTOR

    public AssemblyInitializer()
    {
    }

    #endregion

    #region IDynamicInitializer Members

    /// <summary>
    /// Each call registers the same fixed set again. What a second call does therefore depends on
    /// how the registries handle keys that are already present.
    /// </summary>
    public void Initialize()
    {
      // Register capabilities
      CapabilityRegistry<object>.RegisterCapability<TrueCryptEngineCapabilitiy,       FileCopyEngine>();

      // The BitLocker capability is paired with three engines, while the TrueCrypt capability
      // above is paired only with FileCopyEngine.
      CapabilityRegistry<object>.RegisterCapability<BitLockerEngineCapability,        WinImageEngine>();
      CapabilityRegistry<object>.RegisterCapability<BitLockerEngineCapability,        FileCopyEngine>();
      CapabilityRegistry<object>.RegisterCapability<BitLockerEngineCapability,        ZipEngine>();

      // Each lambda constructs a new engine whenever it is invoked, so engines built through these
      // registrations are not shared between callers. This engine is found under the
      // CryptoScannerEngine key, not a key matching its class name.
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<CryptoSafeGuardEngine>(BackupEngineType.CryptoScannerEngine,          () => new CryptoSafeGuardEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<ExmergeEngine>(BackupEngineType.ExmergeEngine,                           () => new ExmergeEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<FileCopyEngine>(BackupEngineType.FileCopyEngine,                         () => new FileCopyEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<MSSQLEngine>(BackupEngineType.MSSQLEngine,                               () => new MSSQLEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<RsyncEngine>(BackupEngineType.RsyncEngine,                               () => new RsyncEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<WinImageEngine>(BackupEngineType.WinImageEngine,                         () => new WinImageEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<ZipEngine>(BackupEngineType.ZIPEngine,                                   () => new ZipEngine());
      BackupEngineFactory.Instance.RegisterBackupEngineFactoryMethod<StressEngine>(BackupEngineType.Stress,                                   () => new StressEngine());

      // Verifiers are keyed by the catalogue's own BackupEngineType, written out in full so it is
      // not confused with the BackupEngineType used above. Only the FileCopy, Imaging and Zip
      // kinds get a verifier here.
      BackupVerifierFactory.Instance.RegisterBackupVerifierFactoryMethod(WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.FileCopy, () => new FileCopyIntegrityVerifier());
      BackupVerifierFactory.Instance.RegisterBackupVerifierFactoryMethod(WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Imaging, () => new WinImageEngineVerifier());
      BackupVerifierFactory.Instance.RegisterBackupVerifierFactoryMethod(WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Zip,      () => new ZipIntegrityVerifier());
    }

    #endregion
  }
}
