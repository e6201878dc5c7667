/*
 * Registers a factory method with the shared BackupDestinationFactory for each of five destination
 * types, each returning null unless the construction context names the CloudCity engine. Every
 * factory asks BackupEngineFactory for a new CloudCity engine and builds the destination from that
 * engine's EngineCapabilities. The cloud factories also keep the engine as HowToTestOptions. The
 * customized S3 factory does not construct from scratch: it looks up an available preset and works
 * on a CloneLocal copy of it.
 */
namespace WelmeVio.BA.CloudCity.Destinations {
    using System.Linq;
    using System;
    using WelmeVio.BA.BackupDestinations;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.Logging;
    using WelmeVio.Settings;

    public static class BackupDestinationFactories {
        #region Extra registrations
        public static void RegisterBackupDestinationFactories() {
			// The local directory factory builds its destination directly and sets no
			// HowToTestOptions, unlike the cloud factories.
			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<LocalDirectoryDestination, BackupDestinationConstructionContext>(
				backupDestinationType: DestinationType.LocalDirectory,
				backupDestinationFactory: LocalDirectoryForCloudCityDestinationFactory);

			// Azure, AWS and S3-compatible share the generic factory, closed over each concrete
			// type, so they are built the same way.
			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<AzureBlobStorageDestination, BackupDestinationConstructionContext>(
				backupDestinationType: DestinationType.Cloud_Azure,
				backupDestinationFactory: CloudCityDestinationFactory<AzureBlobStorageDestination>);

			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<AmazonS3Destination, BackupDestinationConstructionContext>(
				backupDestinationType: DestinationType.Cloud_AWS,
				backupDestinationFactory: CloudCityDestinationFactory<AmazonS3Destination>);

			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<AmazonS3CompatibleDestination, BackupDestinationConstructionContext>(
				backupDestinationType: DestinationType.Cloud_AmazonS3Compatible,
				backupDestinationFactory: CloudCityDestinationFactory<AmazonS3CompatibleDestination>);

			// Customized S3 destinations need a preset lookup by the context's MappingSourceUUId,
			// so they get their own factory.
			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<CustomizedS3CompatibleDestination, BackupDestinationConstructionContext>(
				backupDestinationType: DestinationType.Cloud_CustomizedS3Compatible,
				backupDestinationFactory: CustomizedS3CompatibleDestinationFactory);
		}

        private static LocalDirectoryDestination LocalDirectoryForCloudCityDestinationFactory(BackupDestinationConstructionContext context)
        {
            // Returning null lets other engines' registrations handle the type; only CloudCity
            // contexts are served here.
            if(context.BackupEngineType != BackupEngineType.CloudCityEngine)
            {
                return null;
            }

            // A new engine is created on each call here only to supply the capabilities the
            // destination is built with.
            var backupEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCityEngine);
            return new LocalDirectoryDestination(backupEngine.EngineCapabilities);
        }

        private static T CloudCityDestinationFactory<T>(BackupDestinationConstructionContext context) where T : CloudDestination
        {
            if(context.BackupEngineType != BackupEngineType.CloudCityEngine)
            {
                return null;
            }

            var backupEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCityEngine);
            // T must have a public constructor taking EngineCapabilities, or
            // Activator.CreateInstance throws.
            var backupDestinationInstance = Activator.CreateInstance(typeof(T), backupEngine.EngineCapabilities) as T;
            // The same engine instance that supplied the capabilities is kept on the destination
            // as HowToTestOptions.
            backupDestinationInstance.HowToTestOptions = backupEngine;
            return backupDestinationInstance;
        }
        private static CustomizedS3CompatibleDestination CustomizedS3CompatibleDestinationFactory(BackupDestinationConstructionContext context)
        {
			if (context.BackupEngineType != BackupEngineType.CloudCityEngine)
			{
				return null;
			}

            var backupEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCityEngine);
            
            // The preset is found by UI id, which is DestinationType plus the customization id,
            // matched against the mapping source UUId.
            var customizedDestination = UpdatableDestinationsFactory.Instance
                .AvailableDestinations(backupEngine.EngineCapabilities)
                .FirstOrDefault(destination => destination.GetUIId() == context.MappingSourceUUId) as CustomizedS3CompatibleDestination;
            if (customizedDestination == null)
            {
                // A missing preset is logged and then returns null, the same result as a
                // non-CloudCity context, so callers cannot tell the two cases apart by the return
                // value.
                LoggingHelper.LogError(null, $"Could not find {nameof(CustomizedS3CompatibleDestination)} with UUId == '{context.MappingSourceUUId}'", ErrorLevel.Error);
                return null;
            }
            else
            {
                // create a new instance
                customizedDestination = SettingsBase.CloneLocal(customizedDestination);
                // HowToTestOptions is set on the object returned by CloneLocal, not on the preset
                // found among the available destinations.
                customizedDestination.HowToTestOptions = backupEngine;
            }
            return customizedDestination;
        }
        #endregion Extra registrations
	}
}
