/*
 * Configures AutoMapper conversions in both directions between the engine-side backup destination
 * types and the Web API destination models, covering local drive, NAS, Amazon S3, Azure Blob
 * Storage and WebDAV destinations. Incoming models are never instantiated directly: each
 * model-to-domain map's ConstructUsing goes through CreateBackupDestination, which asks the shared
 * BackupDestinationFactory for a destination bound to one engine type, so the factory methods
 * registered by the static constructor must already be in place. Encryption and NAS passwords that
 * the client leaves empty are filled from the saved job whose id is carried in the mapping
 * context. The BackupScheme resolver on the model-to-domain base map reaches each reverse map
 * through IncludeBase.
 */
using System;
using AutoMapper;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines.CryptoSafeGuard;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.WebAPI.Controllers;
using WelmeVio.Lazarus.LazarusEngine.BackupDestinations;
using WelmeVio.BA.WebAPI.Models.Destinations;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.Functional;
using WelmeVio.Logging;
using Castle.Core.Internal;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    /// <summary>
    /// Its static constructor registers construction factories on a process-wide singleton, and its
    /// instance constructor defines the maps that depend on those factories.
    /// </summary>
    public class BackupDestinationProfile : Profile
    {
        /// <summary>
        /// Runs once per process, before the first instance is created, so the factories exist
        /// before any ConstructUsing lambda below can call into BackupDestinationFactory.
        /// </summary>
        static BackupDestinationProfile()
        {
            RegisterLazarusDestinationFactories();
            RegisterCloudCityDestinationFactories();
            RegisterCryptoSafeGuardDestinationFactories();
        }

        /// <summary>
        /// Each Create*Map call adds maps to this profile; the derived maps name the two base maps
        /// through IncludeBase, so CreateBackupDestinationMap supplies the BackupScheme rule they
        /// inherit.
        /// </summary>
        public BackupDestinationProfile()
        {
            CreateBackupDestinationMap();
            CreateLocalDriveForLazarusMap();
            CreateCloudCityDestinationMaps();
            CreateNASForLazarusMap();
            CreateCryptoSafeGuardDestinationMap();
        }

        private void CreateBackupDestinationMap()
        {
            // Domain-to-model uses AutoMapper's default name matching only; derived maps add their
            // own members on top of it.
            CreateMap<BackupDestination, WebAPI.Models.BackupDestination>();

            // The scheme cannot be mapped by name because its concrete type varies, so it is
            // resolved by hand; derived maps inherit this rule through IncludeBase.
            CreateMap<WebAPI.Models.BackupDestination, BackupDestination>()
                .ForMember(dest => dest.BackupScheme, m => {
                    m.ResolveUsing((src, dest) =>
                    {
                        // A model without a scheme leaves the destination's scheme null instead of
                        // failing the lookup below.
                        if (src.BackupScheme == null)
                            return null;

                        var mapper = MapperHelper.Instance;
                        // Looks up, from the runtime type of the incoming scheme model, which
                        // domain type it is configured to map to, so a derived scheme model
                        // becomes the matching derived BackupScheme.
                        var backupSchemeType = mapper.GetMappingDestinationType(src.BackupScheme.GetType());

                        // dest already exists here, because ConstructUsing runs before member
                        // resolution, so its EngineCapabilities come from the engine that the
                        // factory bound it to.
                        return mapper.Map<BackupScheme>(src.BackupScheme, backupSchemeType, dest.EngineCapabilities);
                    });
                });
        }

        private void CreateLocalDriveForLazarusMap()
        {
            // UISelector is fixed per destination kind; the Lazarus local drive reports
            // "LocalDrive", the same value the CryptoSafeGuard map uses.
            CreateMap<LocalDriveForLazarus, LocalDirectory>()
                .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                .ForMember(dest => dest.UISelector, mcfg => mcfg.UseValue("LocalDrive"));

            // LocalDirectory is the incoming model for three engine destinations; the factory call
            // inside ConstructUsing picks this one by asking for the Lazarus engine.
            CreateMap<LocalDirectory, LocalDriveForLazarus>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((LocalDirectory fromObj, ResolutionContext resolutionContext) =>
                {
                    return CreateBackupDestination<LocalDriveForLazarus>(fromObj.DestinationType, BackupEngineType.LazarusEngine, resolutionContext);
                })
                .ForMember(dest => dest.EncryptionPassword, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) =>
                {
                    // An empty incoming password is replaced by the one stored on the saved job,
                    // so a client that does not send the secret back leaves it unchanged.
                    return GetEncryptionPassword(src, resolutionContext);
                }));
        }

        private void CreateNASForLazarusMap()
        {
            // Outgoing NAS models expose a single UNC path, built from the stored server name and
            // relative path.
            CreateMap<NASForLazarus, NAS>()
                .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                .ForMember(dest => dest.UISelector, mcfg => mcfg.UseValue("NAS"))
                .ForMember(dest => dest.UncPath, mcfg => mcfg.ResolveUsing((NASForLazarus src) =>
                {
                    return NetworkPath.ToUncPath(src.ServerName, src.RelativePath);
                }));

            // Incoming NAS models carry only the UNC path, so ServerName and RelativePath below
            // are both split out of it again.
            CreateMap<NAS, NASForLazarus>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((NAS fromObj, ResolutionContext resolutionContext) =>
                {
                    return CreateBackupDestination<NASForLazarus>(fromObj.DestinationType, BackupEngineType.LazarusEngine, resolutionContext);
                })
                .ForMember(dest => dest.Password, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) => 
                {
                    // Unlike the encryption password, the fallback here reads Password from the
                    // saved job's destination, and only when that destination is the Fixed NAS
                    // type.
                    return GetNASPassword(src, resolutionContext);
                }))
                .ForMember(dest => dest.EncryptionPassword, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) =>
                {
                    return GetEncryptionPassword(src, resolutionContext);
                }))
                .ForMember(dest => dest.ServerName, mcfg => mcfg.ResolveUsing((NAS src) =>
                {
                    // A new NetworkPath is parsed for each of the two members; both come from the
                    // same UncPath, so the pair stays consistent with the path the client sent.
                    return new NetworkPath(src.UncPath).ServerName;
                }))
                .ForMember(dest => dest.RelativePath, mcfg => mcfg.ResolveUsing((NAS src) =>
                {
                    return new NetworkPath(src.UncPath).RelativePath;
                }));
        }

        private void CreateCloudCityDestinationMaps()
        {
            // Local directories handled by the CloudCity engine are tagged "LocalDirectory", which
            // tells them apart from the "LocalDrive" tag on Lazarus and CryptoSafeGuard
            // destinations.
            CreateMap<LocalDirectoryDestination, LocalDirectory>()
                .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                .ForMember(dest => dest.UISelector, mcfg => mcfg.UseValue("LocalDirectory"));

            // The domain Id and ApiKey become AccessKeyId and SecretAccessKey, and AwsRegion
            // becomes Region; Regions is the same known-region list from
            // BackupDestinationController for every destination.
            CreateMap<CloudCity.Destinations.AmazonS3Destination, WebAPI.Models.Destinations.AmazonS3Destination>()
                .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                .ForMember(dest => dest.ContainerName, mcfg => mcfg.MapFrom(src => src.ContainerName))
                .ForMember(dest => dest.Region, mcfg => mcfg.MapFrom(src => src.AwsRegion))
                .ForMember(dest => dest.Regions, mcfg => mcfg.UseValue(BackupDestinationController.KnownAmazonS3Regions))
                .ForMember(dest => dest.AccessKeyId, mcfg => mcfg.MapFrom(src => src.Id))
                .ForMember(dest => dest.SecretAccessKey, mcfg => mcfg.MapFrom(src => src.ApiKey));

            // Same credential renaming as S3, with no region members.
            CreateMap<CloudCity.Destinations.AzureBlobStorageDestination, WebAPI.Models.Destinations.AzureBlobStorageDestination>()
                .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                .ForMember(dest => dest.ContainerName, mcfg => mcfg.MapFrom(src => src.ContainerName))
                .ForMember(dest => dest.AccessKeyId, mcfg => mcfg.MapFrom(src => src.Id))
                .ForMember(dest => dest.SecretAccessKey, mcfg => mcfg.MapFrom(src => src.ApiKey));

            // Only ContainerName is mapped explicitly; WebDAV has no credential renaming in either
            // direction.
            CreateMap<CloudCity.Destinations.WebDAVDestination, WebAPI.Models.Destinations.WebDAVDestination>()
                .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                .ForMember(dest => dest.ContainerName, mcfg => mcfg.MapFrom(src => src.ContainerName));

            // Same LocalDirectory model as the Lazarus map, but constructed for the CloudCity
            // engine.
            CreateMap<LocalDirectory, LocalDirectoryDestination>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((LocalDirectory fromObj, ResolutionContext resolutionContext) =>
                {
                    return CreateBackupDestination<LocalDirectoryDestination>(fromObj.DestinationType, BackupEngineType.CloudCityEngine, resolutionContext);
                })
                .ForMember(dest => dest.EncryptionPassword, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) =>
                {
                    return GetEncryptionPassword(src, resolutionContext);
                }));

            CreateMap<WebAPI.Models.Destinations.AmazonS3Destination, CloudCity.Destinations.AmazonS3Destination>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((WebAPI.Models.Destinations.AmazonS3Destination fromObj, ResolutionContext resolutionContext) =>
                {
                    // The S3 destination is built by the CloudCity factory before members are set,
                    // so it carries that engine's capabilities.
                    return CreateBackupDestination<CloudCity.Destinations.AmazonS3Destination>(fromObj.DestinationType, BackupEngineType.CloudCityEngine, resolutionContext);
                })
                .ForMember(dest => dest.EncryptionPassword, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) =>
                {
                    return GetEncryptionPassword(src, resolutionContext);
                }))
                // AutoMapping 5.0.2 doesn't map between properties with the same name in the base class, so we need to explicitly do this:
                .ForMember("ContainerName", mcfg => mcfg.MapFrom(src => src.ContainerName))
                .ForMember(dest => dest.AwsRegion, mcfg => mcfg.MapFrom(src => src.Region))
                .ForMember("Id", mcfg => mcfg.MapFrom(src => src.AccessKeyId))
                .ForMember("ApiKey", mcfg => mcfg.MapFrom(src => src.SecretAccessKey));

            // Mirrors the S3 reverse map without the region.
            CreateMap<WebAPI.Models.Destinations.AzureBlobStorageDestination, CloudCity.Destinations.AzureBlobStorageDestination>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((WebAPI.Models.Destinations.AzureBlobStorageDestination fromObj, ResolutionContext resolutionContext) =>
                {
                    return CreateBackupDestination<CloudCity.Destinations.AzureBlobStorageDestination>(fromObj.DestinationType, BackupEngineType.CloudCityEngine, resolutionContext);
                })
                .ForMember(dest => dest.EncryptionPassword, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) =>
                {
                    return GetEncryptionPassword(src, resolutionContext);
                }))
                // AutoMapping 5.0.2 doesn't map between properties with the same name in the base class, so we need to explicitly do this:
                .ForMember("ContainerName", mcfg => mcfg.MapFrom(src => src.ContainerName))
                .ForMember("Id", mcfg => mcfg.MapFrom(src => src.AccessKeyId))
                .ForMember("ApiKey", mcfg => mcfg.MapFrom(src => src.SecretAccessKey));

            // Reverse of the WebDAV map; only ContainerName and the encryption password get
            // explicit rules.
            CreateMap<WebAPI.Models.Destinations.WebDAVDestination, CloudCity.Destinations.WebDAVDestination>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((WebAPI.Models.Destinations.WebDAVDestination fromObj, ResolutionContext resolutionContext) =>
                {
                    return CreateBackupDestination<CloudCity.Destinations.WebDAVDestination>(fromObj.DestinationType, BackupEngineType.CloudCityEngine, resolutionContext);
                })
                .ForMember(dest => dest.EncryptionPassword, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) =>
                {
                    return GetEncryptionPassword(src, resolutionContext);
                }))
                // AutoMapping 5.0.2 doesn't map between properties with the same name in the base class, so we need to explicitly do this:
                .ForMember("ContainerName", mcfg => mcfg.MapFrom(src => src.ContainerName));
        }

        private void CreateCryptoSafeGuardDestinationMap()
        {
            // Outgoing CryptoSafeGuard destinations reuse the LocalDirectory model and the
            // "LocalDrive" selector.
            CreateMap<CryptoSafeGuardDestination, LocalDirectory>()
                    .IncludeBase<BackupDestination, WebAPI.Models.BackupDestination>()
                    .ForMember(dest => dest.UISelector, mcfg => mcfg.UseValue("LocalDrive"));

            // Unlike the other LocalDirectory reverse maps, this one sets no encryption password
            // rule.
            CreateMap<LocalDirectory, CryptoSafeGuardDestination>()
                .IncludeBase<WebAPI.Models.BackupDestination, BackupDestination>()
                .ConstructUsing((LocalDirectory fromObj, ResolutionContext resolutionContext) =>
                {
                    // Asks for CryptoScannerEngine, which only
                    // LocalDirectoryForCryptoSafeGuardDestinationFactory accepts.
                    return CreateBackupDestination<CryptoSafeGuardDestination>(fromObj.DestinationType, BackupEngineType.CryptoScannerEngine, resolutionContext);
                });
        }
        
        private static void RegisterLazarusDestinationFactories()
        {
            // LocalDriveForLazarus, LocalDirectoryDestination and CryptoSafeGuardDestination are
            // all registered under DestinationType.LocalDirectory; they are told apart only by the
            // generic type and by each factory method's engine-type check.
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<LocalDriveForLazarus, BackupDestinationConstructionContext>(DestinationType.LocalDirectory, LocalDriveForLazarusDestinationFactory);
            // NAS is registered only for the Lazarus engine, so a NAS request for another engine
            // type yields null from this factory.
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<NASForLazarus, BackupDestinationConstructionContext>(DestinationType.NAS, NASForLazarusDestinationFactory);
        }

        /// <summary>
        /// Returns null rather than throwing on a mismatched engine type, so the factory's other
        /// LocalDirectory registrations can claim the request.
        /// </summary>
        private static LocalDriveForLazarus LocalDriveForLazarusDestinationFactory(BackupDestinationConstructionContext context)
        {
            // Ensure that the correct Type of Engine has been specified
            if (context.BackupEngineType != BackupEngineType.LazarusEngine)
                return null;

            var engine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.LazarusEngine);
            // The engine is both the capability source and, through the cast, the execute-options
            // provider; an engine that does not implement IHowExecuteOptions makes the cast throw
            // InvalidCastException.
            return new LocalDriveForLazarus(engine.EngineCapabilities, (IHowExecuteOptions)engine);
        }

        private static NASForLazarus NASForLazarusDestinationFactory(BackupDestinationConstructionContext context)
        {
            // Ensure that the correct Type of Engine has been specified
            if (context.BackupEngineType != BackupEngineType.LazarusEngine)
                return null;

            var engine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.LazarusEngine);
            // Same construction as the local drive, with the engine cast to IHowExecuteOptions.
            return new NASForLazarus(engine.EngineCapabilities, (IHowExecuteOptions)engine);
        }

        private static void RegisterCloudCityDestinationFactories()
        {
            // Registers four destination types under four different DestinationType values, all
            // routed through CloudCityDestinationFactory.
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<LocalDirectoryDestination, BackupDestinationConstructionContext>(DestinationType.LocalDirectory, LocalDirectoryForCloudCityDestinationFactory);
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<CloudCity.Destinations.AmazonS3Destination, BackupDestinationConstructionContext>(DestinationType.Cloud_AWS, AmazonS3DestinationForCloudCityDestinationFactory);
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<CloudCity.Destinations.AzureBlobStorageDestination, BackupDestinationConstructionContext>(DestinationType.Cloud_Azure, AzureBlobStorageDestinationForCloudCityDestinationFactory);
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<CloudCity.Destinations.WebDAVDestination, BackupDestinationConstructionContext>(DestinationType.Cloud_WebDAV, WebDAVDestinationForCloudCityDestinationFactory);
        }

        /// <summary>
        /// Holds the engine check and engine creation shared by every CloudCity destination; the
        /// caller only supplies the constructor, which receives that engine's capabilities.
        /// </summary>
        private static T CloudCityDestinationFactory<T>(BackupDestinationConstructionContext context, Func<EngineCapabilities, T> destinationConstructor)
            where T : CloudDestinationBase
        {
            // Ensure that the correct Type of Engine has been specified
            if (context.BackupEngineType != BackupEngineType.CloudCityEngine)
                return null;

            var engine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCityEngine);
            // CloudCity destinations take only the capabilities, not the engine as execute
            // options.
            return destinationConstructor(engine.EngineCapabilities);
        }

        private static LocalDirectoryDestination LocalDirectoryForCloudCityDestinationFactory(BackupDestinationConstructionContext context)
        {
            // LocalDirectoryDestination is a CloudDestinationBase, as the generic constraint
            // requires.
            return CloudCityDestinationFactory<LocalDirectoryDestination>(context, engineCapabilities => new LocalDirectoryDestination(engineCapabilities));
        }

        private static CloudCity.Destinations.AmazonS3Destination AmazonS3DestinationForCloudCityDestinationFactory(BackupDestinationConstructionContext context)
        {
            return CloudCityDestinationFactory<CloudCity.Destinations.AmazonS3Destination>(context, engineCapabilities => new CloudCity.Destinations.AmazonS3Destination(engineCapabilities));
        }

        private static CloudCity.Destinations.AzureBlobStorageDestination AzureBlobStorageDestinationForCloudCityDestinationFactory(BackupDestinationConstructionContext context)
        {
            return CloudCityDestinationFactory<CloudCity.Destinations.AzureBlobStorageDestination>(context, engineCapabilities => new CloudCity.Destinations.AzureBlobStorageDestination(engineCapabilities));
        }

        private static CloudCity.Destinations.WebDAVDestination WebDAVDestinationForCloudCityDestinationFactory(BackupDestinationConstructionContext context)
        {
            return CloudCityDestinationFactory<CloudCity.Destinations.WebDAVDestination>(context, engineCapabilities => new CloudCity.Destinations.WebDAVDestination(engineCapabilities));
        }

        private static void RegisterCryptoSafeGuardDestinationFactories()
        {
            // Third registration under DestinationType.LocalDirectory, next to the Lazarus and
            // CloudCity ones.
            BackupDestinationFactory.Instance.RegisterBackupDestinationFactoryMethod<CryptoSafeGuardDestination, BackupDestinationConstructionContext>(DestinationType.LocalDirectory, LocalDirectoryForCryptoSafeGuardDestinationFactory);
        }

        private static CryptoSafeGuardDestination LocalDirectoryForCryptoSafeGuardDestinationFactory(BackupDestinationConstructionContext context)
        {
            // Ensure that the correct Type of Engine has been specified
            if (context.BackupEngineType != BackupEngineType.CryptoScannerEngine)
                return null;

            var engine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CryptoScannerEngine);
            // Like the Lazarus factories, the engine itself is passed in as IHowExecuteOptions.
            return new CryptoSafeGuardDestination(engine.EngineCapabilities, (IHowExecuteOptions)engine);
        } 

        /// <summary>
        /// The construction context carries only the engine type; the factory method's engine check
        /// uses it to decide which registered destination answers.
        /// </summary>
        private T CreateBackupDestination<T>(DestinationType destinationType, BackupEngineType engineType, ResolutionContext resolutionContext) where T : BackupDestination
        {
            var destination = BackupDestinationFactory.Instance.CreateBackupDestination<T,BackupDestinationConstructionContext>(destinationType, new BackupDestinationConstructionContext { BackupEngineType = engineType });

            // The job id travels as a string in the caller's mapping context and is null when no
            // BackupDestinationJobContext was supplied.
            var jobId = resolutionContext.GetContextObject<BackupDestinationJobContext>()?.JobId;
            int intId;
            // JobId is set only when the id parses as an int: "42" sets 42, while "abc" or a
            // missing context leave the factory's default in place.
            if (jobId != null && int.TryParse(jobId, out intId))

                destination.JobId = intId;

            return destination;
        }

        private string GetNASPassword(WebAPI.Models.Destinations.NAS backupDestination, ResolutionContext resolutionContext)
        {
            // A client-supplied password always wins; the saved job is consulted only when it is
            // null or empty.
            if (!backupDestination.Password.IsNullOrEmpty())
                return backupDestination.Password;

            // Null when there is no job id, the job cannot be fetched, or its destination is not a
            // Fixed NAS.
            return (GetBackupJob(resolutionContext)?.Destination as WelmeVio.BA.BackupDestinations.Fixed.NAS)?.Password;
        }

        private string GetEncryptionPassword(EncryptedBackupDestination backupDestination, ResolutionContext resolutionContext)
        {
            // Same fallback as the NAS password: an empty encryption password is taken from the
            // saved job, but only if that job's destination implements ISupportsEncryption;
            // otherwise the result is null.
            if (!backupDestination.EncryptionPassword.IsNullOrEmpty())
                return backupDestination.EncryptionPassword;

            return (GetBackupJob(resolutionContext)?.Destination as ISupportsEncryption)?.EncryptionPassword;
        }

        /// <summary>
        /// Each resolver calls this on its own, so mapping one NAS can fetch the same job twice,
        /// once for each password.
        /// </summary>
        private BackupJob GetBackupJob(ResolutionContext resolutionContext)
        {
            var jobId = resolutionContext.GetContextObject<BackupDestinationJobContext>()?.JobId;
            // Without a job id there is nothing saved to fall back to, and the password resolvers
            // return null.
            if (jobId == null)
                return null;

            try
            {
                // FetchJob takes the string id as given, without the int parsing used in
                // CreateBackupDestination.
                return JobService.Instance.FetchJob(jobId);
            }
            catch (Exception ex)
            {
                // Fetch failures are logged at DebugVerbose and swallowed, so a missing or
                // unreadable job turns the password fallback into null instead of aborting the
                // whole mapping.
                EventLog.LogError(ErrorLevel.DebugVerbose, "BackupDestinationProfile", string.Empty, $"Error fetching job {jobId}", ex);
                return null;
            }
        }
    }
}
