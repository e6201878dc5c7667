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
			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<LocalDirectoryDestination, BackupDestinationConstructionContext>(
				destinationType: DestinationType.LocalDirectoryMirroring,
				creationMethod: LocalDirectoryForCloudCityDestinationFactory);

			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<AzureBlobStorageDestination, BackupDestinationConstructionContext>(
				destinationType: DestinationType.AzureBlobStorage,
				creationMethod: CloudCityDestinationFactory<AzureBlobStorageDestination>);

			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<AmazonS3Destination, BackupDestinationConstructionContext>(
				destinationType: DestinationType.AmazonDestinationRegional,
				creationMethod: CloudCityDestinationFactory<AmazonS3Destination>);

			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<AmazonS3CompatibleDestination, BackupDestinationConstructionContext>(
				destinationType: DestinationType.AmazonDestinationS3Compatible,
				creationMethod: CloudCityDestinationFactory<AmazonS3CompatibleDestination>);

			BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<CustomizedS3CompatibleDestination, BackupDestinationConstructionContext>(
				destinationType: DestinationType.CustomizedS3Compatible,
				creationMethod: CustomizedS3CompatibleDestinationFactory);
		}

        private static LocalDirectoryDestination LocalDirectoryForCloudCityDestinationFactory(BackupDestinationConstructionContext context)
        {
            // Returning null lets other engines' registrations handle the type; only CloudCity
            // contexts are served here.
            if(context.BackupEngineType != BackupEngineType.CloudCity)
            {
                return null;
            }

            var backupEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCity);
            return new LocalDirectoryDestination(backupEngine.EngineCapabilities);
        }

        private static T CloudCityDestinationFactory<T>(BackupDestinationConstructionContext context) where T : CloudDestination
        {
            if(context.BackupEngineType != BackupEngineType.CloudCity)
            {
                return null;
            }

            var backupEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCity);
            // T must have a public constructor taking EngineCapabilities, or
            // Activator.CreateInstance throws.
            var backupDestinationInstance = Activator.CreateInstance(typeof(T), backupEngine.EngineCapabilities) as T;
            backupDestinationInstance.HowToTestOptions = backupEngine;
            return backupDestinationInstance;
        }
        private static CustomizedS3CompatibleDestination CustomizedS3CompatibleDestinationFactory(BackupDestinationConstructionContext context)
        {
			if (context.BackupEngineType != BackupEngineType.CloudCity)
			{
				return null;
			}

            var backupEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCity);
            
            // The preset is found by UI id, which is DestinationType plus the customization id,
            // matched against the mapping source UUId.
            var customizedDestination = UpdatableDestinationsFactory.Instance
                .AvailableDestinations(backupEngine.EngineCapabilities)
                .FirstOrDefault(destination => destination.GetUIId() == context.MappingSourceUUId) as CustomizedS3CompatibleDestination;
            if (customizedDestination == null)
            {
                LoggingHelper.LogError(null, $"Could not find {nameof(CustomizedS3CompatibleDestination)} with UUId == '{context.MappingSourceUUId}'", ErrorLevel.Error);
                return null;
            }
            else
            {
                // create a new instance
                customizedDestination = SettingsBase.CloneLocal(customizedDestination);
                customizedDestination.HowToTestOptions = backupEngine;
            }
            return customizedDestination;
        }
        #endregion Extra registrations
	}
}
