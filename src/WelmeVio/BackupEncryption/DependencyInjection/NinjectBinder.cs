/*
 * Registers the backup-encryption services with the Ninject kernel when the module loads, so later
 * resolutions of these interfaces receive the listed implementations.
 */
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.StreamManagement;
using Ninject.Modules;

namespace WelmeVio.BackupEncryption.DependencyInjection
{
	public class NinjectBinder : NinjectModule
	{
		public override void Load()
		{
			// Plain Bind uses the default transient scope, a new factory per resolution; the
			// Rebind calls replace any earlier binding and share one instance.
			this.Kernel.Bind<IBackupEncryptionStreamFactory>()
				.To<EncryptionAesStreamFactory>();

			this.Kernel.Rebind<IBackupEncryptionManager>()
				.To<BackupEncryptionManager>()
				.InSingletonScope();

			this.Kernel.Rebind<ICBFSConnectManager>()
				.To<CBFSConnectManager>()
				.InSingletonScope();

			this.Kernel.Rebind<IEncryptionAesConfigurationProvider>()
				.To<EncryptionAesConfigurationProvider>()
				.InSingletonScope();
		}
	}
}
